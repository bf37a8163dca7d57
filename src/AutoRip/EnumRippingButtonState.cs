namespace AutoRip
{
    /// <summary>
    /// State of the mass-recording start/stop button.
    /// </summary>
    public enum EnumRippingButtonState
    {
        Start,
        Stop,
        StateRippingAll,
        StateCollapseAll_ProgramRipping,
        StateSoftStop
    }
}

namespace ManagedInterfaces
{
    /// <summary>
    /// The test tool names the same registration types in capitals; SIGNED_DRIVER is its top type.
    /// </summary>
    public enum TormeraRegistrationType
    {
        Demo,
        Standard,
        Platinum,
        Premium,
        DEMO = Demo,
        SIGNED_DRIVER = Platinum,
        STANDARD = Standard,
        PREMIUM = Premium
    }
}

namespace AutoRip
{
    /// <summary>
    /// What the pin button offers: PINNED shows the pin action, UNPINNED the unpin action (a
    /// pinned view gets UNPINNED).
    /// </summary>
    public enum ePinButtonState
    {
        PINNED,
        UNPINNED
    }
}

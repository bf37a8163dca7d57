namespace AutoRip
{
    /// <summary>
    /// A running stream handed to the kernel when its recorder is created (implemented by
    /// RTRippingItem).
    /// </summary>
    public interface IRTRippingItem
    {
        string StreamUID { get; }
    }
}

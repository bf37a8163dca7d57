namespace AutoRip
{
    /// <summary>
    /// A running stream handed to the kernel when its recorder is created (implemented by
    /// RTRippingItem).
    /// </summary>
    public interface IRTRippingItem
    {
        string StreamUID { get; }

        /// <summary>
        /// The stream, with the bitrate the kernel records it at.
        /// </summary>
        IRTStreamItem StreamItem { get; }
    }
}

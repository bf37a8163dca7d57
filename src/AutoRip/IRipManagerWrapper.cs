namespace AutoRip
{
    /// <summary>
    /// The recording kernel's factory for per-stream recorders (set through
    /// RipperManager.SetRipManagerWrapper).
    /// </summary>
    public interface IRipManagerWrapper
    {
        IRippingWrapper CreateRippingWrapper(IRTRippingItem item);
    }
}

namespace AutoRip
{
    /// <summary>
    /// Receives the station and bandwidth limits for mass recording and wish hunting
    /// (implemented by RipperManager).
    /// </summary>
    public interface IRipperManagerLimits
    {
        void Set_AutoRip_Limits(int maxRippingThreads, int maxBandwidth);
        void Set_WishHunting_Limits(int maxRippingThreads, int maxBandwidth);
    }
}

using System.Collections.Generic;

namespace AutoRip
{
    /// <summary>
    /// One kind of recording limit (parallel stations or bandwidth): its choices, range, stored
    /// value and whether the licence allows it (implemented by StationLimitConfig and
    /// BandwidthLimitConfig).
    /// </summary>
    public interface RippingLimitationConfigInterface
    {
        List<int> LimitValues { get; }
        int MinLimit { get; }
        int MaxLimit { get; }
        int Limit { get; set; }
        bool IsSelected { get; set; }
        bool IsAllowed { get; }
        bool IsCurrentLimitValueAllwoed { get; }
    }
}

/*
 * Read-only ints: bad and good limits, their relative thresholds, a unit time and a relative unit
 * time.
 */
namespace ManagedInterfaces
{
    public interface IRippingThresholdConfig
    {
        int BadLimit { get; }
        int BadLimitThresholdRel { get; }
        int GoodLimit { get; }
        int GoodLimitThresholdRel { get; }
        int UnitTime { get; }
        int UnitTimeRel { get; }
    }
}

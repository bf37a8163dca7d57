namespace ManagedInterfaces
{
    /// <summary>
    /// How far a feature is available at a licence level. The feature matrix stores these values as
    /// numbers. The dialog code names the same three states unbounded, bounded and forbidden, so those
    /// names are aliases of Full, IfConditionSatisfied and NotAllowed.
    /// </summary>
    public enum FeatureLimitationType
    {
        NotAllowed = 0,
        Full = 1,
        IfConditionSatisfied = 2,
        WhiteLabelFullVersion = 3,

        forbidden = NotAllowed,
        unbounded = Full,
        bounded = IfConditionSatisfied
    }
}

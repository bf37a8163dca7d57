/*
 * Checks whether a feature is allowed, optionally warning the user, or visible.
 */
namespace ManagedInterfaces
{
    public interface IFeaturesValidator
    {
        bool isFeatureAllowed(EnumTormeraFeatures feature, bool warnUserIfNotAllowed);
        bool isFeatureVisible(EnumTormeraFeatures feature);
    }
}

/*
 * Callbacks for a listener when an activity state or a processing state changes.
 */
namespace SolneTor.ActivityNotifier
{
    public interface IStateChangeListener
    {
        void OnActivityStateChanged();

        void OnProcessingStateChanged();
    }
}

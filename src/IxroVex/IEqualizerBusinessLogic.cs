/*
 * Declares two change notifications and one usage query for equalizer logic.
 */
namespace IxroVex
{
    public interface IEqualizerBusinessLogic
    {
        void onActiveStatusChanged();
        void onVolumeValuesChanged();

        bool isEqualizerUsedByCurrentPlayingItem();
    }
}

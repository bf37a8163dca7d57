using System.Windows;
using System.Windows.Controls;

namespace GlobalPlayer
{
    public static class CNGlobalPlayer
    {
    }

    public interface IVolumeControlListener
    {
        void setMuted(bool isMuted);

        void setVolume(int volumePercent);
    }

    /// <summary>
    /// A component that plays the items of its own tab.
    /// </summary>
    public interface ICustomLivePlayer
    {
        bool PlayItem(object item);
    }

    public enum PlayingStateType
    {
        Idle,
        Buffering,
        Playing,
        Paused,
        PlayingError,
        Recording
    }

    public enum LoopPlayMode
    {
        NoLoop,
        LoopOne,
        LoopAll
    }

    public enum VideoHostState
    {
        MainTab,
        Miniplayer,
        Detached,
        FullScreen,
        ItemDisplayOnlyMode
    }

    public enum VideoWindowSize
    {
        X1,
        X2
    }

    public interface IVideoPlayerHost
    {
        UIElement getParentControl();
    }

    public interface IVideoPlayerUserControl
    {
        Panel VideoPlaceHolder { get; }

        void setVisible(bool visible);
    }

    public class LivingItemIndexHelper
    {
    }
}

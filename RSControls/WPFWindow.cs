using System;
using System.Windows;
using System.Windows.Input;

namespace BelsaTra.RSControls
{
    /// <summary>
    /// Base of the program's windows. Media keys pressed in any of them go to the one
    /// MediaKeyHandler of the program (the player), whichever window has the focus.
    /// </summary>
    public class WPFWindow : Window
    {
        public static Action<KeyEventArgs> MediaKeyHandler { get; set; }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (!e.Handled && MediaKeyHandler != null && IsMediaKey(e.Key))
            {
                MediaKeyHandler(e);
            }
        }

        private static bool IsMediaKey(Key key)
        {
            switch (key)
            {
                case Key.MediaPlayPause:
                case Key.MediaStop:
                case Key.MediaNextTrack:
                case Key.MediaPreviousTrack:
                case Key.VolumeUp:
                case Key.VolumeDown:
                case Key.VolumeMute:
                    return true;
                default:
                    return false;
            }
        }
    }
}

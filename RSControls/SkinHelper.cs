using System;
using System.Threading;
using System.Windows;
using System.Windows.Media;

namespace BelsaTra.RSControls
{
    /// <summary>
    /// Skin-wide brushes: the accent colour taken from the shown picture, and the main window's
    /// background, which is taken away while a browser player paints under it.
    /// </summary>
    public static class SkinHelper
    {
        public const string ImageAccentColorBrushKey = "ImageAccentColorBrush";

        private static Brush savedMainWindowBackground;

        /// <summary>
        /// Puts the colour that pickColor returns into the application's accent brush resource.
        /// Called on the UI thread.
        /// </summary>
        public static void UpdateImageAccentColorBrushes(Func<CancellationToken, Color> pickColor)
        {
            if (Application.Current == null)
            {
                return;
            }
            Color color = pickColor(CancellationToken.None);
            Application.Current.Resources[ImageAccentColorBrushKey] = new SolidColorBrush(color);
        }

        public static void DisableMainWindowBackgroundBrush()
        {
            Window mainWindow = Application.Current?.MainWindow;
            if (mainWindow != null && savedMainWindowBackground == null)
            {
                savedMainWindowBackground = mainWindow.Background ?? Brushes.Transparent;
                mainWindow.Background = Brushes.Transparent;
            }
        }

        public static void EnableMainWindowBackgroundBrush()
        {
            Window mainWindow = Application.Current?.MainWindow;
            if (mainWindow != null && savedMainWindowBackground != null)
            {
                mainWindow.Background = savedMainWindowBackground;
                savedMainWindowBackground = null;
            }
        }
    }
}

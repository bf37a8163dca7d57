using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace BelsaTra.Utils
{
    /// <summary>
    /// Helpers for the WPF user interface: application resources (strings, images, styles) and
    /// window handling.
    /// </summary>
    public static class GUIUtils
    {
        #region resources
        /// <summary>
        /// The localized string of the application resources, or the key itself when the key is
        /// not found, so a missing translation shows up in the user interface.
        /// </summary>
        public static string GetStringResource(string key)
        {
            return GetStringResource(key, key);
        }

        public static string GetStringResource(string key, string defaultValue)
        {
            return GetResource(key) as string ?? defaultValue;
        }

        public static object GetResource(string key)
        {
            return GetResource(key, null);
        }

        public static object GetResource(string key, object defaultValue)
        {
            // Without a WPF application (PresentationFramework not loaded) there are no resources.
            if (string.IsNullOrEmpty(key) || !Array.Exists(AppDomain.CurrentDomain.GetAssemblies(), a => a.GetName().Name == "PresentationFramework"))
            {
                return defaultValue;
            }
            return FindApplicationResource(key) ?? defaultValue;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static object FindApplicationResource(string key)
        {
            return Application.Current == null ? null : Application.Current.TryFindResource(key);
        }

        public static bool ExistsResource(string key)
        {
            return GetResource(key) != null;
        }
        #endregion

        #region windows
        /// <summary>
        /// Brings the window in front of the others, restoring it when it is minimized.
        /// </summary>
        public static void PopWindowToFront(Window window)
        {
            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }
            window.Show();
            window.Activate();
            // Toggling Topmost raises the window above others without keeping it there.
            window.Topmost = true;
            window.Topmost = false;
            window.Focus();
        }

        /// <summary>
        /// Flashes the window's taskbar button until the window comes to the foreground.
        /// </summary>
        public static void FlashWindow(Window window)
        {
            IntPtr handle = new WindowInteropHelper(window).Handle;
            if (handle == IntPtr.Zero)
            {
                return;
            }
            var info = new FLASHWINFO
            {
                cbSize = (uint)Marshal.SizeOf(typeof(FLASHWINFO)),
                hwnd = handle,
                dwFlags = FLASHW_ALL | FLASHW_TIMERNOFG,
                uCount = uint.MaxValue,
                dwTimeout = 0
            };
            FlashWindowEx(ref info);
        }

        /// <summary>
        /// Makes the main window the owner of the window, so it stays above it and is minimized
        /// with it.
        /// </summary>
        public static void SetWindowOwner_MainWnd(Window window)
        {
            if (Application.Current == null)
            {
                return;
            }
            Window main = Application.Current.MainWindow;
            if (main != null && main != window && main.IsLoaded)
            {
                window.Owner = main;
            }
        }

        /// <summary>
        /// Hides the windows owned by the given window (the non-modal dialogs of the main window).
        /// </summary>
        public static void HideAllOpenedWindows(Window owner)
        {
            foreach (Window window in owner.OwnedWindows)
            {
                window.Hide();
            }
        }

        /// <summary>
        /// The work area (screen without taskbar) of the monitor the window is on, in WPF units.
        /// Before the window has a handle, the work area of the primary monitor.
        /// </summary>
        public static Rect GetMyWorkArea(Window window)
        {
            IntPtr handle = new WindowInteropHelper(window).Handle;
            if (handle == IntPtr.Zero)
            {
                return SystemParameters.WorkArea;
            }

            IntPtr monitor = MonitorFromWindow(handle, MONITOR_DEFAULTTONEAREST);
            var info = new MONITORINFO { cbSize = Marshal.SizeOf(typeof(MONITORINFO)) };
            if (!GetMonitorInfo(monitor, ref info))
            {
                return SystemParameters.WorkArea;
            }

            var rect = new Rect(info.rcWork.Left, info.rcWork.Top,
                                info.rcWork.Right - info.rcWork.Left, info.rcWork.Bottom - info.rcWork.Top);
            PresentationSource source = PresentationSource.FromVisual(window);
            if (source != null && source.CompositionTarget != null)
            {
                rect.Transform(source.CompositionTarget.TransformFromDevice);
            }
            return rect;
        }

        /// <summary>
        /// The visual tree root above the element (normally its window).
        /// </summary>
        public static DependencyObject FindVisualRoot(DependencyObject element)
        {
            DependencyObject current = element;
            while (true)
            {
                DependencyObject parent = VisualTreeHelper.GetParent(current);
                if (parent == null)
                {
                    return current;
                }
                current = parent;
            }
        }

        /// <summary>
        /// Device pixels per WPF unit (1.5 at 144 dpi), taken from the main window.
        /// </summary>
        public static double GetZoomFactor()
        {
            if (Application.Current != null && Application.Current.MainWindow != null)
            {
                PresentationSource source = PresentationSource.FromVisual(Application.Current.MainWindow);
                if (source != null && source.CompositionTarget != null)
                {
                    return source.CompositionTarget.TransformToDevice.M11;
                }
            }
            return 1.0;
        }
        #endregion

        #region native
        private const uint FLASHW_ALL = 3;
        private const uint FLASHW_TIMERNOFG = 12;
        private const uint MONITOR_DEFAULTTONEAREST = 2;

        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MONITORINFO
        {
            public int cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public uint dwFlags;
        }

        [DllImport("user32.dll")]
        private static extern bool FlashWindowEx(ref FLASHWINFO info);

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint flags);

        [DllImport("user32.dll")]
        private static extern bool GetMonitorInfo(IntPtr monitor, ref MONITORINFO info);
        #endregion
    }
}

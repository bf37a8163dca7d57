using System.Windows;
using System.Windows.Media;

namespace BelsaTra.Utils
{
    /// <summary>
    /// Window placement in device-independent units: the rectangle a window takes, centring and
    /// moving it, and scaling a rectangle by the DPI zoom factor.
    /// </summary>
    public static class ChromeCorrectionHelper
    {
        public static Rect GetWndRect(Window wnd)
        {
            double width = double.IsNaN(wnd.Width) ? wnd.ActualWidth : wnd.Width;
            double height = double.IsNaN(wnd.Height) ? wnd.ActualHeight : wnd.Height;
            return new Rect(double.IsNaN(wnd.Left) ? 0 : wnd.Left, double.IsNaN(wnd.Top) ? 0 : wnd.Top, width, height);
        }

        /// <summary>
        /// Centres wnd with the given size on owner, or on the work area when owner is null.
        /// </summary>
        public static void CenterWindowOnWindow(Window wnd, Window owner, Size size)
        {
            Rect area = owner != null ? GetWndRect(owner) : SystemParameters.WorkArea;
            SetWindowPosition(wnd, new Rect(area.Left + (area.Width - size.Width) / 2, area.Top + (area.Height - size.Height) / 2, size.Width, size.Height));
        }

        public static void SetWindowPosition(this Window wnd, Rect rect)
        {
            wnd.Left = rect.Left;
            wnd.Top = rect.Top;
            wnd.Width = rect.Width;
            wnd.Height = rect.Height;
        }

        /// <summary>
        /// Multiplies the rectangle by the zoom factor, or divides it by the factor when reverse.
        /// </summary>
        public static Rect ZoomRect(this Rect rect, double zoomFactor, bool reverse)
        {
            double f = reverse ? 1 / zoomFactor : zoomFactor;
            return new Rect(rect.Left * f, rect.Top * f, rect.Width * f, rect.Height * f);
        }
    }

    public static class WpfDebuggingUtils
    {
        /// <summary>
        /// The element's name followed by its type, for logs.
        /// </summary>
        public static string GetName(DependencyObject obj)
        {
            if (obj == null)
                return "null";
            string name = (obj as FrameworkElement)?.Name;
            return string.IsNullOrEmpty(name) ? obj.GetType().Name : name + " (" + obj.GetType().Name + ")";
        }
    }
}

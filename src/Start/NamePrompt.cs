using System.Windows;

namespace IxroVex.Start
{
    /// <summary>
    /// The name asked for a new or renamed list: a small dialog with one line of text.
    /// </summary>
    public static class NamePrompt
    {
        /// <summary>
        /// The name entered, or null when the dialog is closed without OK or the name is blank.
        /// </summary>
        public static string Ask(DependencyObject owner, string title, string name)
        {
            string text = MainWindow.askLine(Window.GetWindow(owner), title, null, "Name", name, false);
            return string.IsNullOrWhiteSpace(text) ? null : text.Trim();
        }
    }
}

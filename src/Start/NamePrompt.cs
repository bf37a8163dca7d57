using System.Windows;
using System.Windows.Controls;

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
            TextBox text = new TextBox { Text = name ?? string.Empty };
            Button ok = new Button { Content = "OK", IsDefault = true, Margin = new Thickness(0, 8, 0, 0) };
            Window dialog = new Window
            {
                Title = title, Owner = Window.GetWindow(owner), SizeToContent = SizeToContent.WidthAndHeight, ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Content = new StackPanel { Margin = new Thickness(12), MinWidth = 260, Children = { new Label { Content = "Name" }, text, ok } }
            };
            ok.Click += (s, e) => dialog.DialogResult = true;
            return dialog.ShowDialog() == true && !string.IsNullOrWhiteSpace(text.Text) ? text.Text.Trim() : null;
        }
    }
}

// Stand-in for the TaskDialogInterop library: only the members this program calls. The dialog is
// a plain WPF window built in code: optional error icon, main instruction, content, one button
// per command link and the common button (Cancel or Close) at the bottom. The index of the
// chosen command link is returned; the common button, Escape or the close box return no index.

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TaskDialogInterop
{
    public enum TaskDialogCommonButtons
    {
        None,
        Cancel,
        Close
    }

    public enum VistaTaskDialogIcon
    {
        None,
        Error
    }

    public class TaskDialogOptions
    {
        /// <summary>A fresh set of options on every read, so callers may change it freely.</summary>
        public static TaskDialogOptions Default
        {
            get { return new TaskDialogOptions(); }
        }

        public Window Owner;
        public bool AllowDialogCancellation;
        public string MainInstruction;
        public TaskDialogCommonButtons CommonButtons;
        public string[] CommandButtons;
        internal string Content;
        internal VistaTaskDialogIcon MainIcon;
    }

    public class TaskDialogResult
    {
        /// <summary>Index into TaskDialogOptions.CommandButtons, or null.</summary>
        public int? CommandButtonResult { get; internal set; }
    }

    public static class TaskDialog
    {
        /// <summary>
        /// One text for both parts: the first line is the main instruction, the rest the content.
        /// </summary>
        public class CombinedMainInstructionAndContent
        {
            public CombinedMainInstructionAndContent(string text)
            {
                text = text ?? "";
                int newLine = text.IndexOf('\n');
                MainInstruction = newLine < 0 ? text : text.Substring(0, newLine).TrimEnd('\r');
                Content = newLine < 0 ? "" : text.Substring(newLine + 1);
            }

            internal string MainInstruction { get; private set; }
            internal string Content { get; private set; }
        }

        public static TaskDialogResult Show(CombinedMainInstructionAndContent text)
        {
            return Show(text, TaskDialogCommonButtons.Close, VistaTaskDialogIcon.None);
        }

        public static TaskDialogResult Show(CombinedMainInstructionAndContent text, TaskDialogCommonButtons commonButtons, VistaTaskDialogIcon icon)
        {
            var options = TaskDialogOptions.Default;
            options.MainInstruction = text.MainInstruction;
            options.Content = text.Content;
            options.CommonButtons = commonButtons;
            options.MainIcon = icon;
            options.AllowDialogCancellation = true;
            return Show(options);
        }

        public static TaskDialogResult Show(TaskDialogOptions options)
        {
            var application = Application.Current;
            if (application != null && !application.Dispatcher.CheckAccess())
            {
                return application.Dispatcher.Invoke(() => Show(options));
            }

            var result = new TaskDialogResult();
            var owner = options.Owner ?? application?.MainWindow;
            var window = new Window
            {
                Title = owner != null ? owner.Title : "",
                SizeToContent = SizeToContent.WidthAndHeight,
                MinWidth = 320,
                MaxWidth = 520,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            if (owner != null && owner.IsLoaded)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            var panel = new StackPanel { Margin = new Thickness(16) };
            var header = new DockPanel();
            if (options.MainIcon == VistaTaskDialogIcon.Error)
            {
                var icon = new TextBlock { Text = "\u2716", FontSize = 24, Foreground = Brushes.Firebrick, Margin = new Thickness(0, 0, 12, 0) };
                DockPanel.SetDock(icon, Dock.Left);
                header.Children.Add(icon);
            }
            header.Children.Add(new TextBlock
            {
                Text = options.MainInstruction ?? "",
                FontSize = 16,
                Foreground = Brushes.DarkBlue,
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center
            });
            panel.Children.Add(header);
            if (!string.IsNullOrEmpty(options.Content))
            {
                panel.Children.Add(new TextBlock { Text = options.Content, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0) });
            }

            bool chosen = false;
            var commands = options.CommandButtons ?? new string[0];
            for (int i = 0; i < commands.Length; i++)
            {
                int index = i;
                var link = new Button
                {
                    Content = "\u2192 " + commands[i],
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    Padding = new Thickness(8, 4, 8, 4),
                    Margin = new Thickness(0, 8, 0, 0)
                };
                link.Click += (sender, e) =>
                {
                    result.CommandButtonResult = index;
                    chosen = true;
                    window.Close();
                };
                panel.Children.Add(link);
            }

            var common = options.CommonButtons;
            if (common == TaskDialogCommonButtons.None && commands.Length == 0)
            {
                common = TaskDialogCommonButtons.Close;
            }
            if (common != TaskDialogCommonButtons.None)
            {
                var button = new Button
                {
                    Content = common == TaskDialogCommonButtons.Cancel ? "Cancel" : "Close",
                    IsCancel = true,
                    MinWidth = 80,
                    Padding = new Thickness(8, 2, 8, 2),
                    Margin = new Thickness(0, 16, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Right
                };
                button.Click += (sender, e) =>
                {
                    chosen = true;
                    window.Close();
                };
                panel.Children.Add(button);
            }

            // Without a common button the close box and Escape only work when cancelling is allowed.
            bool canCancel = options.AllowDialogCancellation || common != TaskDialogCommonButtons.None;
            window.Closing += (sender, e) => e.Cancel = !chosen && !canCancel;
            window.Content = panel;
            window.ShowDialog();
            return result;
        }
    }
}

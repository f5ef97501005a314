using System;
using System.Windows;
using System.Windows.Controls;

namespace Veldevik.Editor.Wpf
{
    /// <summary>
    /// Asks for a line number (1 to the line count) and gives its index.
    /// </summary>
    public class GotoLineDialog : Window
    {
        private readonly TextBox lineBox = new TextBox { Margin = new Thickness(0, 4, 0, 8), MinWidth = 220 };
        private readonly TextBlock label = new TextBlock();
        private int lineCount;

        public GotoLineDialog()
        {
            Title = "Go To Line";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 75, Margin = new Thickness(0, 0, 6, 0) };
            var cancel = new Button { Content = "Cancel", IsCancel = true, MinWidth = 75 };
            ok.Click += (s, e) =>
            {
                if (TryGetLine(out int line))
                {
                    LineIndex = line;
                    DialogResult = true;
                }
                else
                {
                    lineBox.SelectAll();
                    lineBox.Focus();
                }
            };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(label);
            panel.Children.Add(lineBox);
            panel.Children.Add(buttons);
            Content = panel;
            Loaded += (s, e) => { lineBox.SelectAll(); lineBox.Focus(); };
        }

        /// <summary>The line index chosen (0-based).</summary>
        public int LineIndex { get; private set; }

        /// <summary>
        /// Shows the dialog over <paramref name="owner"/>; gives true and the chosen 0-based index in
        /// <paramref name="lineIndex"/> when a valid line was entered.
        /// </summary>
        public static bool Execute(DependencyObject owner, int lineCount, ref int lineIndex)
        {
            var dialog = new GotoLineDialog();
            dialog.lineCount = lineCount;
            dialog.label.Text = string.Format("Line number (1 - {0}):", lineCount);
            dialog.lineBox.Text = (lineIndex + 1).ToString();
            dialog.Owner = owner != null ? Window.GetWindow(owner) : null;
            if (dialog.ShowDialog() != true)
                return false;
            lineIndex = dialog.LineIndex;
            return true;
        }

        private bool TryGetLine(out int line)
        {
            line = 0;
            if (!int.TryParse(lineBox.Text.Trim(), out int number) || number < 1 || number > lineCount)
                return false;
            line = number - 1;
            return true;
        }
    }
}

using System;
using System.Windows;
using System.Windows.Controls;

namespace Veldevik.Editor.Wpf
{
    /// <summary>
    /// Find and replace in a <see cref="TextEditor"/>: Find Next, Replace, Replace All, with case,
    /// whole-word and backward options.
    /// </summary>
    public class SearchDialogWindow : Window
    {
        private readonly TextBox findBox = new TextBox { MinWidth = 240, Margin = new Thickness(0, 2, 0, 6) };
        private readonly TextBox replaceBox = new TextBox { MinWidth = 240, Margin = new Thickness(0, 2, 0, 6) };
        private readonly CheckBox caseBox = new CheckBox { Content = "Match case" };
        private readonly CheckBox wordBox = new CheckBox { Content = "Match whole word" };
        private readonly CheckBox backwardBox = new CheckBox { Content = "Search up" };
        private readonly StackPanel replacePanel = new StackPanel();
        private readonly TextBlock status = new TextBlock { Margin = new Thickness(0, 6, 0, 0) };
        private TextEditor editor;

        public SearchDialogWindow()
        {
            Title = "Find";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var findNext = new Button { Content = "Find Next", IsDefault = true, MinWidth = 90, Margin = new Thickness(0, 0, 0, 4) };
            var replace = new Button { Content = "Replace", MinWidth = 90, Margin = new Thickness(0, 0, 0, 4) };
            var replaceAll = new Button { Content = "Replace All", MinWidth = 90, Margin = new Thickness(0, 0, 0, 4) };
            var close = new Button { Content = "Close", IsCancel = true, MinWidth = 90 };
            findNext.Click += (s, e) => Report(editor.Find(findBox.Text, Options));
            replace.Click += (s, e) => Report(editor.Replace(findBox.Text, replaceBox.Text, Options));
            replaceAll.Click += (s, e) => status.Text = string.Format("{0} occurrence(s) replaced.", editor.ReplaceAll(findBox.Text, replaceBox.Text, Options));
            close.Click += (s, e) => Hide();
            replacePanel.Children.Add(new TextBlock { Text = "Replace with:" });
            replacePanel.Children.Add(replaceBox);
            var left = new StackPanel { Margin = new Thickness(0, 0, 10, 0) };
            left.Children.Add(new TextBlock { Text = "Find what:" });
            left.Children.Add(findBox);
            left.Children.Add(replacePanel);
            left.Children.Add(caseBox);
            left.Children.Add(wordBox);
            left.Children.Add(backwardBox);
            left.Children.Add(status);
            var right = new StackPanel();
            right.Children.Add(findNext);
            right.Children.Add(replace);
            right.Children.Add(replaceAll);
            right.Children.Add(close);
            replace.SetBinding(VisibilityProperty, new System.Windows.Data.Binding(nameof(Visibility)) { Source = replacePanel });
            replaceAll.SetBinding(VisibilityProperty, new System.Windows.Data.Binding(nameof(Visibility)) { Source = replacePanel });
            var panel = new DockPanel { Margin = new Thickness(10) };
            DockPanel.SetDock(right, Dock.Right);
            panel.Children.Add(right);
            panel.Children.Add(left);
            Content = panel;
            Closing += (s, e) => { e.Cancel = true; Hide(); };
        }

        public SearchOptions Options =>
            (caseBox.IsChecked == true ? SearchOptions.CaseSensitive : SearchOptions.None)
            | (wordBox.IsChecked == true ? SearchOptions.WholeWordsOnly : SearchOptions.None)
            | (backwardBox.IsChecked == true ? SearchOptions.BackwardSearch : SearchOptions.None);

        /// <summary>Shows the dialog for <paramref name="textEditor"/>, with the replace fields when <paramref name="replace"/> is set.</summary>
        public void Execute(TextEditor textEditor, bool replace)
        {
            editor = textEditor;
            Title = replace ? "Replace" : "Find";
            replacePanel.Visibility = replace ? Visibility.Visible : Visibility.Collapsed;
            status.Text = string.Empty;
            if (!textEditor.Selection.IsEmpty && textEditor.Selection.Start.Y == textEditor.Selection.End.Y)
                findBox.Text = textEditor.Selection.SelectedText;
            if (Owner == null)
                Owner = Window.GetWindow(textEditor);
            Show();
            Activate();
            findBox.SelectAll();
            findBox.Focus();
        }

        private void Report(bool found)
        {
            status.Text = found ? string.Empty : string.Format("'{0}' was not found.", findBox.Text);
        }
    }
}

/*
 * The find and replace dialog of an editor: finds the text from the caret on (case, whole word,
 * backward), replaces the found text or every occurrence.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Veldevik.Editor.Dialogs
{
    /// <summary>
    /// Find and replace.
    /// </summary>
    public class SearchDialog : Form
    {
        private readonly TextBox findText = new TextBox { Location = new Point(90, 10), Width = 220 };
        private readonly TextBox replaceText = new TextBox { Location = new Point(90, 38), Width = 220 };
        private readonly Label replaceLabel = new Label { Text = "Replace with:", Location = new Point(8, 41), AutoSize = true };
        private readonly CheckBox matchCase = new CheckBox { Text = "Match case", Location = new Point(10, 68), AutoSize = true };
        private readonly CheckBox wholeWord = new CheckBox { Text = "Whole word", Location = new Point(110, 68), AutoSize = true };
        private readonly CheckBox backward = new CheckBox { Text = "Search up", Location = new Point(215, 68), AutoSize = true };
        private readonly Button findNext = new Button { Text = "Find Next", Location = new Point(320, 8), Width = 90 };
        private readonly Button replace = new Button { Text = "Replace", Location = new Point(320, 36), Width = 90 };
        private readonly Button replaceAll = new Button { Text = "Replace All", Location = new Point(320, 64), Width = 90 };
        private readonly Button close = new Button { Text = "Close", DialogResult = DialogResult.Cancel, Location = new Point(320, 92), Width = 90 };
        private ISyntaxEdit edit;

        public SearchDialog()
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 124);
            AcceptButton = findNext;
            CancelButton = close;
            Controls.AddRange(new Control[] { new Label { Text = "Find what:", Location = new Point(8, 13), AutoSize = true }, findText, replaceLabel, replaceText, matchCase, wholeWord, backward, findNext, replace, replaceAll, close });
            findNext.Click += (s, e) => Report(edit?.Find(findText.Text, Options) ?? false);
            replace.Click += (s, e) => Report((edit as SyntaxEdit)?.Replace(findText.Text, replaceText.Text, Options) ?? false);
            replaceAll.Click += (s, e) => MessageBox.Show(this, string.Format("{0} occurrence(s) replaced.", (edit as SyntaxEdit)?.ReplaceAll(findText.Text, replaceText.Text, Options) ?? 0), Text);
            close.Click += (s, e) => Hide();
        }

        /// <summary>The options set in the dialog.</summary>
        public SearchOptions Options
        {
            get
            {
                var options = SearchOptions.None;
                if (matchCase.Checked)
                    options |= SearchOptions.CaseSensitive;
                if (wholeWord.Checked)
                    options |= SearchOptions.WholeWordsOnly;
                if (backward.Checked)
                    options |= SearchOptions.BackwardSearch;
                return options;
            }
        }

        public DialogResult Execute(ISyntaxEdit edit)
        {
            return Execute(edit, false, false);
        }

        /// <summary>
        /// Shows the dialog for <paramref name="edit"/> (modal or not), with the replace fields
        /// when <paramref name="replaceMode"/> is set; the selected word is the text to find.
        /// </summary>
        public DialogResult Execute(ISyntaxEdit edit, bool modal, bool replaceMode)
        {
            this.edit = edit;
            Text = replaceMode ? "Replace" : "Find";
            replaceLabel.Visible = replaceText.Visible = replace.Visible = replaceAll.Visible = replaceMode;
            string selected = edit.Selection.SelectedText;
            if (!string.IsNullOrEmpty(selected) && !selected.Contains("\n"))
                findText.Text = selected;
            var owner = edit as IWin32Window;
            if (modal)
                return ShowDialog(owner);
            if (!Visible)
                Show(owner);
            Activate();
            findText.Focus();
            return DialogResult.None;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The dialog is kept for the next search.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }

            base.OnFormClosing(e);
        }

        private void Report(bool found)
        {
            if (!found)
                MessageBox.Show(this, string.Format("\"{0}\" was not found.", findText.Text), Text);
        }
    }
}

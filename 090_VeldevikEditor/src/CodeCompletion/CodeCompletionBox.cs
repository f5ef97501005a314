/*
 * The completion list popup: the provider's items in a list box; Up, Down, Page Up/Down move the
 * selection, Enter/Tab or a double click accept the selected item, Escape closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Editor.CodeCompletion
{
    /// <summary>
    /// The completion list popup.
    /// </summary>
    public class CodeCompletionBox : CodeCompletionBase
    {
        private readonly ICompletionListBox listBox;

        public CodeCompletionBox(Control owner)
            : base(owner)
        {
            listBox = CreateCodeCompletionListBox();
            var control = (Control)listBox;
            control.Dock = DockStyle.Fill;
            control.Font = Font;
            control.DoubleClick += DoDoubleClick;
            Controls.Add(control);
        }

        /// <summary>Images of the items.</summary>
        public ImageList Images
        {
            get { return listBox.Images; }
            set { listBox.Images = value; }
        }

        /// <summary>The text of the selected item (null when none).</summary>
        public string SelectedText => listBox.SelectedIndex >= 0 && listBox.SelectedIndex < listBox.Items.Count
            ? listBox.Items[listBox.SelectedIndex].ToString()
            : null;

        protected ICompletionListBox ListBox => listBox;

        /// <summary>Selects the first item starting with <paramref name="text"/>; false when none does.</summary>
        public bool SelectItem(string text, bool caseSensitive)
        {
            var comparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            for (int i = 0; i < listBox.Items.Count; i++)
            {
                if (listBox.Items[i].ToString().StartsWith(text ?? string.Empty, comparison))
                {
                    listBox.SelectedIndex = i;
                    return true;
                }
            }

            listBox.SelectedIndex = -1;
            return false;
        }

        public override bool ProcessOwnerKey(Keys keyData)
        {
            int count = listBox.Items.Count;
            int index = listBox.SelectedIndex;
            switch (keyData)
            {
                case Keys.Up:
                    Move(index < 0 ? 0 : index - 1, count);
                    return true;
                case Keys.Down:
                    Move(index + 1, count);
                    return true;
                case Keys.PageUp:
                    Move(index - EditConsts.MaxDropDownCount, count);
                    return true;
                case Keys.PageDown:
                    Move(index + EditConsts.MaxDropDownCount, count);
                    return true;
                case Keys.Enter:
                case Keys.Tab:
                    Close(index >= 0);
                    return true;
            }

            return base.ProcessOwnerKey(keyData);
        }

        /// <summary>Creates an instance of the completion list box.</summary>
        protected virtual ICompletionListBox CreateCodeCompletionListBox()
        {
            return new CompletionListBox();
        }

        /// <summary>Called when user double-clicked on the list box to select item.</summary>
        protected virtual void DoDoubleClick(object sender, EventArgs e)
        {
            Close(true);
        }

        protected override string GetAcceptedText()
        {
            return SelectedText;
        }

        protected override void OnProviderChanged()
        {
            listBox.Provider = Provider;
            int sel = Provider?.SelIndex ?? -1;
            listBox.SelectedIndex = sel >= 0 && sel < listBox.Items.Count ? sel : (listBox.Items.Count > 0 ? 0 : -1);
        }

        protected override Size GetPopupSize()
        {
            var control = (Control)listBox;
            int width = 150;
            foreach (object item in listBox.Items)
            {
                string text = item is CompletionListItem c ? c.DisplayText : item.ToString();
                width = Math.Max(width, TextRenderer.MeasureText(text, control.Font).Width + (Images?.ImageSize.Width ?? 0) + 30);
            }

            int rows = Math.Max(1, Math.Min(listBox.Items.Count, EditConsts.MaxDropDownCount));
            int itemHeight = control is ListBox lb ? lb.ItemHeight : 18;
            return new Size(Math.Min(width, 500), rows * itemHeight + 4);
        }

        private void Move(int index, int count)
        {
            if (count == 0)
                return;
            listBox.SelectedIndex = Math.Max(0, Math.Min(index, count - 1));
        }
    }
}

/*
 * The list of a completion box: one row per item of the provider, drawn with the item's image
 * and text; a dotted frame marks the focused row.
 */
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Editor.CodeCompletion
{
    /// <summary>
    /// The list of a completion box.
    /// </summary>
    public interface ICompletionListBox
    {
        IList Items { get; }

        int SelectedIndex { get; set; }

        ImageList Images { get; set; }

        ICodeCompletionProvider Provider { get; set; }
    }

    /// <summary>
    /// One row of the list: its text is the provider's item name.
    /// </summary>
    public class CompletionListItem
    {
        public CompletionListItem(ICodeCompletionProvider provider, int index)
        {
            Provider = provider;
            Index = index;
        }

        public ICodeCompletionProvider Provider { get; }

        public int Index { get; }

        public string DisplayText => Provider.GetColumnText(Index, 0);

        /// <summary>The text the item completes to.</summary>
        public string Name => Provider is IListMembers members && Index < members.Count
            ? (members[Index].InsertText ?? members[Index].Name ?? DisplayText)
            : DisplayText;

        public override string ToString() => Name;
    }

    /// <summary>
    /// The list of a completion box.
    /// </summary>
    public class CompletionListBox : ListBox, ICompletionListBox
    {
        private ICodeCompletionProvider provider;

        public CompletionListBox()
        {
            DrawMode = DrawMode.OwnerDrawFixed;
            IntegralHeight = false;
            BorderStyle = BorderStyle.FixedSingle;
            ItemHeight = 18;
        }

        IList ICompletionListBox.Items => Items;

        public ImageList Images { get; set; }

        public ICodeCompletionProvider Provider
        {
            get
            {
                return provider;
            }

            set
            {
                provider = value;
                BeginUpdate();
                Items.Clear();
                if (provider != null)
                {
                    for (int i = 0; i < provider.Count; i++)
                        Items.Add(new CompletionListItem(provider, i));
                }

                EndUpdate();
            }
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            if (e.Index < 0 || e.Index >= Items.Count)
                return;
            bool selected = (e.State & DrawItemState.Selected) != 0;
            using (var back = new SolidBrush(selected ? SystemColors.Highlight : BackColor))
                e.Graphics.FillRectangle(back, e.Bounds);
            var item = Items[e.Index] as CompletionListItem;
            int x = e.Bounds.Left + 2;
            int imageIndex = item != null ? item.Provider.GetImageIndex(item.Index) : -1;
            if (Images != null && imageIndex >= 0 && imageIndex < Images.Images.Count)
                e.Graphics.DrawImage(Images.Images[imageIndex], x, e.Bounds.Top + (e.Bounds.Height - Images.ImageSize.Height) / 2);
            x += (Images?.ImageSize.Width ?? 0) + 2;
            string text = item != null ? item.DisplayText : Items[e.Index].ToString();
            TextRenderer.DrawText(e.Graphics, text, Font, new Point(x, e.Bounds.Top + 1), selected ? SystemColors.HighlightText : ForeColor);
            DrawItemFocusRectangle(e, (e.State & DrawItemState.Focus) != 0 || selected);
        }

        /// <summary>Draws the frame of the focused row.</summary>
        protected virtual void DrawItemFocusRectangle(DrawItemEventArgs e, bool focused)
        {
            if (focused)
                ControlPaint.DrawFocusRectangle(e.Graphics, e.Bounds);
        }
    }
}

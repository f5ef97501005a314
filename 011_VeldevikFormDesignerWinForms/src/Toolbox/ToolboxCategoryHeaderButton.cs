/*
 * Draws and drives one collapsible toolbox category header, with a hidden text box for renaming it
 * in place. Sizing and painting go to the painter reached through the owning content control. The
 * painter is fed the collapse state, focus, and a mouse state kept by the mouse handlers. A click
 * toggles collapse, when the site allows it, and selects the category. BeginEdit shows the text
 * box; Enter commits through EndEdit, while Escape or the box losing focus go through CancelEdit,
 * which also drops a still-unnamed placeholder category.
 */
using Veldevik.FormDesigner;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

#pragma warning disable CS0618 // Type or member is obsolete

namespace Veldevik.FormDesigner.WinForms.Toolbox
{
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class ToolboxCategoryHeaderButton : Button
	{
		private ToolboxContentControl contentControl;

		/// <summary>
		/// Rename box; its visibility is the editing flag that IsEditing reports.
		/// </summary>
		private TextBox textBoxCategory;

		/// <summary>
		/// Raw name as the content control keys it, including the placeholder name that the
		/// CategoryName property hides.
		/// </summary>
		private string categoryName = string.Empty;

		/// <summary>
		/// Mouse flags read only by GetPaintState to choose the pressed or hovered look.
		/// </summary>
		private bool mouseDown;

		private bool mouseOver;

		/// <summary>
		/// Set after every state change so the next mouse move repaints once; later moves then skip
		/// Invalidate instead of repainting on each move.
		/// </summary>
		private bool invalidateRequired = true;

		public ToolboxCategoryHeaderButton(ToolboxContentControl contentControl, string categoryName)
		{
			this.contentControl = contentControl;
			CategoryName = categoryName;
			Text = categoryName;
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			Margin = Padding.Empty;
			// OnPaint draws the whole client area itself, so double buffering and painting only in
			// WM_PAINT keep the header from flickering.
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);

			textBoxCategory = new TextBox();
			textBoxCategory.TextAlign = HorizontalAlignment.Left;
			textBoxCategory.Visible = false;
			textBoxCategory.Multiline = false;
			// Docked right and narrowed in BeginEdit, so a strip on the left stays free for the
			// category image.
			textBoxCategory.Dock = DockStyle.Right;
			Controls.Add(textBoxCategory);
			// Despite the handler's name, it is attached to KeyDown.
			textBoxCategory.KeyDown += TextBoxCategory_PreviewKeyDown;
			textBoxCategory.LostFocus += TextBoxCategory_LostFocus;
		}

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string CategoryName
        {
            // The placeholder reads as empty, so a freshly added tab paints with blank text and is
            // selected under an empty name.
            get => categoryName == ToolboxConsts.DummyCategory ? string.Empty : categoryName;
            set
            {
                if (categoryName != value)
                    categoryName = value;
            }
        }

		public bool IsEditing => textBoxCategory.Visible;

		/// <summary>
		/// Uses the raw field so the placeholder's collapse state is looked up under its real key.
		/// </summary>
		private bool IsCollapsed => contentControl.IsCategoryCollapsed(categoryName);

		public override Size GetPreferredSize(Size proposedSize)
		{
			// Width comes from the button's text-based autosizing; height comes from the painter,
			// so every header with this font gets the same height.
			return new Size(base.GetPreferredSize(proposedSize).Width, contentControl.ContentControlSite.Painter.GetCategoryHeaderHeight(new ToolboxCategoryHeaderPaintData() { Font = this.Font }));
		}

		public void BeginEdit()
		{
			// Example: Width 200 and an image width of 16 give a 184-pixel box; a header narrower
			// than the image clamps to 0.
			textBoxCategory.Width = Math.Max(0, Width - contentControl.ContentControlSite.Painter.CategoryImageWidth);
			textBoxCategory.Text = CategoryName;
			// Selecting all text lets typing replace the old name outright.
			textBoxCategory.SelectAll();
			textBoxCategory.Visible = true;
			textBoxCategory.Focus();
		}

		public void EndEdit()
		{
			// Typing the placeholder name itself counts as giving no name, so it is handled
			// exactly like a cancel.
			if (string.Compare(textBoxCategory.Text, ToolboxConsts.DummyCategory) == 0)
			{
				CancelEdit();
				return;
			}

			Text = textBoxCategory.Text;
			textBoxCategory.Visible = false;

			// Focus goes back to the header, which paints as selected while focused.
			Focus();
		}

		public void CancelEdit()
		{
			textBoxCategory.Visible = false;
			// A placeholder still selected when editing is abandoned is removed, so an aborted Add
			// Tab leaves no unnamed tab behind.
			if (string.Compare(contentControl.SelectedCategoryName, ToolboxConsts.DummyCategory) == 0)
			{
				contentControl.RemoveCategory(contentControl.SelectedCategoryName);
			}

			Focus();
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);

			// The site can turn off mouse toggling; the category is still selected either way.
			if (contentControl.ContentControlSite.CategoryExpandToggleByMouseAllowed)
			{
				contentControl.SetCategoryCollapsed(categoryName, !IsCollapsed);
			}

			// Passing a null item selects the category itself rather than any tool in it.
			contentControl.ContentControlSite.ToolboxControl.SetSelectedItem(CategoryName, item: null);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);

			mouseDown = true;
			invalidateRequired = true;
			Invalidate();
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);

			mouseOver = false;
			Invalidate();
			invalidateRequired = true;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			mouseOver = true;

			if (invalidateRequired)
			{
				Invalidate();
				invalidateRequired = false;
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);

			mouseDown = false;
			invalidateRequired = true;
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Keyboard focus is what the painter receives as selection.
			contentControl.ContentControlSite.Painter.PaintCategoryHeader(new ToolboxCategoryHeaderPaintData() { Bounds = ClientRectangle, CategoryName = CategoryName, Graphics = e.Graphics, IsCollapsed = IsCollapsed, IsSelected = Focused, State = GetPaintState(), Font = this.Font });
		}

		private void TextBoxCategory_LostFocus(object sender, EventArgs e)
		{
			// Leaving the box discards the typed text just like Escape.
			CancelEdit();
		}

		private ToolboxItemPaintState GetPaintState()
		{
			// Checked in order Disabled, Pressed, Hovered; a button held down while hovered
			// therefore paints as Pressed.
			if (!Enabled)
				return ToolboxItemPaintState.Disabled;
			else if (mouseDown)
				return ToolboxItemPaintState.Pressed;
			else if (mouseOver)
				return ToolboxItemPaintState.Hovered;
			else
				return ToolboxItemPaintState.Normal;
		}

		private void TextBoxCategory_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyData == Keys.Enter)
			{
				EndEdit();

				e.Handled = true;
				// Suppressing the key press keeps the text box from also processing Enter or
				// Escape.
				e.SuppressKeyPress = true;
			}
			else if (e.KeyData == Keys.Escape)
			{
				CancelEdit();

				e.Handled = true;
				e.SuppressKeyPress = true;
			}
		}
	}
}

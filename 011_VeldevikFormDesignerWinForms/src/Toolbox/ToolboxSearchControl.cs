using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Veldevik.Common;

namespace Veldevik.FormDesigner.WinForms.Toolbox
{
    /// <summary>
    /// The toolbox's search box: the typed text becomes the toolbox's <see cref="ToolboxControl.SearchFilter"/>.
    /// The button at its right focuses the box while it is empty and clears it otherwise; Escape clears it too.
    /// </summary>
    [DesignerCategory("Code")]
    [ToolboxItem(false)]
    public class ToolboxSearchControl : Control, ToolboxSearchButton.ISite
    {
        private readonly ToolboxControl toolbox;
        private readonly TextBox textBox;
        private readonly ToolboxSearchButton focusButton;
        private readonly ToolboxSearchButton clearButton;

        public ToolboxSearchControl(ToolboxControl toolbox)
        {
            this.toolbox = toolbox;
            textBox = new TextBox { BorderStyle = BorderStyle.None };
            focusButton = new ToolboxSearchButton(this, ToolboxSearchButtonImage.Focus) { TabStop = false };
            clearButton = new ToolboxSearchButton(this, ToolboxSearchButtonImage.Clear) { TabStop = false, Visible = false };

            textBox.TextChanged += (o, e) =>
            {
                this.toolbox.SearchFilter = textBox.Text;
                UpdateButtons();
            };
            textBox.KeyDown += (o, e) =>
            {
                if (e.KeyCode == Keys.Escape)
                    textBox.Text = string.Empty;
            };
            textBox.GotFocus += (o, e) => Invalidate(true);
            textBox.LostFocus += (o, e) => Invalidate(true);
            focusButton.Click += (o, e) => textBox.Focus();
            clearButton.Click += (o, e) => textBox.Text = string.Empty;

            Controls.AddRange(new Control[] { textBox, focusButton, clearButton });
            BackColor = SystemColors.Window;
            Height = textBox.PreferredHeight + DisplayScaling.AutoScale(6);
        }

        public IToolboxPainter Painter => toolbox.Painter;

        public ControlState ParentControlState
        {
            get
            {
                ControlState state = 0;
                if (textBox.Focused)
                    state |= ControlState.Focused;
                if (ClientRectangle.Contains(PointToClient(MousePosition)))
                    state |= ControlState.Hovered;
                return state;
            }
        }

        public string SearchText
        {
            get => textBox.Text;
            set => textBox.Text = value;
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            var buttonSize = ClientSize.Height;
            var margin = DisplayScaling.AutoScale(3);
            var textHeight = textBox.PreferredHeight;
            textBox.Bounds = new Rectangle(margin, (ClientSize.Height - textHeight) / 2, Math.Max(0, ClientSize.Width - buttonSize - 2 * margin), textHeight);
            focusButton.Bounds = clearButton.Bounds = new Rectangle(ClientSize.Width - buttonSize, 0, buttonSize, buttonSize);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, textBox.Focused ? SystemColors.Highlight : SystemColors.ControlDark, ButtonBorderStyle.Solid);
        }

        private void UpdateButtons()
        {
            var empty = string.IsNullOrEmpty(textBox.Text);
            focusButton.Visible = empty;
            clearButton.Visible = !empty;
        }
    }
}

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Veldevik.Scripter.Debugger.UI
{
    /// <summary>
    /// Animations of a <see cref="Popup"/> while it opens or closes.
    /// </summary>
    public enum PopupAnimations
    {
        None = 0,
    }

    /// <summary>
    /// A drop-down window that shows one content control (data tips, completion lists).
    /// </summary>
    [ToolboxItem(false)]
    [DesignerCategory("Code")]
    public class Popup : ToolStripDropDown
    {
        private readonly ToolStripControlHost host;

        public Popup(Control content)
        {
            Content = content ?? throw new ArgumentNullException(nameof(content));
            AutoSize = false;
            DoubleBuffered = true;
            ResizeRedraw = true;
            Padding = Padding.Empty;
            Margin = Padding.Empty;
            DropShadowEnabled = false;

            host = new ToolStripControlHost(content)
            {
                AutoSize = false,
                Padding = Padding.Empty,
                Margin = Padding.Empty,
            };
            Items.Add(host);
            Size = content.Size;
        }

        /// <summary>
        /// The control shown in the popup; it fills the popup.
        /// </summary>
        public Control Content { get; }

        public PopupAnimations ShowingAnimation { get; set; }

        public PopupAnimations HidingAnimation { get; set; }

        /// <summary>
        /// Whether the content takes the focus when the popup opens.
        /// </summary>
        public bool FocusOnOpen { get; set; } = true;

        /// <summary>
        /// Shows the popup under the area (client coordinates of the control), moved so it stays
        /// on the control's screen.
        /// </summary>
        public void Show(Control control, Rectangle area)
        {
            var screenArea = control.RectangleToScreen(area);
            var working = Screen.FromControl(control).WorkingArea;
            var location = new Point(screenArea.Left, screenArea.Bottom);
            if (location.X + Width > working.Right)
                location.X = Math.Max(working.Left, working.Right - Width);
            if (location.Y + Height > working.Bottom)
                location.Y = Math.Max(working.Top, screenArea.Top - Height);
            Show(location);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (host != null)
            {
                host.Size = Size;
                Content.Size = Size;
            }
        }

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            if (FocusOnOpen)
                Content.Focus();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Content.Dispose();
            base.Dispose(disposing);
        }
    }
}

/*
 * The margin left of the text: the images of the line styles, line numbers and the outlining
 * buttons. A click in it raises Click with the caret moved to the clicked line.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Veldevik.Editor
{
    [Flags]
    public enum GutterOptions
    {
        None = 0,
        PaintLineNumbers = 1,
        PaintLinesBeyondEof = 2,
        ClickableMarker = 4,
        Lines = 8,
    }

    /// <summary>
    /// The margin left of the text.
    /// </summary>
    public class Gutter
    {
        private readonly SyntaxEdit owner;
        private int width = 20;
        private bool visible = true;
        private GutterOptions options = GutterOptions.Lines;

        public Gutter(SyntaxEdit owner)
        {
            this.owner = owner;
        }

        public event EventHandler Click;

        public bool Visible
        {
            get { return visible; }
            set { visible = value; owner.Invalidate(); }
        }

        /// <summary>Width of the image area.</summary>
        public int Width
        {
            get { return width; }
            set { width = value; owner.Invalidate(); }
        }

        public GutterOptions Options
        {
            get { return options; }
            set { options = value; owner.Invalidate(); }
        }

        /// <summary>Images of the line styles (EditLineStyle.ImageIndex).</summary>
        public ImageList Images { get; set; }

        public Color BackColor { get; set; } = SystemColors.Control;

        public Color LineNumbersForeColor { get; set; } = Color.Teal;

        internal int LineNumbersWidth
        {
            get
            {
                if ((options & GutterOptions.PaintLineNumbers) == 0)
                    return 0;
                int digits = Math.Max(3, owner.Lines.Count.ToString().Length);
                return digits * owner.Painter.FontWidth + 4;
            }
        }

        internal int OutlineWidth => owner.Outlining.AllowOutlining ? 12 : 0;

        /// <summary>Width of the whole margin.</summary>
        public int TotalWidth => visible ? width + LineNumbersWidth + OutlineWidth : 0;

        internal void OnClick(EventArgs e)
        {
            Click?.Invoke(owner, e);
        }
    }
}

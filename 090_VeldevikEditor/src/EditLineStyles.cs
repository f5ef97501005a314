/*
 * The line styles an editor knows: colours and a gutter image for lines that carry them in the
 * source's LineStyles (by their index in this list).
 * 093 (Veldevik.Editor.Wpf) compiles this file too, with WPF defined: namespace Veldevik.Editor.Wpf.
 */
using System.Collections.ObjectModel;
using System.Drawing;
#if WPF
using ISyntaxEdit = Veldevik.Editor.Wpf.TextEditor;
#endif

#if WPF
namespace Veldevik.Editor.Wpf
#else
namespace Veldevik.Editor
#endif
{
    /// <summary>
    /// How a line carrying the style is drawn.
    /// </summary>
    public class EditLineStyle
    {
        public EditLineStyle()
        {
        }

        public EditLineStyle(ISyntaxEdit owner)
        {
            Owner = owner;
        }

        public ISyntaxEdit Owner { get; }

        public string Name { get; set; } = string.Empty;

        /// <summary>Colour the line (or the styled range) is filled with, and of its scroll-bar mark (Empty: none).</summary>
        public Color ForeColor { get; set; } = Color.Empty;

        /// <summary>Colour of the text on the styled line (Empty: the text keeps its lexer colours).</summary>
        public Color BackColor { get; set; } = Color.Empty;

        /// <summary>Colour of a frame around the line (Empty: none).</summary>
        public Color PenColor { get; set; } = Color.Empty;

        /// <summary>Image shown in the gutter (index into the gutter's images; -1 none).</summary>
        public int ImageIndex { get; set; } = -1;
    }

    /// <summary>
    /// The line styles an editor knows.
    /// </summary>
    public class EditLineStyles : Collection<EditLineStyle>
    {
    }
}

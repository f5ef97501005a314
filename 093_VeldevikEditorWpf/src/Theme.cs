/*
 * Visual themes of the editor: the colours a theme gives the text area, gutter and selection.
 * TextEditor.VisualTheme sets one (null: the control's own brushes, as Themes/Generic.xaml gives them).
 */
using System.Windows.Media;

namespace Veldevik.Editor.Wpf
{
    public interface IVisualTheme
    {
        string Name { get; }

        Color Background { get; }

        Color Foreground { get; }

        Color SelectionBackground { get; }

        Color GutterBackground { get; }

        Color LineNumbersForeground { get; }
    }

    public class VisualTheme : IVisualTheme
    {
        public static readonly VisualTheme Light = new VisualTheme("Light", Colors.White, Colors.Black, Color.FromRgb(0xAD, 0xD6, 0xFF), Color.FromRgb(0xF4, 0xF4, 0xF4), Colors.Teal);

        public static readonly VisualTheme Dark = new VisualTheme("Dark", Color.FromRgb(0x1E, 0x1E, 0x1E), Color.FromRgb(0xDC, 0xDC, 0xDC), Color.FromRgb(0x26, 0x4F, 0x78), Color.FromRgb(0x25, 0x25, 0x26), Color.FromRgb(0x85, 0x85, 0x85));

        public VisualTheme(string name, Color background, Color foreground, Color selectionBackground, Color gutterBackground, Color lineNumbersForeground)
        {
            Name = name;
            Background = background;
            Foreground = foreground;
            SelectionBackground = selectionBackground;
            GutterBackground = gutterBackground;
            LineNumbersForeground = lineNumbersForeground;
        }

        public string Name { get; }

        public Color Background { get; }

        public Color Foreground { get; }

        public Color SelectionBackground { get; }

        public Color GutterBackground { get; }

        public Color LineNumbersForeground { get; }
    }
}

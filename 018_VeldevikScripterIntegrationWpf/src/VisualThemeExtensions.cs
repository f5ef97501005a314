using System.Collections.Generic;
using System.Windows.Media;
using Veldevik.Editor.Wpf;
using Veldevik.Scripter.Debugger.UI.Wpf;

namespace Veldevik.Scripter.Integration.Wpf
{
    /// <summary>
    /// Data tip colours from an editor's visual theme, so that a data tip shown over a
    /// <see cref="DebugCodeEdit"/> matches its text area.
    /// </summary>
    public static class VisualThemeExtensions
    {
        /// <summary>
        /// The data tip theme (every <see cref="XamlThemeConsts"/> key) of an editor theme: the tip
        /// takes the gutter's background and the text's foreground, dimmed text while an item is
        /// expanded, and the selection colour under the hovered item.
        /// </summary>
        public static XamlTheme GetDataTipTheme(this IVisualTheme theme)
        {
            Color dimmed = Blend(theme.Foreground, theme.Background, 0.5);
            return new XamlTheme(new Dictionary<object, object>
            {
                { XamlThemeConsts.DataTipBackgroundBrushNormal, Brush(theme.GutterBackground) },
                { XamlThemeConsts.DataTipBackgroundBrushHasExpandedItem, Brush(theme.GutterBackground) },
                { XamlThemeConsts.DataTipScrollArrowFillBrushDisabled, Brush(dimmed) },
                { XamlThemeConsts.DataTipScrollArrowFillBrush, Brush(theme.Foreground) },
                { XamlThemeConsts.DataTipExpandArrowExpandedStrokeBrush, Brush(dimmed) },
                { XamlThemeConsts.DataTipExpandArrowCollapsedStrokeBrush, Brush(theme.Foreground) },
                { XamlThemeConsts.DataTipExpandArrowExpandedFillBrush, Brush(theme.Foreground) },
                { XamlThemeConsts.DataTipExpandArrowCollapsedFillBrush, Brush(theme.GutterBackground) },
                { XamlThemeConsts.DataTipBorderBrush, Brush(theme.LineNumbersForeground) },
                { XamlThemeConsts.DataTipTextBrushNormal, Brush(theme.Foreground) },
                { XamlThemeConsts.DataTipTextBrushHasExpandedItem, Brush(dimmed) },
                { XamlThemeConsts.DataTipHoveredItemBackgroundBrush, Brush(theme.SelectionBackground) },
            });
        }

        /// <summary>
        /// Whether a theme's background is dark (luma below one half).
        /// </summary>
        internal static bool IsDark(this IVisualTheme theme)
        {
            var c = theme.Background;
            return 0.299 * c.R + 0.587 * c.G + 0.114 * c.B < 127.5;
        }

        private static Color Blend(Color a, Color b, double amountOfA)
        {
            return Color.FromRgb(
                (byte)(a.R * amountOfA + b.R * (1 - amountOfA)),
                (byte)(a.G * amountOfA + b.G * (1 - amountOfA)),
                (byte)(a.B * amountOfA + b.B * (1 - amountOfA)));
        }

        private static SolidColorBrush Brush(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }
    }
}

/*
 * Names the resource keys that XamlTheme uses for the data tip brushes. Each of the twelve public
 * static string fields holds a string equal to its own field name. Because XamlTheme reads these
 * fields when it is constructed, every dictionary keeps the key values that were current then. A
 * custom dictionary passed to XamlTheme should use these strings as keys, so that lookups find its
 * brushes.
 */
using System.Diagnostics.CodeAnalysis;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    /// <summary>
    /// DebuggerControlXamlThemeConsts class.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Should be non static.")]
    public static class XamlThemeConsts
    {
        /// <summary>
        /// DataTipBackgroundBrushNormal.
        /// </summary>
        public static string DataTipBackgroundBrushNormal = "DataTipBackgroundBrushNormal";

        /// <summary>
        /// DataTipBackgroundBrushHasExpandedItem.
        /// </summary>
        public static string DataTipBackgroundBrushHasExpandedItem = "DataTipBackgroundBrushHasExpandedItem";

        /// <summary>
        /// DataTipScrollArrowFillBrushDisabled.
        /// </summary>
        public static string DataTipScrollArrowFillBrushDisabled = "DataTipScrollArrowFillBrushDisabled";

        /// <summary>
        /// DataTipScrollArrowFillBrush.
        /// </summary>
        public static string DataTipScrollArrowFillBrush = "DataTipScrollArrowFillBrush";

        /// <summary>
        /// DataTipExpandArrowExpandedStrokeBrush.
        /// </summary>
        public static string DataTipExpandArrowExpandedStrokeBrush = "DataTipExpandArrowExpandedStrokeBrush";

        /// <summary>
        /// DataTipExpandArrowExpandedFillBrush.
        /// </summary>
        public static string DataTipExpandArrowExpandedFillBrush = "DataTipExpandArrowExpandedFillBrush";

        /// <summary>
        /// DataTipExpandArrowCollapsedStrokeBrush.
        /// </summary>
        public static string DataTipExpandArrowCollapsedStrokeBrush = "DataTipExpandArrowCollapsedStrokeBrush";

        /// <summary>
        /// DataTipExpandArrowCollapsedFillBrush.
        /// </summary>
        public static string DataTipExpandArrowCollapsedFillBrush = "DataTipExpandArrowCollapsedFillBrush";

        /// <summary>
        /// DataTipBorderBrush.
        /// </summary>
        public static string DataTipBorderBrush = "DataTipBorderBrush";

        /// <summary>
        /// DataTipTextBrushNormal.
        /// </summary>
        public static string DataTipTextBrushNormal = "DataTipTextBrushNormal";

        /// <summary>
        /// DataTipTextBrushHasExpandedItem.
        /// </summary>
        public static string DataTipTextBrushHasExpandedItem = "DataTipTextBrushHasExpandedItem";

        /// <summary>
        /// Key for the hovered item's background, which is the last of the twelve entries that the
        /// parameterless XamlTheme constructor fills.
        /// </summary>
        public static string DataTipHoveredItemBackgroundBrush = "DataTipHoveredItemBackgroundBrush";
    }
}

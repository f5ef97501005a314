/*
 * Resource dictionary of brushes whose keys are the XamlThemeConsts names. One constructor copies
 * caller-supplied pairs unchanged. The parameterless constructor adds a fixed set of twelve
 * solid-color brushes, one for each key.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Media;
using Veldevik.Common.Wpf;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    /// <summary>
    /// DebuggerControlXamlTheme class.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Do not dispose System.Windows.ResourceDictionary")]
    public class XamlTheme : ResourceDictionary
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="XamlTheme"/> class.
        /// DebuggerControlXamlTheme class constructor.
        /// </summary>
        /// <param name="values">DebuggerControl xaml theme values. Key should be in
        /// XamlThemeConsts class.</param>
        public XamlTheme(IDictionary<object, object> values)
        {
            // Pairs are added in enumeration order, and ResourceDictionary.Add throws
            // ArgumentException if a key repeats. A null dictionary fails at the foreach.
            foreach (var pair in values)
            {
                Add(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XamlTheme"/> class.
        /// DebuggerControlXamlTheme class constructor.
        /// </summary>
        public XamlTheme()
        {
            // Every key gets its own new SolidColorBrush. The two background keys share a color
            // value but are separate brush objects, so changing one leaves the other as it is.
            Add(XamlThemeConsts.DataTipBackgroundBrushNormal, new SolidColorBrush(
                ColorHelper.FromRgb(0xE7E8EC)));
            Add(XamlThemeConsts.DataTipBackgroundBrushHasExpandedItem,
                new SolidColorBrush(ColorHelper.FromRgb(0xE7E8EC)));
            Add(XamlThemeConsts.DataTipScrollArrowFillBrushDisabled,
                new SolidColorBrush(ColorHelper.FromRgb(0x717171)));
            Add(XamlThemeConsts.DataTipScrollArrowFillBrush,
                new SolidColorBrush(ColorHelper.FromRgb(0xFDFCAD)));
            Add(XamlThemeConsts.DataTipExpandArrowExpandedStrokeBrush,
                new SolidColorBrush(ColorHelper.FromRgb(0xBABABD)));
            Add(XamlThemeConsts.DataTipExpandArrowCollapsedStrokeBrush,
                new SolidColorBrush(ColorHelper.FromRgb(0x5B5B5C)));
            Add(XamlThemeConsts.DataTipExpandArrowExpandedFillBrush,
                new SolidColorBrush(ColorHelper.FromRgb(0x3D3D3D)));
            Add(XamlThemeConsts.DataTipExpandArrowCollapsedFillBrush,
                new SolidColorBrush(ColorHelper.FromRgb(0xC8CACE)));
            Add(XamlThemeConsts.DataTipBorderBrush,
                new SolidColorBrush(ColorHelper.FromRgb(0xCCCEDB)));
            Add(XamlThemeConsts.DataTipTextBrushNormal,
                new SolidColorBrush(ColorHelper.FromRgb(0x1E1E1E)));
            Add(XamlThemeConsts.DataTipTextBrushHasExpandedItem,
                new SolidColorBrush(ColorHelper.FromRgb(0xA2A4A5)));
            // This is the last default entry. Each of the twelve XamlThemeConsts keys appears
            // exactly once, so there are no duplicate-key failures.
            Add(XamlThemeConsts.DataTipHoveredItemBackgroundBrush,
                new SolidColorBrush(ColorHelper.FromRgb(0xEDEEF0)));
        }
    }
}

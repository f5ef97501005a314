/*
 * Sets tooltip text on a MAUI element through ToolTipProperties.
 */
#nullable enable


using Veldevik.Drawing;

using Microsoft.Maui.Controls;

namespace Veldevik.Scripter.Debugger.UI.MAUI
{
    internal static class MauiUtilities
    {
        public static void SetToolTip(object? instance, string? value)
        {
            // Null or non-bindable instances are silently ignored.
            if (instance is BindableObject obj)
            {
                ToolTipProperties.SetText(obj, value);
            }
        }
    }
}

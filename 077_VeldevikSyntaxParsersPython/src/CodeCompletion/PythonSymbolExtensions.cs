/*
 * Formats Python symbols as text for quick info, member lists and parameter tips. Method symbols
 * render as 'name(params) -> return', other typed symbols as 'name: type', and parameters as
 * 'name: type' with '=...' for optional ones. When formatting is on, every type name is wrapped in
 * a font tag coloured with index 1 of the supplied colour array, with teal as the fallback. With
 * formatting off, the plain display name is used. Only index 1 of the array is read here.
 */
using Veldevik.Syntax.Parsers.Python.SemanticModel;
using System;
using System.Drawing;

namespace Veldevik.Syntax.Parsers.Python.CodeCompletion
{
    /// <summary>
    /// Defines the extension methods for the <see cref="IPythonSymbol"/> interface.
    /// </summary>
    /// <remarks>This class is used to determine the symbol name or data. The resulting
    /// value can be displayed in the <b>quick info tip</b>, <b>list of members</b> or
    /// <b>parameter info tips</b>.</remarks>
    public static class PythonSymbolExtensions
    {
        /// <summary>
        /// {0} receives a '#RRGGBB' colour and {1} the text being coloured.
        /// </summary>
        internal const string HtmlColor = "<font color={0}>{1}</font>";

        // GetParamText(IPythonParameterSymbol)
        /// <summary>
        /// Gets the parameter text for data tipps based on the settings.
        /// </summary>
        /// <param name="symbol">The symbol.</param>
        /// <param name="useFormatting">if set to <c>true</c> [use formatting].</param>
        /// <returns>System.String.</returns>
        public static string GetParamText(this IPythonParameterSymbol symbol, bool useFormatting, Color[] colors)
        {
            // Plain mode returns the symbol's own display name, with no added type or default
            // marker.
            if (!useFormatting)
                return symbol.GetDisplayName();

            var parameterType = symbol.ParameterType != null ? symbol.ParameterType.GetDisplayName() : string.Empty;
            var name = symbol.Name;
            if (!string.IsNullOrEmpty(parameterType))
                name += ": " + GetDataType(parameterType, useFormatting, colors);
            // Optional parameters show '=...' instead of a default value, for example 'size:
            // int=...' with int coloured.
            if (symbol.IsOptional)
                name += "=...";

            return name;
        }

        // GetDataType(IPythonSymbol)
        /// <summary>
        /// Gets the data type for tool tips.
        /// </summary>
        /// <param name="symbol">The symbol.</param>
        /// <param name="useFormatting">if set to <c>true</c> [use formatting].</param>
        /// <returns>System.String.</returns>
        public static string GetDataType(this IPythonSymbol symbol, bool useFormatting, Color[] colors)
        {
            return GetDataType(symbol.GetDataType(), useFormatting, colors);
        }

        // GetDisplayName(IPythonMethodSymbol symbol)
        /// <summary>
        /// Gets the display name for tool tips for a method symbol.
        /// </summary>
        /// <param name="symbol">The symbol.</param>
        /// <param name="useFormatting">if set to <c>true</c> [use formatting].</param>
        /// <returns>System.String.</returns>
        public static string GetDisplayName(this IPythonMethodSymbol symbol, bool useFormatting, Color[] colors)
        {
            var parameters = string.Empty;
            if (symbol.Parameters != null)
            {
                foreach (var parameter in symbol.Parameters)
                {
                    // Each parameter goes through the IPythonSymbol overload and renders as 'name:
                    // type', so optional parameters get no '=...' marker here, unlike
                    // GetParamText.
                    var item = parameter.GetDisplayName(useFormatting, colors);
                    parameters = string.IsNullOrEmpty(parameters) ? item : parameters + ", " + item;
                }
            }

            // Uses ReturnType.Name, and a null ReturnType omits the arrow. For example, name f,
            // parameters a and b typed int, and return type str give 'f(a, b: int) -> str'.
            var returnType = symbol.ReturnType != null ? " -> " +
                GetDataType(symbol.ReturnType.Name, useFormatting, colors) : string.Empty;

            return symbol.Name + "(" + parameters + ")" + returnType;
        }

        // GetDisplayName(IPythonSymbol, bool, Color[])
        /// <summary>
        /// Gets the display name for tool tips.
        /// </summary>
        /// <param name="symbol">The symbol.</param>
        /// <param name="useFormatting">if set to <c>true</c> [use formatting].</param>
        /// <returns>System.String.</returns>
        public static string GetDisplayName(this IPythonSymbol symbol, bool useFormatting, Color[] colors)
        {
            // Method symbols are routed to the method overload; the pattern variable saves a
            // second cast.
            if (symbol is IPythonMethodSymbol methodSymbol)
                return methodSymbol.GetDisplayName(useFormatting, colors);

            var dataType = symbol.GetDataType();
            if (!string.IsNullOrEmpty(dataType))
                return symbol.Name + ": " + GetDataType(dataType, useFormatting, colors);

            // Without a data type, the symbol's plain display name is returned.
            return symbol.GetDisplayName();
        }

        private static string GetDataType(string dataType, bool useFormatting, Color[] colors)
        {
            // Null or empty type text is returned unchanged, so the callers' IsNullOrEmpty checks
            // still work.
            if (!useFormatting || string.IsNullOrEmpty(dataType))
                return dataType;

            // Requires at least two entries with a non-empty index 1, such as the blue fallback
            // from LexerColors. A null array, a short array or an empty colour, as when the
            // repository has no owner, gives teal.
            var color = colors != null && colors.Length > 1 && colors[1] != Color.Empty ? colors[1] : Color.Teal;
            return string.Format(HtmlColor, ColorToHtml(color), dataType);
        }

        private static string ColorToHtml(Color color)
        {
            // Each channel is written as two uppercase hex digits and alpha is dropped; Color.Teal
            // (0, 128, 128) gives '#008080'.
            return "#" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
        }
    }
}

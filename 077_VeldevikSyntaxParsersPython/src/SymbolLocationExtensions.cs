using System;
using Veldevik.Common;

namespace Veldevik.Syntax.Parsers.Python
{
    /// <summary>
    /// Compares symbol locations (FindReferences tells the declaration from its references with it).
    /// </summary>
    internal static class SymbolLocationExtensions
    {
        /// <summary>
        /// Whether both locations name the same place: file (ignoring case), line and column.
        /// </summary>
        public static bool EqualsTo(this SymbolLocation location, SymbolLocation other)
        {
            if (location == null || other == null)
                return location == other;
            return string.Equals(location.FileName ?? string.Empty, other.FileName ?? string.Empty, StringComparison.OrdinalIgnoreCase)
                && location.Line == other.Line && location.Column == other.Column;
        }
    }
}

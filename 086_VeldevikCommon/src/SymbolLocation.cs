/*
 * Where a symbol is declared: a file, a zero-based line and column, and the symbol itself.
 */
namespace Veldevik.Common
{
    public class SymbolLocation
    {
        public string FileName { get; set; }

        public int Line { get; set; }

        public int Column { get; set; }

        public object Symbol { get; set; }

        /// <summary>
        /// Whether the declaration lies in a source file that can be opened.
        /// </summary>
        public bool InSource => !string.IsNullOrEmpty(FileName);
    }
}

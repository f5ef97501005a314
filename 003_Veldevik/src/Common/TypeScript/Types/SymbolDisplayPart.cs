/*
 * Holds one piece of display text together with its kind.
 */
namespace Veldevik.Common.TypeScript.Types
{
    public class SymbolDisplayPart
    {
        public SymbolDisplayPart(string text, SymbolDisplayPartKind kind)
        {
            Text = text;
            Kind = kind;
        }

        public string Text { get; }

        public SymbolDisplayPartKind Kind { get; }

        /// <summary>
        /// Formats as the kind, a colon and space, then the text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}: {1}", Kind, Text);
        }
    }
}

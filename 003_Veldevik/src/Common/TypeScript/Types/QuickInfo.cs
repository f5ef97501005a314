/*
 * Holds the hover details for a symbol: its kind, modifiers, names, span, display parts,
 * documentation parts and tags. The constructor copies each sequence into an array, and
 * GetDescription turns the documentation parts into a single line of text.
 */
using System.Collections.Generic;
using System.Linq;

namespace Veldevik.Common.TypeScript.Types
{
    public class QuickInfo
    {
        public QuickInfo(
                ScriptElementKind kind,
                string kindModifiers,
                string displayName,
                string qualifiedName,
                TextSpan textSpan,
                IEnumerable<SymbolDisplayPart> displayParts,
                IEnumerable<SymbolDisplayPart> documentation,
                IEnumerable<JsDocTagInfo> tags)
        {
            Kind = kind;
            KindModifiers = kindModifiers;
            DisplayName = displayName;
            QualifiedName = qualifiedName;
            TextSpan = textSpan;
            // ToArray enumerates each sequence once and throws if it is null, so none of these
            // three arguments may be null.
            DisplayParts = displayParts.ToArray();
            Documentation = documentation.ToArray();
            Tags = tags.ToArray();
        }

        public ScriptElementKind Kind { get; }

        public string KindModifiers { get; }

        public string DisplayName { get; }

        public string QualifiedName { get; }

        public TextSpan TextSpan { get; }

        public IReadOnlyCollection<SymbolDisplayPart> DisplayParts { get; }

        public IReadOnlyCollection<SymbolDisplayPart> Documentation { get; }

        public IReadOnlyCollection<JsDocTagInfo> Tags { get; }

        /// <summary>
        /// Joins the Text of each documentation part with one space between parts, for example
        /// "Returns" and "the value" give "Returns the value". No documentation gives an empty
        /// string. Because the join checks whether result is still empty, an empty first part adds
        /// no leading space. A part whose Text is null makes the ToString call throw.
        /// </summary>
        public string GetDescription()
        {
            string result = string.Empty;

            if (Documentation != null)
            {
                foreach (SymbolDisplayPart item in Documentation)
                {
                    result = string.IsNullOrEmpty(result)
                        ? item.Text.ToString()
                        : result + ' ' + item.Text.ToString();
                }
            }

            return result;
        }
    }
}

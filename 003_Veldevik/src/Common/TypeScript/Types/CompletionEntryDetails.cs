/*
 * Immutable details for one completion entry: name, kind, kind modifiers, display parts,
 * documentation and JSDoc tags.
 */
using System.Collections.Generic;
using System.Linq;

namespace Veldevik.Common.TypeScript.Types
{
    public class CompletionEntryDetails
    {
        public CompletionEntryDetails(
            string name, ScriptElementKind kind, string kindModifiers, IEnumerable<SymbolDisplayPart> displayParts,
            IEnumerable<SymbolDisplayPart> documentation, IEnumerable<JsDocTagInfo> tags)
        {
            Name = name;
            Kind = kind;
            KindModifiers = kindModifiers;
            // There is no null passthrough here: all three sequences must be non-null, since
            // ToArray throws on null.
            DisplayParts = displayParts.ToArray();
            Documentation = documentation.ToArray();
            Tags = tags.ToArray();
        }

        public string Name { get; }

        public ScriptElementKind Kind { get; }

        public string KindModifiers { get; }

        /// <summary>
        /// Exposed as read-only collections over the arrays copied above.
        /// </summary>
        public IReadOnlyCollection<SymbolDisplayPart> DisplayParts { get; }

        public IReadOnlyCollection<SymbolDisplayPart> Documentation { get; }

        public IReadOnlyCollection<JsDocTagInfo> Tags { get; }
    }
}

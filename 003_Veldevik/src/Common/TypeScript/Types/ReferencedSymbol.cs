/*
 * Pairs the definition of a symbol with the places that reference it, keeping the references as a
 * fixed array.
 */
using System.Collections.Generic;
using System.Linq;

namespace Veldevik.Common.TypeScript.Types
{
    public class ReferencedSymbol
    {
        public ReferencedSymbol(
            ReferencedSymbolDefinitionInfo definition,
            IEnumerable<ReferenceEntry> references)
        {
            Definition = definition;
            // ToArray takes a snapshot of the sequence and throws if it is null.
            References = references.ToArray();
        }

        public ReferencedSymbolDefinitionInfo Definition { get; }

        public IReadOnlyCollection<ReferenceEntry> References { get; }
    }
}

/*
 * Extends definition info with display parts, which the constructor copies into an array so later
 * changes to the passed sequence don't reach the property.
 */
using System.Collections.Generic;
using System.Linq;

namespace Veldevik.Common.TypeScript.Types
{
    public class ReferencedSymbolDefinitionInfo : DefinitionInfo
    {
		public ReferencedSymbolDefinitionInfo(
			string fileName, TextSpan textSpan, ScriptElementKind kind, string name, 
			ScriptElementKind containerKind, string containerName, 
			IEnumerable<SymbolDisplayPart> displayParts) : base(fileName, textSpan, kind,
				name, containerKind, containerName)
		{
			// A null sequence makes ToArray throw ArgumentNullException.
			DisplayParts = displayParts.ToArray();
		}

		public IReadOnlyCollection<SymbolDisplayPart> DisplayParts { get; }
    }
}

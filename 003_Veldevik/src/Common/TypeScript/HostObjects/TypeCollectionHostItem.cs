/*
 * Named host item over type descriptions, which are copied with ToArray so later changes to the
 * source are not seen.
 */
using System.Collections.Generic;
using System.Linq;

namespace Veldevik.Common.TypeScript.HostObjects
{
	public class TypeCollectionHostItem : HostItem
	{
		public TypeCollectionHostItem(string name, IEnumerable<TypeInfoBase> types,
			HostItemOptions options = HostItemOptions.GlobalMembers) : base(name, options)
		{
			Types = types.ToArray();
		}

		public IReadOnlyList<TypeInfoBase> Types { get; }
	}
}

using System;

namespace Veldevik.Common.TypeScript.HostObjects
{
	/// <summary>
	/// How a host item is exposed to scripts. The low bits are those of ClearScript's HostItemFlags,
	/// which the script host casts these values to; the bits of this library's own options lie clear
	/// of ClearScript's. Project files name the values ("GlobalMembers, GenerateDescriptions").
	/// </summary>
	[Flags]
	public enum HostItemOptions
	{
		None = 0,

		/// <summary>The item's members are exposed as globals (HostItemFlags.GlobalMembers).</summary>
		GlobalMembers = 1,

		/// <summary>Older name of <see cref="GlobalMembers"/>.</summary>
		Members = GlobalMembers,

		/// <summary>The generated type definitions carry the XML documentation of the members.</summary>
		GenerateDescriptions = 0x100,
	}
}

/*
 * Base for named script host items. Name and Options are set once by the constructor, and Options
 * defaults to GlobalMembers.
 */
namespace Veldevik.Common.TypeScript.HostObjects
{
	public abstract class HostItem
	{
		protected HostItem(string name, HostItemOptions options = HostItemOptions.GlobalMembers)
		{
			Name = name;
			Options = options;
		}

		public string Name { get; private set; }
		public HostItemOptions Options { get; private set; }
	}
}

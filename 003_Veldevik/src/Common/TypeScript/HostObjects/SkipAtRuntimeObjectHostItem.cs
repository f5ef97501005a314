/*
 * Subtype of ObjectHostItem with identical construction and checks.
 */
namespace Veldevik.Common.TypeScript.HostObjects
{
	public class SkipAtRuntimeObjectHostItem : ObjectHostItem
	{
		public SkipAtRuntimeObjectHostItem(string name, object value, HostItemOptions options = HostItemOptions.None)
		: base(name, value, options)
		{
		}
	}
}

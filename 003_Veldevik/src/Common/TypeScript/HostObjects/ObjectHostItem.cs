/*
 * Named host item wrapping one non-null object, with options defaulting to None. A null name or
 * value throws ArgumentNullException.
 */
using System;

namespace Veldevik.Common.TypeScript.HostObjects
{
	public class ObjectHostItem : HostItem
	{
		public ObjectHostItem(string name, object value, HostItemOptions options = HostItemOptions.None) : base(name,
			options)
		{
			if (name == null)
				throw new ArgumentNullException(nameof(name));
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			Value = value;
		}

		public object Value { get; private set; }
	}
}

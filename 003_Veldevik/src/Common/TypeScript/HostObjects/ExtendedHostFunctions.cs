/*
 * Adds script-callable helpers on top of ClearScript's ExtendedHostFunctions: copying a script
 * array element by element into a new host array of T, overloads of toByte and type that fill in
 * the base arguments, and toObject, which returns its input unchanged.
 */
using System;
using Microsoft.ClearScript;
using Microsoft.ClearScript.JavaScript;

namespace Veldevik.Common.TypeScript.HostObjects
{
	public class ExtendedHostFunctions : Microsoft.ClearScript.ExtendedHostFunctions
	{
		public object toArray<T>(dynamic array)
		{
			dynamic jsArray = newArr<T>(array.length);

			for (var i = 0; i < array.length; i++)
			{
				jsArray[i] = array[i];
			}

			return jsArray;
		}

		public object toByte(object input)
		{
			return base.toByte((IConvertible)input);
		}

		public object type(string name)
		{
			return base.type(name, Array.Empty<object>());
		}

		public object toObject(object value)
		{
			return value;
		}
	}
}

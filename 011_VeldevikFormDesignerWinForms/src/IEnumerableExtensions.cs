/*
 * Compares two sequences of possibly different element types pair by pair with a caller-supplied
 * predicate.
 */
using System;
using System.Collections.Generic;
using Veldevik.Common;

namespace Veldevik.FormDesigner.WinForms
{
	public static class IEnumerableExtensions
	{
		public static bool SequenceEqual<T1, T2>(this IEnumerable<T1> first, IEnumerable<T2> second, Func<T1, T2, bool> comparer)
		{
			if (first == null)
				throw new NullReferenceException(nameof(first));

			if (second == null)
				throw new NullReferenceException(nameof(second));

			using (IEnumerator<T1> e1 = first.GetEnumerator())
			using (IEnumerator<T2> e2 = second.GetEnumerator())
			{
				while (e1.MoveNext())
				{
					if (!(e2.MoveNext() && comparer(e1.Current, e2.Current)))
						return false;
				}

				// A leftover element in second means the lengths differ, for example [1,2] against
				// [1,2,3] gives false.
				if (e2.MoveNext())
					return false;
			}

			return true;
		}
	}
}

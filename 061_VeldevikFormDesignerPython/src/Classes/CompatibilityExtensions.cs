/*
 * Two helpers in the style of other languages: Splice swaps a list range for new items and returns
 * what it removed, and JavaSubstring slices a string by start and end index.
 */
using System.Collections.Generic;

namespace Veldevik.FormDesigner.Python.Classes
{
    internal static class CompatibilityExtensions
    {
        public static List<T> Splice<T>(this List<T> input, int start, int count, params T[] objects)
        {
            var deletedRange = input.GetRange(start, count);
            input.RemoveRange(start, count);
            input.InsertRange(start, objects);
            return deletedRange;
        }

        public static string JavaSubstring(this string s, int begin, int end)
        {
            // The end index is exclusive, so begin 2 and end 5 take three characters, at indices 2
            // to 4.
            return s.Substring(begin, end - begin);
        }
    }
}

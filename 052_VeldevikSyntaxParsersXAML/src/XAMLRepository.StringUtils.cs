/*
 * Scans editor text around the caret: whitespace and delimiter tests, the extent of the word or
 * run at a position, and where an element name ends after a given column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Veldevik.Syntax.Parsers.XAML
{
	public partial class XAMLRepository
	{
		/// <summary>
		/// This class describes string routines.
		/// </summary>
		internal class StringUtils
		{
			/// <summary>
			/// Returns the position right after the first occurrence of the node name at or after the start position.
			/// </summary>
			/// <param name="name">Node name.</param>
			/// <param name="pos">Start search position.</param>
			/// <param name="text">Input string.</param>
			public static int GetNodeNameEndPosition(string name, int pos, string text)
			{
				// Takes the first literal match at or after pos and adds the name's length, e.g.
				// "Grid" from 1 in "<Grid>" gives 5; with no match the result is name.Length.
				var indexes = GetAllIndexes(text, name).ToList();
				return indexes.Where(x => x >= pos).FirstOrDefault() + name.Length;
			}

			/// <summary>
			/// Returns true if given character is a white space character.
			/// </summary>
			/// <param name="ch">The character to be checked.</param>
			/// <returns>Return true if given character is a white space character.</returns>
			public static bool IsWhitespace(char ch)
			{
				// Only space, tab and ideographic space count here; line breaks are still
				// delimiters because they are below ' '.
				return ((ch == ' ') || (ch == '\t') || (ch == '\u3000'));
			}

			/// <summary>
			/// Returns true if <paramref name="s"/> at position <paramref name="pos"/> is a white space character.
			/// </summary>
			/// <returns>Return true if <paramref name="s"/> at position <paramref name="pos"/> 
			/// is a white space character.</returns>
			public static bool IsWhitespace(string s, int pos)
			{
				return IsWhitespace(s[pos]);
			}

			/// <summary>
			/// Determine if a letter is a Delimiter
			/// </summary>
			/// <param name="ch">The letter</param>
			public static bool IsDelimiter(char ch, char[] delimiters)
			{
				// Every character up to ' ', including control characters, is a delimiter whatever
				// the list holds.
				return ch <= ' ' || ((delimiters != null && delimiters.Contains(ch)));
			}

			/// <summary>
			/// Extends the input text to the next white space or the next delimiter
			/// </summary>
			/// <param name="s">The text to scan</param>
			/// <param name="pos">The offset to start the scan</param>
			/// <param name="left">Where the action begins</param>
			/// <param name="right">Where the action ends</param>
			public static bool GetWord(string s, int pos, out int left, out int right, char[] delimiters)
			{
				// Returns false for an empty string, for pos past the end, or when stepping back
				// goes below zero.
				int length = s.Length;
				left = 0;
				right = 0;

				if (s != "" && pos <= length)
				{
					// A caret at the end, or on a delimiter or whitespace, moves back one so a
					// word ending at the caret is found.
					if (pos == length) pos--;

					if (IsDelimiter(s[pos], delimiters) || IsWhitespace(s, pos))
						pos--;

					if (pos < 0) return false;

					// Extends over one kind of run: whitespace, delimiters other than whitespace,
					// or word characters. E.g. in "a.bc" with '.' a delimiter, pos 3 gives left 2
					// and right 3.
					if (IsWhitespace(s, pos))
					{
						// Left
						left = pos;
						while ((left > 0) && (IsWhitespace(s, left - 1)))
							left--;
						// Right
						right = pos;
						while ((right < (length - 1)) && (IsWhitespace(s, right + 1)))
							right++;
					}
					else if (IsDelimiter(s[pos], delimiters))
					{
						// Left
						left = pos;
						while ((left > 0) && (IsDelimiter(s[left - 1], delimiters) && (!IsWhitespace(s, left - 1))))
							left--;
						// Right
						right = pos;
						while ((right < (length - 1)) && IsDelimiter(s[right + 1], delimiters) && (!IsWhitespace(s, right + 1)))
							right++;
					}
					else
					{
						// Left
						left = pos;
						while ((left > 0) && (!IsDelimiter(s[left - 1], delimiters)) && (!IsWhitespace(s, left - 1)))
							left--;
						// Right
						right = pos;
						while ((right < (length - 1)) && (!IsDelimiter(s[right + 1], delimiters)) && (!IsWhitespace(s, right + 1)))
							right++;
					}

					return true;
				}

				return false;
			}

			private static IEnumerable<int> GetAllIndexes(string source, string matchString)
			{
				// Escaping makes names with regex metacharacters match literally; matches do not
				// overlap.
				matchString = Regex.Escape(matchString);

				foreach (Match match in Regex.Matches(source, matchString))
					yield return match.Index;
			}
		}
	}
}

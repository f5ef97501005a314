/*
 * Line-based helpers that find XML-like elements and values in text held as a list of lines,
 * without parsing XML. FindLineStartingWith is the basic scan. FindElement uses it to find a start
 * tag and then its closing line. Both FindAll methods repeat a search starting just past the
 * previous hit. GetAttributeOrSublementValue then reads one value from a found element's lines
 * joined together.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Veldevik.ExtensibilityStudio.Deployment.Utilities
{
	public static class TextOps
	{
		/// <summary>
		/// Leading whitespace is ignored but trailing whitespace is not; a startLine at or beyond
		/// the end gives null without scanning.
		/// </summary>
		public static int? FindLineStartingWith(IList<string> lines, string startString, int startLine = 0)
		{
			for (int i = startLine; i < lines.Count; ++i)
				if(lines[i].TrimStart().StartsWith(startString))
					return i;

			return null;
		}

		/// <summary>
		/// Expands each element into its line indices in order, so Element(3, 2) yields 3 and 4;
		/// overlapping elements produce repeated indices.
		/// </summary>
		public static IEnumerable<int> GetLineIndicesOfElements(IEnumerable<Element> elements)
		{
			var lines = new List<int>();
			foreach(var element in elements)
				lines.AddRange(Enumerable.Range(element.Start, element.Count));

			return lines;
		}

		public static int[] FindAllLinesStartingWith(IList<string> lines, string startString)
		{
			var occurrences = new List<int>();
			int startSearchAt = 0;
			while(true)
			{
				int? occurrence = FindLineStartingWith(lines, startString, startSearchAt);
				if(occurrence == null)
					break;

				occurrences.Add(occurrence.Value);
				// Restarting one line past the hit keeps the same line from being found again.
				startSearchAt = occurrence.Value + 1;
			}
			return occurrences.ToArray();
		}

		public static Element FindElement(IList<string> lines, string tagName, int startIndex = 0)
		{
			// The prefix check also matches longer tag names, so "dep" finds "<dependency".
			int? startLine = FindLineStartingWith(lines, "<" + tagName, startIndex);
			if(startLine == null)
				return null;

			// check if it is a one-line element
			string startLineValue = lines[startLine.Value];
			// A start line ending in "/>", or holding its own closing tag, is taken as an element
			// spanning one line.
			if(startLineValue.TrimEnd().EndsWith("/>") || startLineValue.Contains("</" + tagName))
				return new Element(startLine.Value, 1);

			// if not - try to find end line
			int? endLine = FindLineStartingWith(lines, "</" + tagName, startLine.Value);
			// A multi-line start with no closing line throws a bare Exception.
			if(endLine == null)
				throw new Exception();

			// A start at 2 with its closing tag at 5 gives Element(2, 4).
			return new Element(startLine.Value, endLine.Value - startLine.Value + 1);
		}

		public static Element[] FindAllElements(IList<string> lines, string tagName)
		{
			var elements = new List<Element>();
			int startSearchAt = 0;
			while(true)
			{
				var element = FindElement(lines, tagName, startSearchAt);
				if(element == null)
					break;

				elements.Add(element);
				// Searching resumes after the whole element, so same-named tags nested inside it
				// are never returned on their own.
				startSearchAt = element.Start + element.Count;
			}
			return elements.ToArray();
		}

		/// <summary>
		/// An attribute is tried first, reading up to the next quote, so id="A.B" gives A.B. Then a
		/// child element is tried, reading up to the next "&lt;". Both are plain substring
		/// searches, so a longer name that ends in attributeName also matches.
		/// </summary>
		public static string GetAttributeOrSublementValue(IList<string> lines, Element element, string attributeName)
		{
			string elementText = GetElementText(lines, element);
			string attrStart = attributeName + "=\"";
			int attrStartIndex = elementText.IndexOf(attrStart);
			if(attrStartIndex != -1)
			{
				int attrEndIndex = elementText.IndexOf("\"", attrStartIndex + attrStart.Length);
				if(attrEndIndex == -1)
					throw new Exception();
				
				return elementText.Substring(attrStartIndex + attrStart.Length, attrEndIndex - attrStartIndex - attrStart.Length);
			}

			string startElement = "<" + attributeName + ">";
			int startElementIndex = elementText.IndexOf(startElement);
			if(startElementIndex != -1)
			{
				int endElementIndex = elementText.IndexOf("<", startElementIndex + startElement.Length);
				if(endElementIndex == -1)
					throw new Exception();

				return elementText.Substring(startElementIndex + startElement.Length, endElementIndex - startElementIndex - startElement.Length);
			}

			// Null means neither an attribute nor a child element was found.
			return null;
		}

		private static string[] GetElementLines(IList<string> lines, Element element)
		{
			var data = new List<string>();
			for(int i = element.Start; i < element.Start + element.Count; ++i)
				data.Add(lines[i]);

			return data.ToArray();
		}

		/// <summary>
		/// Lines are joined with no separator, so a value that spans lines comes back without line
		/// breaks.
		/// </summary>
		private static string GetElementText(IList<string> lines, Element element)
		{
			return string.Join("", GetElementLines(lines, element));

		}
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using Veldevik.Scripter.Debugger.ExpressionEvaluation.CodeCompletion;

namespace Veldevik.Scripter.Debugger.UI.Wpf.Evaluation.CodeCompletion
{
	/// <summary>
	/// Filters and orders completion symbols against the text typed so far.
	/// </summary>
	public class SymbolDisplayCollectionService
	{
		/// <summary>
		/// Gets items from <param name="items"></param> that match the string <param name="searchString"></param>.
		/// </summary>
		public virtual IEnumerable<Symbol> GetFilteredItems(IEnumerable<Symbol> items, string searchString)
		{
			IEnumerable<Symbol> filteredItems = items.Where(x => ItemFilter(x, searchString));
			return filteredItems;
		}

		/// <summary>
		/// Sorts the symbols based on how closely they match the string <param name="searchString"></param>.
		/// </summary>
		/// <param name="prioritizeCaseSensitiveMatch">Whether to prioritize strings that have the same characters
		/// as the search string.</param>
		public virtual IEnumerable<Symbol> SortSymbols(
			IEnumerable<Symbol> symbols,
			string searchString,
			bool prioritizeCaseSensitiveMatch)
		{
			// Works on a copy, so the caller's sequence is never reordered.
			var result = new List<Symbol>(symbols);
			Action<int?> moveSymbol = index =>
			{
				Symbol symbol = result[index.Value];
				result.RemoveAt(index.Value);
				result.Insert(0, symbol);
			};

			int startIndex = 0;
			while (true)
			{
				// Insertions happen at the beginning of the list, so all already processed items will be ahead of us.
				int? index = FindSymbolByName(result, startIndex, searchString, StringComparison.OrdinalIgnoreCase);
				if (index == null)
					break;

				// Case-insensitive matches will only bubble upwards in the list, so there is no need to recheck from the start.
				moveSymbol(index);
				startIndex++;
			}

			// Prioritize case-sensitive match to be the first item.
			if (prioritizeCaseSensitiveMatch)
			{
				// Runs after the case-insensitive pass, so an exact-case match ends up first,
				// ahead of the other case variants.
				int? index = FindSymbolByName(result, 0, searchString, StringComparison.Ordinal);
				if (index != null)
					moveSymbol(index);
			}

			return result;
		}

		protected virtual bool ItemFilter(Symbol item, string searchString)
		{
			// Prefix match ignoring case; an empty search string matches every symbol.
			return item.Name.StartsWith(searchString, StringComparison.OrdinalIgnoreCase);
		}

		protected virtual int? FindSymbolByName(IList<Symbol> symbols, int startIndex, string name,
			StringComparison comparison)
		{
			for (int i = startIndex; i < symbols.Count; i++)
			{
				if (symbols[i].Name.Equals(name, comparison))
					return i;
			}

			return null;
		}
	}
}

/*
 * Holds a block's member symbols in a list that is created on first read of BlockMembers.
 * HasMember never creates the list and reports false while none exists.
 */
using System.Collections.Generic;

namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
	/// <summary>
	/// IPythonBlockSymbol 
	/// Represents python block statement: if, else, try, catch, finally, for etc.
	/// </summary>
	public class PythonBlockSymbol : PythonSymbol, IPythonBlockSymbol
	{
		private IList<IPythonSymbol> blockMembers;

		public PythonBlockSymbol(string name, IPythonSymbol containingSymbol)
			: base(name, containingSymbol)
		{
			// The kind is always Block, whatever name is given.
			SymbolKind = PythonSymbolKind.Block;
		}

		/// <summary>
		/// Block members list.
		/// </summary>
		/// <value>Python symbol object collection.</value>
		public IList<IPythonSymbol> BlockMembers
		{
			get
			{
				if (blockMembers == null)
				{
					blockMembers = new List<IPythonSymbol>();
				}

				return blockMembers;
			}
			set
			{
				blockMembers = value;
			}
		}

		protected bool HasMember(string name)
		{
			if (blockMembers == null)
				return false;
			foreach (IPythonSymbol sym in blockMembers)
			{
				// Names are compared exactly, and the first match returns. The list may hold
				// several symbols with the same name.
				if (sym.Name == name)
					return true;
			}

			return false;
		}
	}
}

/*
 * Defines a symbol with its own name and container that stands in for a referenced symbol.
 * Description, kind and scope are copied from the referenced symbol once, at construction, while
 * display name and data type are forwarded to it on every call.
 */
namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
	/// <summary>
	/// Provides a container for any Python syntactic element that allows naming.
	/// </summary>
	public class PythonAliasSymbol : PythonSymbol, IPythonAliasSymbol
	{
		private IPythonSymbol referenceSymbol;

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="PythonAliasSymbol">PythonAliasSymbol</see> class.
		/// </summary>
		/// <param name="name">Symbol name.</param>
		/// <param name="containingSymbol">Containing symbol.</param>
		public PythonAliasSymbol(string name, IPythonSymbol containingSymbol, IPythonSymbol referenceSymbol) : base(name, containingSymbol)
		{
			Name = name;
			// These values are copied once, so later changes to the referenced symbol's
			// description, kind or scope do not show here, unlike the forwarded display name and
			// data type.
			Description = referenceSymbol.Description;
			SymbolKind = referenceSymbol.SymbolKind;
			Scope = referenceSymbol.Scope;
			this.referenceSymbol = referenceSymbol;
		}

		/// <summary>
		/// Reference python symbol.
		/// </summary>
		public IPythonSymbol ReferenceSymbol => referenceSymbol;

		/// <summary>
		/// Gets the symbol display name.
		/// </summary>
		public override string GetDisplayName()
		{
			return referenceSymbol.GetDisplayName();
		}

		/// <summary>
		/// (overrides PythonSymbol.GetDataType())
		/// </summary>
		public override string GetDataType()
		{
			return referenceSymbol.GetDataType();
		}
	}
}

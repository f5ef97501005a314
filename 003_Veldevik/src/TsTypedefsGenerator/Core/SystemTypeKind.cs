namespace Veldevik.TsTypedefsGenerator.Core
{
	/// <summary>
	/// The TypeScript built-in type a CLR type maps to.
	/// </summary>
	public enum SystemTypeKind
	{
		Number,
		String,
		Bool,
		Date,
		Void,
		Any,
	}
}

/*
 * Declares an IronPython repository that adds nothing to PythonRepository, passing its owner, case
 * sensitivity and syntax tree straight to the base constructor.
 */
using Veldevik.Syntax.Lexer;
using Veldevik.Syntax.Parsers;
using Veldevik.Syntax.Parsers.Python.CodeCompletion;

namespace Veldevik.Syntax.Parsers.Python.CodeCompletion
{
	/// <summary>
	/// Inherits all completion behaviour, image loading and disposal unchanged.
	/// </summary>
	public class IronPythonRepository : PythonRepository
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="IronPythonRepository"/> class.
		/// </summary>
		/// <param name="owner">The owner.</param>
		/// <param name="caseSensitive">if set to <c>true</c> [case sensitive].</param>
		/// <param name="syntaxTree">The syntax tree.</param>
		public IronPythonRepository(ISyntaxParser owner, bool caseSensitive, ISyntaxTree syntaxTree)
			: base(owner, caseSensitive, syntaxTree)
		{
		}
	}
}

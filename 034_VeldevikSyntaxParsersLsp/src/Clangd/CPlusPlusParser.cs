/*
 * C++ variant of CParser that keeps all of its behaviour and differs only by supplying a C++
 * tokenizer and a C++ workspace (language ID "cpp").
 */
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design;

using Veldevik.Common;
using Veldevik.Syntax;
using Veldevik.Syntax.Lexer;
using Veldevik.Syntax.Parsers.Clang;


namespace Veldevik.Syntax.Parsers.Lsp.Clangd
{
	[ToolboxItem(true)]
	[ToolboxBitmap(typeof(CPlusPlusParser), "Images.CppParser.Icon.bmp")]
	[DesignerCategory("Code")]
	public class CPlusPlusParser : CParser
	{
		public CPlusPlusParser(IContainer container) : base(container)
		{
		}

		public CPlusPlusParser() : this(null)
		{
		}

		public new CPlusPlusWorkspace Workspace => (CPlusPlusWorkspace)base.Workspace;

		/// <summary>
		/// CParser.InitLexer calls this, so the C++ tokenizer takes over colouring, outlining and
		/// the syntax tree.
		/// </summary>
		protected override SyntaxParser CreateTokenizer()
		{
			return new CPlusPlusTokenizer();
		}

		protected override LspWorkspace CreateWorkspace()
		{
			return new CPlusPlusWorkspace();
		}
	}
}

/*
 * Editor parser component for C that splits its work in two. A local tokenizer created in
 * InitLexer handles colouring, outlining, the lexer scheme and the syntax tree, while the LSP base
 * class handles completion through a CWorkspace and a CRepository. Strings assigned to the parser
 * go to both sides so they share the same text. Subclasses can swap the tokenizer through
 * CreateTokenizer.
 */
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design;

using Veldevik.Common;
using Veldevik.Syntax;
using Veldevik.Syntax.Lexer;
using Veldevik.Syntax.Parsers.Clang;
using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Syntax.Parsers.Lsp.Clangd
{
	[ToolboxItem(true)]
	[ToolboxBitmap(typeof(CParser), "Images.CParser.Icon.bmp")]
	[DesignerCategory("Code")]
	public class CParser : LspParser
	{
		/// <summary>
		/// ResetOptions restores this value and ShouldSerializeOptions compares against it, so the
		/// designer stores Options only when they differ.
		/// </summary>
		public static SyntaxOptions DefaultCLangSyntaxOptions = (SyntaxOptions)2157;

		/// <summary>
		/// Including the letters makes typing an identifier a completion trigger.
		/// ShouldSerializeCodeCompletionChars compares the characters as a string, so the same set
		/// in a different order still counts as changed.
		/// </summary>
		public static string DefaultCLangCodeCompletionChars =
		  ".(<>,:[/abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ=";

		public static string DefaultCLangDelimiters = ";.,:'\"{}[]()?!@$%^&*-+=|\\/<>";

		private SyntaxParser tokenizer;

		public CParser() : this(null)
		{
		}

		public CParser(IContainer container) : base(container)
		{
			Delimiters = DefaultCLangDelimiters.ToCharArray();
			Options = DefaultCLangSyntaxOptions;
		}

		public new CWorkspace Workspace => (CWorkspace)base.Workspace;

		public override ILexScheme Scheme
		{
			get
			{
				// The object from CreateTokenizer must be castable to Lexer.Lexer here and to
				// Parser in Strings, or these accessors throw InvalidCastException.
				return ((Lexer.Lexer)tokenizer).Scheme;
			}

			set
			{
				((Lexer.Lexer)tokenizer).Scheme = value;
			}
		}

		public override IStringList Strings
		{
			get
			{
				return base.Strings;
			}

			set
			{
				base.Strings = value;
				((Parser)tokenizer).Strings = value;
			}
		}

		public override ISyntaxTree SyntaxTree
		{
			get
			{
				return tokenizer.SyntaxTree;
			}

			set
			{
				tokenizer.SyntaxTree = value;
			}
		}

		public override bool CaseSensitive
		{
			get
			{
				return true;
			}
		}

		public override void ReparseText()
		{
			// The local tokenizer is reparsed before the base class runs its own reparse.
			tokenizer.ReparseText();
			base.ReparseText();
		}

		public override int ParseText(int state, int line, string str, ref StringItemInfo[] colorData)
		{
			return tokenizer.ParseText(state, line, str, ref colorData);
		}

		public override int Outline(IList<IRange> ranges)
		{
			return tokenizer.Outline(ranges);
		}

		public override void CodeCompletion(string text, StringItemInfo[] textData, Point position, bool useThread, CodeCompletionArgs e)
		{
			base.CodeCompletion(text, textData, position, useThread, e);
		}

		public override ICodeCompletionRepository CreateRepository()
		{
			return new CRepository(this);
		}

		public override bool IsCodeCompletionChar(char ch, byte style, ref int interval)
		{
			// The delay is overridden only when the base accepts the character. For the listed
			// completion types, interval becomes ParserConsts.DefaultCodeCompletionDelay, and
			// other types keep whatever the base set.
			var result = base.IsCodeCompletionChar(ch, style, ref interval);

			if (result)
			{
				switch (GetCompletionType(ch))
				{
					case CodeCompletionType.ListMembers:
					case CodeCompletionType.ParameterInfo:
					case CodeCompletionType.StaticElement:
					case CodeCompletionType.None:
					case CodeCompletionType.CompleteWord:
						interval = ParserConsts.DefaultCodeCompletionDelay;
						break;
						
					default:
						break;
				}
			}

			return result;
		}

		public override void ResetOptions()
		{
			Options = DefaultCLangSyntaxOptions;
		}

		public override void ResetCodeCompletionChars()
		{
			CodeCompletionChars = DefaultCLangCodeCompletionChars.ToCharArray();
		}

		public override bool ShouldSerializeCodeCompletionChars()
		{
			return new string(CodeCompletionChars) != DefaultCLangCodeCompletionChars;
		}

		public override bool ShouldSerializeOptions()
		{
			return Options != DefaultCLangSyntaxOptions;
		}

		protected virtual SyntaxParser CreateTokenizer()
		{
			return new CTokenizer();
		}

		protected override void InitLexer()
		{
			// The tokenizer is created before base initialisation, so every member that forwards
			// to it has an object from then on.
			tokenizer = CreateTokenizer();
			base.InitLexer();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Common.Utilities.Dispose(ref tokenizer);
			}

			base.Dispose(disposing);
		}

		protected override LspWorkspace CreateWorkspace()
		{
			return new CWorkspace();
		}
	}
}

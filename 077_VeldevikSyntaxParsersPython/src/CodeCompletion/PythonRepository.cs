/*
 * Answers the editor's Python completion requests (declaration lookup, references, member lists,
 * parameter tips and quick info) by querying the semantic model through a lazily created
 * completion service. The returned symbols become list entries. Each symbol kind maps to one
 * completion-table index that serves as the entry's member type, category and image index at once.
 * Text is built with HTML and keyword/type colours from the owner's style scheme when the
 * receiving object asks for formatting. List and tip requests clear the previous members before
 * filling a new object. Both image lists are owned here and released on dispose.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Drawing;
using System;
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;
using Veldevik.Syntax.Parsers.Python.CodeCompletion;
using Veldevik.Syntax.Parsers.Python.SemanticModel;

namespace Veldevik.Syntax.Parsers.Python.CodeCompletion
{
	/// <summary>
	/// The owner may be null, in which case no scheme colours are available and only the colouring
	/// of text changes.
	/// </summary>
	public class PythonRepository : CodeCompletionRepository, IPythonRepository
	{
		protected const int ConstImageDelta = 10;

		/// <summary>
		/// Parser whose scheme supplies the lexer colours used in formatted text.
		/// </summary>
		private ISyntaxParser owner;
		/// <summary>
		/// Image strips loaded from embedded resources in the constructor and disposed together
		/// with the repository.
		/// </summary>
		private IDisposable internalImages;
		private IDisposable internalImagesHighDpi;
		private PythonCodeCompletionService codeCompletionService;

		/// <summary>
		/// Initializes a new instance of the <see cref="PythonRepository"/> class.
		/// </summary>
		/// <param name="owner">The owner.</param>
		/// <param name="caseSensitive">
		/// if set to <c>true</c> [case sensitive].
		/// </param>
		/// <param name="syntaxTree">The syntax tree.</param>
		public PythonRepository(ISyntaxParser owner, bool caseSensitive, ISyntaxTree syntaxTree)
			: base(caseSensitive, syntaxTree)
		{
			this.owner = owner;
			internalImages = LoadImageListFromStrip("DotNetImages.png");
			internalImagesHighDpi = LoadImageListFromStrip("DotNetImagesHighDpi.png");
		}

		public override IDisposable Images => internalImages;

		public override IDisposable ImagesHighDpi => internalImagesHighDpi;


		protected PythonCodeCompletionService CodeCompletionService
		{
			get
			{
				// Created on first use through the virtual factory, so a derived repository can
				// substitute its own service.
				if (codeCompletionService == null)
					codeCompletionService = CreateCodeCompletionService();
				return codeCompletionService;
			}
		}

		protected Color[] LexerColors
		{
			get
			{
				// Index 0 holds the reserved-word colour and index 1 the type colour; with no
				// owner both stay Color.Empty.
				var result = new[] { Color.Empty, Color.Empty };
				if (owner != null)
				{
					var lexStyle = owner.Scheme.Styles.FindLexStyle(StringConsts.ReswordsInternalName);
					result[0] = lexStyle != null ? lexStyle.ForeColor : Color.Empty;

					lexStyle = owner.Scheme.Styles.FindLexStyle(SyntaxParserConsts.TypesInternalName);
					// A missing type style falls back to blue, while a missing keyword style
					// leaves index 0 empty. An empty index 1 is later replaced with teal by the
					// symbol extensions.
					result[1] = lexStyle != null ? lexStyle.ForeColor : Color.Blue;
				}

				return result;
			}
		}

		/// <summary>
		/// Return the declaration for the given node.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <returns>An object for the given node.</returns>
		public virtual IPythonSymbol FindDeclaration(IPythonSemanticModel model, ISyntaxNode node)
		{
			// A null model yields null instead of a lookup.
			return model == null ? null : model.GetSymbol(node);
		}

		/// <summary>
		/// Returns a list of referencess.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <returns>An object with references.</returns>
		public virtual IList<SymbolReference> GetReferences(IPythonSemanticModel model, ISyntaxNode node)
		{
			var decl = FindDeclaration(model, node);
			// References are looked up only when the node resolves to a symbol and a model exists;
			// otherwise the result is null.
			if (decl == null || model == null)
				return null;

			var result = model.GetReferences(decl);

			return result;
		}

		/// <summary>
		/// Returns an object of an <see cref="IPythonMethodSymbol"/> type
		/// that follows by a method name at the given position.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="argumentIndex">The argument index.</param>
		/// <returns>The found <see cref="IPythonMethodSymbol"/>
		/// or <b>null</b>.</returns>
		public virtual IParameterInfo ParameterInfo(IPythonSemanticModel model, ISyntaxNode node, int argumentIndex)
		{
			if (model == null)
				return null;

			var codeCompletionService = CodeCompletionService;
			var symbols = codeCompletionService.GetSignatureSymbols(model, node);
			// With no signature candidates the method returns before clearing anything, so the
			// previous members stay in place.
			if (symbols == null)
				return null;

			// A def of a script's class takes the instance first (self), which a call through an
			// instance, or of the class for its __init__, passes itself: the arguments begin at the
			// next parameter (through the class the model finds only static methods).
			if (symbols.Count > 0 && symbols[0] is IPythonMethodSymbol method && !method.IsStatic && method.ContainingModule != null &&
				method.ContainingSymbol is IPythonClassSymbol && !(method.ContainingSymbol is IPythonModuleSymbol))
				argumentIndex++;

			ClearListMembers();
			var members = new PythonParameterInfo();
			// Every candidate gets the same argumentIndex, so all signatures highlight the same
			// argument position.
			FillMethodSymbols(members, symbols, argumentIndex);
			members.ShowParams = true;

			return members;
		}

		/// <summary>
		/// Returns an object of a type that implements the <see cref="ListMembers"/> class.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="position">The position.</param>
		/// <returns>The list of members.</returns>
		public virtual IListMembers ListMembers(IPythonSemanticModel model, ISyntaxNode node, Point position)
		{
			if (model == null)
				return null;

			var codeCompletionService = CodeCompletionService;
			var symbols = codeCompletionService.GetContextSymbols(model, node, position);

			// An empty symbol list is treated like null, so the caller gets no list object rather
			// than an empty one.
			if (symbols == null || symbols.Count == 0)
				return null;

			ClearListMembers();
			var members = new PythonListMembers();
			// The formatting flag is read from the newly created list, so that list's default
			// decides whether HTML is produced.
			var useFormatting = members.UseHtmlFormatting;
			var colors = LexerColors;

			FillSymbols(members, symbols, useFormatting, colors);
			members.Images = ScaledImages;
			members.ShowDescriptions = true;

			return members;
		}

		/// <summary>
		/// Returns an <see cref="QuickInfo"/> object.
		/// </summary>
		/// <param name="symbol">The symbol.</param>
		/// <returns>An <see cref="QuickInfo"/> object.</returns>
		public virtual IQuickInfo GetQuickInfo(IPythonSymbol symbol)
		{
			var memberIndex = symbol == null ? -1 : GetMemberIndex(symbol);
			IQuickInfo quickInfo = new QuickInfo(memberIndex);
			if (symbol == null)
				return quickInfo;
			// Formatting follows the new QuickInfo's own default setting.
			var useFormatting = quickInfo.UseHtmlFormatting;

			// Name and type come first. A non-empty description follows on the next line,
			// converted with ToHtml in formatted mode.
			var text = symbol.GetDisplayName(useFormatting, LexerColors);
			var description = symbol.Description;
			if (!string.IsNullOrEmpty(description))
            {
			    text += useFormatting ?
				    SyntaxConsts.DefaultBrTag + description.ToHtml() : "\r\n" + description;
            }

			quickInfo.Text = text;
			quickInfo.Symbol = symbol.Name;
			// Only local variables, fields and properties are flagged as evaluable.
			quickInfo.CanEvaluateSymbol = CanEvaluateSymbol(symbol.SymbolKind);
			quickInfo.Images = ScaledImages;

			return quickInfo;
		}

		protected virtual void FillSymbols(IListMembers members, IList<IPythonSymbol> symbols,
			bool useFormatting, Color[] colors)
		{
			foreach (var symbol in symbols)
				FillSymbol(members, symbol, useFormatting, colors);
		}

		protected virtual void FillSymbol(IListMembers members, IPythonSymbol symbol, bool useFormatting, Color[] colors)
		{
			// Check whether already added a method node
			var memberIndex = GetMemberIndex(symbol);
			// CanAddMember decides, from the name and member index, whether the entry is added.
			// The final flag is true unless the target is a parameter tip.
			if (CanAddMember(members, MemberAttribute.None, symbol.Name, memberIndex, !(members is IParameterInfo)))
			{
				var member = members.CreateListMember();

				member.Name = symbol.Name;
				// DisplayText keeps the plain name for the list row, while Description below holds
				// the formatted signature and text.
				member.DisplayText = symbol.GetDisplayName();

				var text = symbol.GetDisplayName(useFormatting, colors);
				var description = symbol.Description;
				if (!string.IsNullOrEmpty(description))
				{
					// Uses the list's own flag rather than the useFormatting argument; ListMembers
					// passes that same flag, so the two agree on that path.
					text += members.UseHtmlFormatting ?
						SyntaxConsts.DefaultBrTag + description.ToHtml() : "\r\n" + description;
				}
				member.Description = text;

				// Member type and image share one index; for example, a field symbol gets the
				// Fields table value for both.
				member.MemberType = memberIndex;
				member.ImageIndex = memberIndex;
				AddMember(members, member);
			}
		}

		protected virtual void FillParameters(IListMember member, IPythonSymbol symbol,
			bool useFormatting, Color[] colors)
		{
			var methodSymbol = symbol as IPythonMethodSymbol;
			// Non-method symbols and methods with no parameters leave Parameters unset, so the
			// entry's GetParamText prints '()'.
			if (methodSymbol == null || methodSymbol.Parameters.Count == 0)
				return;

			member.Parameters = new ParameterMembers();
			foreach (var parameter in methodSymbol.Parameters)
			{
				var item = member.Parameters.AddParameterMember();

				item.Name = parameter.Name;
				item.DataType = parameter.GetDataType();
				item.Text = parameter.GetParamText(useFormatting, colors);
				// In formatted mode the parameter description is converted with ToHtml before it
				// is stored.
				item.Description = useFormatting ? parameter.Description.ToHtml() : parameter.Description;
			}
		}

		protected virtual void FillMethodSymbol(IParameterInfo members, IPythonSymbol symbol,
			int argumentIndex, bool useFormatting, Color[] colors)
		{
			var memberIndex = GetMemberIndex(symbol);

			// Unlike FillSymbol, no duplicate check is made, so every candidate signature becomes
			// its own entry.
			var member = members.CreateListMember();

			member.Name = symbol.Name;
			// The data type text may already carry colour tags; the entry's GetParamText appends
			// it after ' -> '.
			member.DataType = symbol.GetDataType(useFormatting, colors);
			FillParameters(member, symbol, useFormatting, colors);
			member.MemberType = memberIndex;
			member.ImageIndex = memberIndex;
			member.Description = useFormatting ? symbol.Description.ToHtml() : symbol.Description;
			// Stored on each entry so that its signature bolds, and its Description appends, the
			// argument at this index.
			member.CurrentParamIndex = argumentIndex;
			AddMember(members, member);
		}

		protected virtual PythonCodeCompletionService CreateCodeCompletionService()
		{
			return new PythonCodeCompletionService();
		}

		protected virtual void FillMethodSymbols(IParameterInfo members, IList<IPythonSymbol> symbols,
			int argumentIndex)
		{
			var useFormatting = members.UseHtmlFormatting;
			// Colours and the formatting flag are read once for the whole batch rather than once
			// per symbol.
			var colors = LexerColors;
			foreach (var symbol in symbols)
				FillMethodSymbol(members, symbol, argumentIndex, useFormatting, colors);
		}

		protected virtual bool CanEvaluateSymbol(PythonSymbolKind symbolKind)
		{
			// Methods, classes, imports and parameters are never reported as evaluable.
			return symbolKind == PythonSymbolKind.LocalVar || symbolKind == PythonSymbolKind.Field ||
				symbolKind == PythonSymbolKind.Property;
		}

		protected virtual int GetMemberIndex(IPythonSymbol symbol)
		{
			// Kinds without a table entry, such as Property, keep -1, which PythonListMember turns
			// into the uncategorized category. Parameters share the Locals entry with local
			// variables.
			var memberIndex = -1;
			switch (symbol.SymbolKind)
			{
				case PythonSymbolKind.Include:
					memberIndex = (int)PythonCompletionTable.Namespaces;
					break;

				case PythonSymbolKind.Class:
					memberIndex = (int)PythonCompletionTable.Classes;
					break;

				case PythonSymbolKind.Method:
					memberIndex = (int)PythonCompletionTable.Methods;
					break;

				case PythonSymbolKind.LocalVar:
				case PythonSymbolKind.Parameter:
					memberIndex = (int)PythonCompletionTable.Locals;
					break;

				case PythonSymbolKind.Field:
					memberIndex = (int)PythonCompletionTable.Fields;
					break;
			}

			return memberIndex;
		}

		protected override void Dispose(bool disposing)
		{
			// The image lists are released only on an explicit dispose, not from a finalizer path.
			if (disposing)
			{
				Utilities.Dispose(ref internalImages);
				Utilities.Dispose(ref internalImagesHighDpi);
			}

			base.Dispose(disposing);
		}

		private IDisposable LoadImageListFromStrip(string resourceName)
		{
			// The resource name is the fixed prefix plus the file name, resolved relative to the
			// PythonRepository type.
			// The editor that shows the images supplies the loader (CodeCompletionRepository.LoadImagesFunc).
			return LoadImagesFunc?.Invoke(typeof(PythonRepository).Assembly,
				"Veldevik.Syntax.Parsers.Advanced.Python.Images." + resourceName);
		}
	}
}

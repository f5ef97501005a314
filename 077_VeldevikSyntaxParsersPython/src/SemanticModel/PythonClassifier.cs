/*
 * Stores the style of method and type names for each text line, so an editor can color identifiers
 * and keep those colors in place while text is edited. Build walks a parse tree and asks the
 * semantic model for the symbol of each reference node. It records method symbols with style 100
 * and type symbols with style 101, passing them through PythonTokenizer into a TokenList that
 * holds one list of LineToken entries per line. Edits reported through PositionChanged move,
 * stretch or shrink the stored tokens without a re-parse. ClassifyIdentifier then returns a style
 * for a position, and the static table of built-in names takes priority over stored tokens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Veldevik.Common;

namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
	/// <summary>
	/// The classifier service for Python language.
	/// </summary>
	public class PythonClassifier : IPythonClassifier
	{
		/// <summary>
		/// Represents a token with a special style, located in some text line.
		/// </summary>
		public class LineToken
		{
			/// <summary>
			/// Creates a new instance of LineToken class.
			/// </summary>
			/// <param name="line">A line in the text file</param>
			/// <param name="start">Token start position</param>
			/// <param name="len">Token length</param>
			/// <param name="style">Token style</param>
			public LineToken(int line, int start, int len, int style)
			{
				Line = line;
				Start = start;
				Length = len;
				Style = style;
			}

			/// <summary>
			/// Specifies a position of line, to which a token belongs.
			/// </summary>
			public int Line { get; set; }
			/// <summary>
			/// The token start position (specified for the line).
			/// </summary>
			public int Start { get; set; }
			/// <summary>
			/// Token style (see <see cref="TokenStyles"/>).
			/// </summary>
			public int Style { get; set; }
			/// <summary>
			/// Token length.
			/// </summary>
			public int Length { get; set; }

			/// <summary>
			/// Makes a clone (a copy) of current token.
			/// </summary>
			public LineToken Clone()
			{
				// Clone gives an independent copy, so the lists built when lines are split or
				// joined can be edited without moving the tokens of the line they came from.
				return new LineToken(Line, Start, Length, Style);
			}
		}

		/// <summary>
		/// Represents a list of tokens for all text file.
		/// In a list each token belongs to some text line.
		/// Tokens for same line contain as the items list,
		/// which is the item in the main list.
		/// </summary>
		public class TokenList : List<IList<LineToken>>
		{
			/// <summary>
			/// Creates a new instance of TokenList.
			/// </summary>
			/// <param name="capacity">Initial capacity of the list</param>
			public TokenList(int capacity)
			{
				// Capacity only preallocates: Count starts at zero, and GetTokens or
				// PositionChangedY add null placeholders, so a null entry means a line with no
				// tokens.
				this.Capacity = capacity;
			}

			/// <summary>
			/// Performs re-indexing of tokens in the tokens list
			/// when new line(s) added or deleted.
			/// </summary>
			/// <param name="x">Caret position X</param>
			/// <param name="y">Caret position Y</param>
			/// <param name="deltaY">New lines added number.</param>
			public void PositionChangedY(int x, int y, int deltaY)
			{
				
				// A zero delta or a line outside the list changes nothing, so edits below the last
				// tokenized line leave the list as it is.
				if (deltaY != 0 && y >= 0 && y < Count)
				{
					if (deltaY > 0)
					{
						// The list grows first and is then copied from the end backwards, which
						// shifts each entry down by deltaY without overwriting entries not yet
						// moved. Example: Count 5, y 2, deltaY 2 gives Count 7, with entries 2..4
						// moved to 4..6.
						for (int i = 0; i < deltaY; i++)
							Add(null);

						for (int i = Count - 1; i >= y + deltaY; i--)
							this[i] = this[i - deltaY];

						// Lines strictly between y and y+deltaY are new and start empty; with
						// deltaY 1 this loop does nothing.
						for (int i = y + 1; i < y + deltaY; i++)
							this[i] = null;

						// Line y+deltaY now holds the original token list of the split line, while
						// line y gets clones of the tokens that start at or before the caret;
						// PositionChanged then shifts the moved list through PositionChangedX.
						this[y] = CopyNextTokens(y, x);
					}
					else
					{
						// For a join, line y keeps its own tokens and gains clones of the tokens
						// from the removed line whose Start is at or after x, and the lines below
						// are pulled up by -deltaY.
						for (int i = y; i < Count + deltaY; i++)
						{
							if (i == y)
								this[i] = CopyPrevTokens(this[i],
									i - deltaY, x);
							else
								this[i] = this[i - deltaY];
						}

						// Trailing entries are removed from the end, and the Count check keeps line y
						// when the joined lines had no entries.
						for (int i = 0; i < -deltaY; i++)
						{
							if (Count <= y + 1)
								break;
							RemoveAt(Count - 1);
						}
					}
				}
			}

			/// <summary>
			/// Performs re-indexing of tokens in the tokens list
			/// when new character(s) inserted or deleted in the line.
			/// </summary>
			/// <param name="x">Caret position X</param>
			/// <param name="y">Line position</param>
			/// <param name="deltaX">New characters inserted or deleted number</param>
			public void PositionChangedX(int x, int y, int deltaX, char ch)
			{
				if (deltaX != 0 && y >= 0 && y < Count)
				{
					IList<LineToken> tokens = this[y];
					if (tokens != null)
					{
						foreach (LineToken token in tokens)
						{
							// Tokens starting at or after the caret move with the text; Start is
							// clamped so a deletion never leaves it negative.
							if (token.Start >= x)
							{
								token.Start = token.Start + deltaX;
								token.Start = Math.Max(token.Start, 0);
							}
							else
							{
								// A token that starts inside the deleted range before x shrinks by
								// the deleted count, clamped at zero.
								if (deltaX < 0 && token.Start >= x + deltaX)
								{
									token.Length = token.Length + deltaX;
									token.Length = Math.Max(token.Length, 0);
								}
								else
								{
									// Otherwise a token spanning the caret grows on insert or
									// shrinks on delete. On insert its end may equal x, but on
									// delete its end must pass x. Example: Start 2, Length 5, x 5,
									// deltaX -2 leaves Length 3.
									if (token.Start + token.Length >= x &&
										deltaX > 0 || token.Start + token.Length > x &&
										deltaX < 0)
									{
										// Typing at the exact end of a token extends it unless ch
										// is a stop char. With Start 0, Length 3, x 3 and deltaX
										// 1, typing 'o' gives Length 4, while typing '(' leaves
										// Length 3. A Length of Int32.MaxValue is never changed.
										if (token.Start + token.Length != x ||
											deltaX <= 0 || (!IsStopChar(ch)))
										{
											token.Length = token.Length +
												(token.Length == Int32.MaxValue ? 0 : deltaX);
											token.Length = Math.Max(token.Length, 0);
										}
									}
								}
							}
						}
					}
				}
			}

			/// <summary>
			/// Updates tokens in the tokens list when line position or
			/// some text in a line changed, a line added or deleted.
			/// </summary>
			/// <param name="x">Caret position</param>
			/// <param name="y">Caret position</param>
			/// <param name="deltaX">New characters inserted or deleted number</param>
			/// <param name="deltaY">New lines added or deleted number</param>
			public void PositionChanged(int x, int y, int deltaX, int deltaY, char ch)
			{
				if (y < 0 || x < 0)
					return;

				// On a split the lines move first, so the character shift is applied to line
				// y+deltaY, which now holds the original token list of line y.
				if (deltaY > 0)
				{
					PositionChangedY(x, y, deltaY);
					PositionChangedX(x, y + deltaY, deltaX, ch);
				}
				else
					if (deltaY < 0)
					{
						// On a join the lower line is shifted before it is merged: an x of 0 makes
						// every token there move by deltaX, and PositionChangedY then copies those
						// at or after x into line y.
						PositionChangedX(0, y - deltaY, deltaX, ch);
						PositionChangedY(x, y, deltaY);
					}
				else
					{
						PositionChangedX(x, y, deltaX, ch);
					}
			}

			/// <summary>
			/// Gets a list of tokens belonging to a given text line.
			/// </summary>
			/// <param name="index">Line index</param>
			/// <param name="add">If TRUE, a new list is created, if necessary.
			/// If FALSE, null is returned, if list is not already exists.</param>
			public IList<LineToken> GetTokens(int index, bool add)
			{
				// Missing lines are padded with null entries even when add is false, so a lookup
				// beyond the end grows the list.
				if (index < 0)
					return null;

				while (index >= Count)
					this.Add(null);

				IList<LineToken> tokens = this[index];
				if (tokens == null && add)
				{
					tokens = new List<LineToken>();
					this[index] = tokens;
				}
				return tokens;
			}

			/// <summary>
			/// Adds the token to the list of tokens owned by text line.
			/// </summary>
			/// <param name="x">Token position X</param>
			/// <param name="y">Token position Y, the line index value</param>
			/// <param name="length">Token length</param>
			/// <param name="style">Token style</param>
			public void AddToken(int x, int y, int length, int style)
			{
				IList<LineToken> tokens = GetTokens(y, true);
				tokens.Add(new LineToken(y, x, length, style));
			}

			/// <summary>
			/// Gets a token style by its position in the text.
			/// </summary>
			/// <param name="x">Token start position X</param>
			/// <param name="y">Token start position Y (line index)</param>
			/// <param name="style">Token style, if defined</param>
			/// <returns>TRUE is token found, FALSE - if not</returns>
			public bool GetToken(int x, int y, out int style)
			{
				IList<LineToken> tokens = GetTokens(y, false);
				if (tokens != null)
				{
					foreach (LineToken token in tokens)
					{
						// Ranges are half-open: a token with Start 4 and Length 3 covers x 4, 5
						// and 6, but not 7. Tokens are checked in the order they were added, so
						// the earliest match wins where ranges overlap.
						if ((x >= token.Start) && (x < token.Start + token.Length))
						{
							style = token.Style;
							return true;
						}
					}
				}

				// -1 marks that no token was found, though the list may still have grown through
				// GetTokens.
				style = -1;
				return false;
			}

			/// <summary>
			/// Returns null when the line has no token list. Otherwise it returns clones of the
			/// tokens whose Start is at or before start, and the original list is left untouched.
			/// </summary>
			private IList<LineToken> CopyNextTokens(int index, int start)
			{
				if (this[index] == null)
					return null;

				IList<LineToken> lineTokens = new List<LineToken>();
				foreach (LineToken token in this[index])
					if (token.Start <= start)
						lineTokens.Add(token.Clone());

				return lineTokens;
			}

			/// <summary>
			/// Appends to the given list, in place, clones of the tokens of line index whose Start
			/// is at or after start. A new list is made only when tokens is null and line index has
			/// tokens; otherwise null is returned.
			/// </summary>
			private IList<LineToken> CopyPrevTokens(IList<LineToken> tokens,
				int index, int start)
			{
				IList<LineToken> lineTokens = tokens ??
					(this[index] != null ? new List<LineToken>() : null);
				if (lineTokens != null && this[index] != null)
					foreach (LineToken token in this[index])
						if (token.Start >= start)
							lineTokens.Add(token.Clone());

				return lineTokens;
			}
			private bool IsStopChar(char ch)
			{
				// The null character never counts as a stop char; only punctuation and separator
				// characters do.
				return (ch != (char)0) &&
					(char.IsPunctuation(ch) || char.IsSeparator(ch));
			}
		}

		/// <summary>
		/// Simple text tokenizer for Python
		/// </summary>
		public class PythonTokenizer
		{
			/// <summary>
			/// Clears the tokenizer state.
			/// </summary>
			public void Clear()
			{
				tokens.Clear();
			}

			/// <summary>
			/// Reports that a cursor position changed, or line(s) inserted/deleted,
			/// or line content changed.
			/// </summary>
			/// <param name="x">Cursor position X</param>
			/// <param name="y">Cursor position Y</param>
			/// <param name="deltaX">New characters inserted or deleted number</param>
			/// <param name="deltaY">New lines added or deleted number</param>
			public virtual void PositionChanged(int x, int y, int deltaX, int deltaY,
				char ch)
			{
				tokens.PositionChanged(x, y, deltaX, deltaY, ch);
			}

			/// <summary>
			/// Adds a new token to a given position.
			/// </summary>
			/// <param name="x">Token X position</param>
			/// <param name="y">Token Y position</param>
			/// <param name="length">Token length</param>
			/// <param name="style">Token style</param>
			public virtual void AddToken(int x, int y, int length, int style)
			{
				tokens.AddToken(x, y, length, style);
			}

			/// <summary>
			/// Gets a token style by its position in the text.
			/// </summary>
			/// <param name="x">Token start position X</param>
			/// <param name="y">Token start position Y (line index)</param>
			/// <param name="style">Token style, if defined</param>
			/// <returns>TRUE is token found, FALSE - if not</returns>
			public bool GetToken(int x, int y, out int style)
			{
				return tokens.GetToken(x, y, out style);
			}

			/// <summary>
			/// Created empty; GetTokens adds entries as tokens are stored, and Clear empties the
			/// list before each Build.
			/// </summary>
			private PythonClassifier.TokenList tokens =
				new PythonClassifier.TokenList(0);
		}

		/// <summary>
		/// Dictionary of known function names including system functions.
		/// These names will be always colored as functions, if function
		/// position not found.
		/// </summary>
		public static IDictionary<string, int> KnownFunctions
		{
			get
			{
				// The table is built on first access and then shared by every classifier instance.
				if (knownFunctions == null)
					PythonClassifier.InitKnownFunctions();
				return knownFunctions;
			}
		}
		private static IDictionary<string, int> knownFunctions = null;

		private PythonClassifier.PythonTokenizer tokenizer =
			new PythonClassifier.PythonTokenizer();

		/// <summary>
		/// Clears the state of module, when begin parsing the new file.
		/// </summary>
		public virtual void Clear()
		{
			tokenizer.Clear();
		}

		/// <summary>
		/// Adds new symbol to the tokenizer.
		/// </summary>
		public void AddSymbol(int x, int y, int length, IPythonSymbol symbol)
		{
			// Method symbols get style 100 and type symbols 101; any other kind of symbol adds no
			// token.
			if (symbol is IPythonMethodSymbol)
				tokenizer.AddToken(x, y, length, (int)PythonLexerToken.Method_Literal);
			else
				if (symbol is IPythonTypeSymbol)
					tokenizer.AddToken(x, y, length, (int)PythonLexerToken.Type_Literal);
		}

		/// <summary>
		/// Builds the tokenizer state basing on parse tree built by parser.
		/// </summary>
		/// <param name="root"> Node at begin of parse tree</param>
		/// <param name="model">Semantic model is used to get symbols
		/// for identifier reference nodes</param>
		public void Build(ISyntaxNode root, IPythonSemanticModel model)
		{
			// Clearing first drops the tokens from the previous parse, so the stored tokens
			// reflect only the given tree.
			Clear();
			AddNode(root, model);
		}

		/// <summary>
		/// Reports that cursor position or line(s) inserted/deleted,
		/// or line content changed, to the classifier.
		/// </summary>
		/// <param name="x">Cursor position X</param>
		/// <param name="y">Cursor position Y</param>
		/// <param name="deltaX">New characters inserted or deleted number</param>
		/// <param name="deltaY">New lines added or deleted number</param>
		public virtual void PositionChanged(int x, int y, int deltaX, int deltaY, char ch)
		{
			tokenizer.PositionChanged(x, y, deltaX, deltaY, ch);
		}

		/// <summary>
		/// Gets style for identifier, which is known BEFORE parsing.
		/// </summary>
		/// <param name="x">Identifier position X</param>
		/// <param name="y">Identifier position Y</param>
		/// <param name="identifier">Identifier text (name)</param>
		/// <returns>Token style</returns>
		public virtual int ClassifyIdentifier(int x, int y, string identifier)
		{
			// Built-in names take priority over stored tokens, so an identifier named list gets
			// 100 even where a type token with 101 was recorded. Positions that match neither get
			// 99.
			if (IsKnownFunction(identifier))
				return (int)PythonLexerToken.Method_Literal;

			int style;
			if (tokenizer.GetToken(x, y, out style))
				return style;
			
			return (int)PythonLexerToken.Identifier_Literal;
		}

		/// <summary>
		/// Checks if the node could be a reference in terms of classifier.
		/// </summary>
		protected virtual bool IsValidReference(ISyntaxNode node)
		{
			// A node qualifies only if the parser marked it with ReferenceFlag and it is not a
			// Typename or Exception node.
			if ((node.Options & PythonParser.PythonNodeOptions.ReferenceFlag) == 0)
				return false;

			PythonNodeType type = (PythonNodeType)node.NodeType;
			if (type == PythonNodeType.Typename || type == PythonNodeType.Exception)
				return false;

			return true;
		}

		// enumerates all nodes of a given tree
		// and gets symbol for every one using the semantic model
		// if the symbol found adds it to the tokenizer if needed
		protected virtual void AddNode(ISyntaxNode node,
			IPythonSemanticModel model)
		{
			// The walk is recursive and pre-order: each node is checked before its children, so
			// the whole tree is covered.
			if (IsValidReference(node))
			{
				IPythonSymbol symbol = model.GetSymbol(node);
				if (symbol != null)
					AddSymbol(node, symbol);
			}

			if (node.HasChildren)
				foreach (ISyntaxNode child in node.ChildList)
					AddNode(child, model);
		}

		// adds a symbol to the tokenizer
		protected virtual void AddSymbol(ISyntaxNode node, IPythonSymbol symbol)
		{
			if (symbol is IPythonMethodSymbol || symbol is IPythonTypeSymbol)
			{
				IRange range = node.GetNameRange();
				// Names spanning more than one line are skipped, because a LineToken belongs to a
				// single line; the length is the column difference on that line.
				if (range.StartPoint.Y == range.EndPoint.Y)
					AddSymbol(range.StartPoint.X,
						range.StartPoint.Y, range.EndPoint.X - range.StartPoint.X, symbol);
			}
		}

		// checks if the identifier is a known name
		// (python system function or standard function)
		protected virtual bool IsKnownFunction(string name)
		{
			return PythonClassifier.KnownFunctions.ContainsKey(name);
		}

		// creates a dictionary with known names
		private static void InitKnownFunctions()
		{
			// Every entry maps to 100, the style ClassifyIdentifier returns for these names;
			// Dictionary.Add would throw if a name were listed twice.
			int func = (int)PythonLexerToken.Method_Literal;
			knownFunctions = new Dictionary<string, int>();
			knownFunctions.Add("abs", func);
			knownFunctions.Add("all", func);
			knownFunctions.Add("any", func);
			knownFunctions.Add("ascii", func);
			knownFunctions.Add("bin", func);
			knownFunctions.Add("bytearray", func);
			knownFunctions.Add("bytes", func);
			knownFunctions.Add("callable", func);
			knownFunctions.Add("chr", func);
			knownFunctions.Add("compile", func);
			knownFunctions.Add("complex", func);
			knownFunctions.Add("delattr", func);
			knownFunctions.Add("dict", func);
			knownFunctions.Add("dir", func);
			knownFunctions.Add("divmod", func);
			knownFunctions.Add("enumerate", func);
			knownFunctions.Add("eval", func);
			knownFunctions.Add("filter", func);
			knownFunctions.Add("format", func);
			knownFunctions.Add("frozenset", func);
			knownFunctions.Add("getattr", func);
			knownFunctions.Add("globals", func);
			knownFunctions.Add("hasattr", func);
			knownFunctions.Add("hex", func);
			knownFunctions.Add("id", func);
			knownFunctions.Add("input", func);
			knownFunctions.Add("issubclass", func);
			knownFunctions.Add("iter", func);
			knownFunctions.Add("locals", func);
			knownFunctions.Add("map", func);
			knownFunctions.Add("max", func);
			knownFunctions.Add("memoryview", func);
			knownFunctions.Add("min", func);
			knownFunctions.Add("next", func);
			knownFunctions.Add("object", func);
			knownFunctions.Add("oct", func);
			knownFunctions.Add("ord", func);
			knownFunctions.Add("pow", func);
			knownFunctions.Add("property", func);
			knownFunctions.Add("repr", func);
			knownFunctions.Add("reversed", func);
			knownFunctions.Add("round", func);
			knownFunctions.Add("set", func);
			knownFunctions.Add("setattr", func);
			knownFunctions.Add("slice", func);
			knownFunctions.Add("sorted", func);
			knownFunctions.Add("sum", func);
			knownFunctions.Add("super", func);
			knownFunctions.Add("vars", func);
			knownFunctions.Add("zip", func);
			knownFunctions.Add("int", func);
			knownFunctions.Add("float", func);
			knownFunctions.Add("str", func);
			knownFunctions.Add("bool", func);
			knownFunctions.Add("type", func);
			knownFunctions.Add("isinstance", func);
			knownFunctions.Add("print", func);
			knownFunctions.Add("len", func);
			knownFunctions.Add("list", func);
			knownFunctions.Add("tuple", func);
			knownFunctions.Add("open", func);
			knownFunctions.Add("range", func);
		}
	}
}

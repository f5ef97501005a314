/*
 * Extends SyntaxEdit into a script editor that forwards commands such as cut, undo, search and
 * print to the selection, the text source or the editor's dialogs. The lexer is picked from the
 * file extension: XmlParser for .xml and .resx, otherwise a type registered in the static Parsers
 * table, created by CreateParserFunc when that is set. Assigning a new source or file name
 * releases and disposes the old lexer first. Selection and source-state notifications are relayed
 * as StatusChanged and TextChanged, and every lexer change raises ParserChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Veldevik.Common;
using Veldevik.Editor;
using Veldevik.Editor.TextSource;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;

namespace Veldevik.Editor.Common
{
	[ToolboxItem(false)]
	[DesignerCategory("Code")]
	public class ScriptCodeEdit : SyntaxEdit, IScriptEdit, IControl
	{
		public event EventHandler StatusChanged;
		public event EventHandler ParserChanged;
		public event EventHandler TextChanged;

		/// <summary>
		/// Maps a lowercase extension including its dot, such as ".cs", to the lexer type
		/// UpdateLexer creates; the table is shared by all editors.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public static IDictionary<string, Type> Parsers { get; private set; }

		/// <summary>
		/// When set, builds lexers from the registered type in place of Activator.CreateInstance.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public static CreateParserFunc CreateParserFunc { get; set; }

		public override ITextSource Source
		{
			get
			{
				return base.Source;
			}

			set
			{
				// The old lexer is released only when the editor's own inner source is being
				// replaced by a different one.
				var oldSource = base.Source;
				if (oldSource == InnerTextSource && oldSource != value)
				{
					ReleaseLexer();
				}

				base.Source = value;
				// A new lexer is chosen only when none is left, for example after the inner source
				// was replaced.
				if (Lexer == null && value != null)
				{
					UpdateLexer();
				}
			}
		}

		[DefaultValue("")]
		[Browsable(false)]
		public string FileName
		{
			get
			{
				return Source == null ? string.Empty : Source.FileName;
			}

			// Assigning the current name does nothing, and without a source the name is dropped; a
			// new name re-selects the lexer from its extension.
			set
			{
				if (FileName == value)
				{
					return;
				}

				if (Source != null)
				{
					Source.FileName = value;
					UpdateLexer();
				}
			}
		}

		[Browsable(false)]
		public int CurrentLine => Position.Y;

		[Browsable(false)]
		public int CurrentChar => Position.X;

		[Obsolete("Use Status instead.")]
		[Browsable(false)]
		public string[] StatusText
		{
			get
			{
				var status = Status;
				return new[]
				{
					status.Position, status.Modified, status.Overwrite
				};
			}
		}

		public ScriptCodeEditStatus Status
		{
			get
			{
				return new ScriptCodeEditStatus(
					string.Format(
						StringConsts.StatusText,
						Position.Y + 1,
						Position.X + 1),
					((IEdit)Source).ReadOnly
						? StringConsts.StatusReadOnly
						: ((IEdit)Source).Modified
							? StringConsts.StatusModified
							: string.Empty,
					((IEdit)Source).Overwrite
						? StringConsts.StatusOverwrite
						: string.Empty);
			}
		}

		[Browsable(false)]
		public bool CanCut
		{
			get
			{
				return Selection != null && Selection.CanCut();
			}
		}

		[Browsable(false)]
		public bool CanCopy
		{
			get
			{
				return Selection != null && Selection.CanCopy();
			}
		}

		[Browsable(false)]
		public bool CanPaste
		{
			get
			{
				return Selection != null && Selection.CanPaste();
			}
		}

		[Browsable(false)]
		public bool CanDelete
		{
			get
			{
				return Selection != null && Selection.CanDelete();
			}
		}

		[Browsable(false)]
		public bool CanUndo
		{
			get
			{
				return Source != null && ((IUndo)Source).CanUndo();
			}
		}

		[Browsable(false)]
		public bool CanRedo
		{
			get
			{
				return Source != null && ((IUndo)Source).CanRedo();
			}
		}

		[DefaultValue(null)]
		public override ILexer Lexer
		{
			get
			{
				return base.Lexer;
			}

			set
			{
				// ParserChanged fires only when a different lexer, including null, is assigned.
				if (base.Lexer != value)
				{
					base.Lexer = value;
					OnParserChanged();
				}
			}
		}

		static ScriptCodeEdit()
		{
			Parsers = new Dictionary<string, Type>();
		}

		public ScriptCodeEdit()
		{
			// Relays source-state and selection changes as this control's own events.
			SourceStateChanged += OnSourceStateChanged;
			Selection.SelectionChanged += OnSelectionChanged;
			Outlining.AllowOutlining = true;
			HighlightSymbolReferences = true;
			HighlightReferences = true;
			Lines.UseSpaces = true;
		}

		public void Cut()
		{
			Selection.Cut();
		}

		public void Copy()
		{
			Selection.Copy();
		}

		public void Paste()
		{
			Selection.Paste();
		}

		public void Delete()
		{
			Selection.DeleteRight();
		}

		public void SelectAll()
		{
			Selection.SelectAll();
		}

		public void DeselectAll()
		{
			Selection.Clear();
		}

		public void SelectWord()
		{
			Selection.SelectWord();
		}

		public void Undo()
		{
			Source.Undo(false);
		}

		public void Redo()
		{
			Source.Redo();
		}

		public void SaveFile(string fileName)
		{
			Source.SaveFile(fileName);
		}

		/// <summary>
		/// FileName is set first so the lexer matches the file's extension before the lines load; a
		/// syntax parser is then prepared with the loaded lines.
		/// </summary>
		public void LoadFile(string fileName)
		{
			FileName = fileName;
			Source.Lines.LoadFile(fileName);

			var parser = Lexer as ISyntaxParser;
			if (parser != null)
			{
				parser.Prepare(fileName, Lines, parser.SyntaxTree, false, PrepareReason.FileSave);
			}
		}

		public void Search()
		{
			SearchDialog.Execute(this);
		}

		public void Replace()
		{
			SearchDialog.Execute(this, false, true);
		}

		public void GotoLine()
		{
			int lineIndex = Position.Y;
			// The dialog starts on the current zero-based line, and the caret moves only when the
			// dialog returns OK.
			var res = GotoLineDialog.Execute(this, Lines.Count, ref lineIndex);
			if (res == System.Windows.Forms.DialogResult.OK)
			{
				MoveToLine(lineIndex);
			}
		}


		public void Print()
		{
			Printing.Print();
		}

		public void PrintPreview()
		{
			Printing.ExecutePrintPreviewDialog();
		}

		public string GetSymbolAtCursor()
		{
			// Runs a quick-info request synchronously, with no delay, notification or async work,
			// so its provider is filled in when ExecuteCodeCompletion returns.
			CodeCompletionArgs args = new CodeCompletionArgs();
			args.Init(CodeCompletionType.QuickInfo, Position);
			args.ToolTip = true;
			args.Interval = 0;
			args.Notify = false;
			args.AllowAsync = false;

			ExecuteCodeCompletion(args);

			var provider = args.Provider as Veldevik.Syntax.CodeCompletion.IQuickInfo;

			if (provider == null)
			{
				return string.Empty;
			}

			return provider.Symbol;
		}

		public object GetSymbolAt(Point position)
		{
			// Null when the lexer is not a syntax parser or no declaration is found at the
			// position.
			var declaration = (Lexer as ISyntaxParser)?.FindDeclaration(position, true);

			if (declaration == null)
			{
				return null;
			}

			return declaration.Symbol;
		}

		public void UpdateSyntax()
		{
			var parser = Lexer as ISyntaxParser;
			// Reparses the whole text, from position 0 up to int.MaxValue.
			parser?.ReparseText(false, 0, int.MaxValue);
		}

		public string GetLine(int index)
		{
			return Lines[index];
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// A disposable lexer is disposed and then cleared, which raises ParserChanged.
				var disposable = Lexer as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
					Lexer = null;
				}
			}

			base.Dispose(disposing);
		}

		protected override bool ShouldSerializeSource()
		{
			return base.ShouldSerializeSource();
		}

		protected void OnSelectionChanged(object sender, EventArgs e)
		{
			if (StatusChanged != null)
			{
				StatusChanged(this, e);
			}
		}

		protected void OnSourceStateChanged(object sender, NotifyEventArgs e)
		{
			// TextChanged fires only when the state includes a text change; StatusChanged fires on
			// every state change.
			if ((e.State & NotifyState.TextChanged) != 0 && TextChanged != null)
				TextChanged(this, e);
			if (StatusChanged != null)
				StatusChanged(this, e);
		}

		protected virtual void OnParserChanged()
		{
			if (ParserChanged != null)
			{
				ParserChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Lexer is cleared before disposal so the editor no longer holds it when Dispose runs;
		/// clearing raises ParserChanged if a lexer was set.
		/// </summary>
		protected virtual void ReleaseLexer()
		{
			var parser = Lexer;
			Lexer = null;

			var disposable = parser as IDisposable;
			if (disposable != null)
			{
				disposable.Dispose();
			}
		}

		protected virtual void UpdateLexer()
		{
			ReleaseLexer();

			// An extension missing from Parsers leaves no lexer after the release; with Activator,
			// a registered type that is not an ILexer also gives null.
			string extension = Path.GetExtension(FileName).ToLower();
			if (extension == ".xml" || extension == ".resx")
			{
				Lexer = new XmlParser();
			}
			else
			{
				Type lexerType;
				if (Parsers.TryGetValue(extension, out lexerType))
				{
					if (CreateParserFunc != null)
						Lexer = CreateParserFunc(lexerType);
					else
						Lexer = Activator.CreateInstance(lexerType) as ILexer;
				}
			}

			// A syntax parser is told the file name it works on.
			var parser = Lexer as ISyntaxParser;
			if (parser != null)
				parser.FileName = FileName;
		}

		/// <summary>
		/// Exposes the base control's context menu through the interface.
		/// </summary>
		System.Windows.Forms.ContextMenuStrip IScriptEdit.DefaultMenu
		{
			get { return base.DefaultMenu; }
		}
	}
}

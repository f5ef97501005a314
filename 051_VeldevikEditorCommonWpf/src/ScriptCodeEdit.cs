/*
 * Hosts a code editor that picks its lexer from the file extension and reports caret, modified and
 * overwrite state. Extension-to-type mappings live in the static Parsers table and are
 * instantiated by CreateParserFunc when it is set, otherwise by Activator; .xml and .resx files
 * get XmlParser instead. Setting FileName disposes the previous lexer before choosing a new one,
 * and LoadFile sets the name before loading so the lexer is in place when the text arrives.
 * Selection and source-state changes both raise StatusChanged, after which listeners read Status
 * or StatusText, and the IScriptEdit members forward to the inherited editor.
 */
using Veldevik.Common;
using Veldevik.Common.Projects;
using Veldevik.Editor.Wpf;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Veldevik.Editor.Common.Wpf
{
    /// <summary>
    /// Immutable set of the three status-bar strings: caret position, read-only or modified marker,
    /// and overwrite marker; an empty string means that flag is off.
    /// </summary>
    public class ScriptCodeEditStatus
    {
        public ScriptCodeEditStatus(string position, string modified, string overwrite)
        {
            Position = position;
            Modified = modified;
            Overwrite = overwrite;
        }

        public string Position { get; }

        public string Modified { get; }

        public string Overwrite { get; }
    }

    /// <summary>
    /// Represents script code editor.
    /// </summary>
    public class ScriptCodeEdit : TextEditor, IScriptEdit
    {
        /// <summary>
        /// The table starts empty, and UpdateLexer looks keys up as the lowercase extension with
        /// its dot, e.g. ".cs", so entries must use that form.
        /// </summary>
        static ScriptCodeEdit()
        {
            Parsers = new Dictionary<string, Type>();
        }

        public ScriptCodeEdit()
        {
            // Both handlers only forward to StatusChanged, so listeners learn of caret moves and
            // source-state changes through one event.
            SourceStateChanged += OnSourceStateChanged;
            Selection.SelectionChanged += OnSelectionChanged;
            Outlining.AllowOutlining = true;
            this.HighlightReferences = true;
            this.HighlightSymbolReferences = true;
            this.LineModificatorsVisible = true;
            // The style is based on the TextEditor resource, so this subclass takes the same look
            // as the base editor.
            Style = new Style(GetType(), FindResource(typeof(TextEditor)) as Style);
            Lines.UseSpaces = true;
        }

        /// <summary>
        /// Occurs when edit status string is changed.
        /// </summary>
        public event EventHandler StatusChanged;

        /// <summary>
        /// Occurs when lexer is changed.
        /// </summary>
        public event EventHandler ParserChanged;

        /// <summary>
        /// Gets parsers mapped to the extensions.
        /// </summary>
        public static IDictionary<string, Type> Parsers { get; private set; }

        /// <summary>
        /// Gets or sets the func that creates parser from its lexer type.
        /// </summary>
        public static CreateParserFunc CreateParserFunc
        {
            get;
            set;
        }

        public bool Modified
        {
            get
            {
                return Source.Modified;
            }
        }

        public override ITextSource Source
        {
            get
            {
                return base.Source;
            }

            set
            {
                // The lexer is released only when the editor moves from its own inner source to
                // another one; between two outside sources the current lexer is kept. A new lexer
                // is then chosen only when none is set and the new source is not null.
                var oldInnerSource = this.InnerTextSource;
                if (base.Source == oldInnerSource && oldInnerSource != value)
                {
                    ReleaseLexer();
                }

                base.Source = value;
                if (Lexer == null && value != null)
                {
                    UpdateLexer();
                }
            }
        }

        public string FileName
        {
            get
            {
                if (Source == null)
                {
                    return string.Empty;
                }

                return Source.FileName;
            }

            set
            {
                // An equal name does nothing. With no source the name is dropped, because it is
                // stored on the source, and the getter keeps returning an empty string.
                if (FileName == value)
                {
                    return;
                }

                if (Source != null)
                {
                    Source.FileName = value;
                    // A new name can mean a new extension, so the lexer is chosen again.
                    UpdateLexer();
                }
            }
        }

        public int CurrentLine
        {
            get { return this.Position.Y; }
        }

        public int CurrentChar
        {
            get { return this.Position.X; }
        }

        public string[] StatusText
        {
            get
            {
                return new string[]
                {
                string.Format(StringConsts.StatusText, this.Position.Y + 1, this.Position.X + 1),
                Source.ReadOnly ? StringConsts.StatusReadOnly :
                    (Source.Modified ? StringConsts.StatusModified : string.Empty),
                Source.Overwrite ? StringConsts.StatusOverwrite :
                    string.Empty,
                };
            }
        }

        public ScriptCodeEditStatus Status
        {
            get
            {
                // Same three strings as StatusText, wrapped in a ScriptCodeEditStatus.
                return new ScriptCodeEditStatus(
                    string.Format(StringConsts.StatusText, this.Position.Y + 1, this.Position.X + 1),
                    Source.ReadOnly ? StringConsts.StatusReadOnly :
                        (Source.Modified ? StringConsts.StatusModified : string.Empty),
                    Source.Overwrite ? StringConsts.StatusOverwrite :
                        string.Empty);
            }
        }

        public void SelectAll()
        {
            this.Selection.SelectAll();
        }

        public void SelectWord()
        {
            this.Selection.SelectWord();
        }

        public void Undo()
        {
            Source.Undo(false);
        }

        public void Redo()
        {
            Source.Redo();
        }

        public int BeginUpdate()
        {
            return Source.BeginUpdate();
        }

        public int EndUpdate()
        {
            return Source.EndUpdate();
        }

        public void SaveFile(string fileName)
        {
            Source.SaveFile(fileName);
        }

        public void LoadFile(string fileName)
        {
            // The name is set first so UpdateLexer picks the lexer before the text is loaded. A
            // syntax parser is then prepared with the FileLoaded reason and its existing syntax
            // tree.
            this.FileName = fileName;
            Source.LoadFile(fileName);
            var parser = Lexer as ISyntaxParser;
            if (parser != null)
            {
                parser.Prepare(fileName, Lines, parser.SyntaxTree, false, PrepareReason.FileLoaded);
            }
        }

        public void GotoLine()
        {
            int line = this.Position.Y;
            // The dialog gets the line count and the current zero-based line; the caret moves only
            // when the dialog returns true.
            if (GotoLineDialog.Execute(this, Lines.Count, ref line))
            {
                this.MoveToLine(line);
            }
        }

        public void Print()
        {
            this.Printing.Print();
        }

        public void PrintPreview()
        {
            this.Printing.ExecutePrintPreviewDialog(this.Parent);
        }

        /// <summary>
        /// Gets symbol at the cursor or empty string if not found.
        /// </summary>
        /// <returns></returns>
        public string GetSymbolAtCursor()
        {
            // Runs a QuickInfo completion at the caret with a tooltip, zero interval, no
            // notification and async disabled, so the result is read from args right after the
            // call. An empty string is returned when the provider is not an IQuickInfo.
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

        /// <summary>
        /// Gets symbol at the specified position or null if not found.
        /// </summary>
        public object GetSymbolAt(System.Drawing.Point position)
        {
            // Returns null when the lexer is not a syntax parser or when no declaration is found
            // at the position.
            var parser = Lexer as ISyntaxParser;
            var declaration = parser?.FindDeclaration(position, true);
            return declaration?.Symbol;
        }

        /// <summary>
        /// Gets specified line from the editor content.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public string GetLine(int index)
        {
            // The index goes straight to Lines, so it must be a valid line index there.
            return Lines[index];
        }

        protected void OnSelectionChanged(object sender, EventArgs e)
        {
            // The original arguments are passed on, so StatusChanged handlers may receive plain
            // EventArgs or NotifyEventArgs.
            if (this.StatusChanged != null)
            {
                this.StatusChanged(this, e);
            }
        }

        protected void OnSourceStateChanged(object sender, NotifyEventArgs e)
        {
            if (this.StatusChanged != null)
            {
                this.StatusChanged(this, e);
            }
        }

        protected virtual void OnParserChanged()
        {
            if (this.ParserChanged != null)
            {
                this.ParserChanged(this, EventArgs.Empty);
            }
        }

        protected virtual void ReleaseLexer()
        {
            // Lexer is cleared before Dispose so the editor does not keep a disposed lexer; lexers
            // that are not IDisposable are simply dropped.
            var disposable = Lexer as IDisposable;
            Lexer = null;

            if (disposable != null)
            {
                disposable.Dispose();
            }
        }

        protected virtual void UpdateLexer()
        {
            ReleaseLexer();
            // The extension is lowercased, so "Main.CS" looks up ".cs", and .xml and .resx skip
            // the table. An unregistered extension leaves Lexer null, as does a type that
            // Activator creates but that is not an ILexer.
            string ext = Path.GetExtension(FileName).ToLower();
            if (ext == ".xml" || ext == ".resx")
            {
                Lexer = new XmlParser();
            }
            else
            {
                Type lexerType;
                if (Parsers.TryGetValue(ext, out lexerType))
                {
                    // When CreateParserFunc is set it takes precedence over creating the type
                    // through its public parameterless constructor.
                    if (CreateParserFunc != null)
                    {
                        Lexer = CreateParserFunc(lexerType);
                    }
                    else
                    {
                        Lexer = Activator.CreateInstance(lexerType) as ILexer;
                    }
                }
            }

            if (Lexer is ISyntaxParser)
            {
                ((ISyntaxParser)Lexer).FileName = FileName;
            }
        }

        #region IScriptEdit

        /// <summary>
        /// The explicit IScriptEdit members forward to the inherited TextEditor members of the same
        /// name; this event passes subscriptions straight to the base ModifiedChanged event.
        /// </summary>
        event EventHandler IScriptEdit.ModifiedChanged
        {
            add
            {
                this.ModifiedChanged += value;
            }

            remove
            {
                this.ModifiedChanged -= value;
            }
        }

        DependencyObject IScriptEdit.Parent
        {
            get
            {
                return this.Parent;
            }
        }

        ContextMenu IScriptEdit.DefaultMenu
        {
            get { return this.DefaultMenu; }
        }

        bool IScriptEdit.CanCut
        {
            get
            {
                return this.CanCut;
            }
        }

        bool IScriptEdit.CanCopy
        {
            get
            {
                return this.CanCopy;
            }
        }

        bool IScriptEdit.CanPaste
        {
            get
            {
                return this.CanPaste;
            }
        }

        bool IScriptEdit.CanDelete
        {
            get
            {
                return this.CanDelete;
            }
        }

        bool IScriptEdit.CanUndo
        {
            get
            {
                return this.CanUndo;
            }
        }

        bool IScriptEdit.CanRedo
        {
            get
            {
                return this.CanRedo;
            }
        }

        string IScriptEdit.Text
        {
            get
            {
                return this.Text;
            }

            set
            {
                this.Text = value;
            }
        }

        bool IScriptEdit.ApplyTemplate()
        {
            return ApplyTemplate();
        }

        void IScriptEdit.Cut()
        {
            this.Cut();
        }

        void IScriptEdit.Copy()
        {
            this.Copy();
        }

        void IScriptEdit.Paste()
        {
            this.Paste();
        }

        void IScriptEdit.Delete()
        {
            this.Delete();
        }

        void IScriptEdit.Search()
        {
            this.Search();
        }

        void IScriptEdit.Replace()
        {
            this.Replace();
        }

        #endregion
    }
}

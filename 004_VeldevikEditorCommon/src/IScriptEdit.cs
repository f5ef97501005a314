using System;
using System.Drawing;
using System.Windows.Forms;
using Veldevik.Syntax.Lexer;

namespace Veldevik.Editor.Common
{
    /// <summary>
    /// A script editor as the script tools use it: its file, text state, caret and commands.
    /// </summary>
    public interface IScriptEdit
    {
        event EventHandler StatusChanged;

        event EventHandler ParserChanged;

        event EventHandler ModifiedChanged;

        string FileName { get; set; }

        bool Modified { get; set; }

        bool ReadOnly { get; set; }

        Point Position { get; set; }

        ILexer Lexer { get; set; }

        ScriptCodeEditStatus Status { get; }

        ContextMenuStrip DefaultMenu { get; }

        bool CanCut { get; }

        bool CanCopy { get; }

        bool CanPaste { get; }

        bool CanDelete { get; }

        bool CanUndo { get; }

        bool CanRedo { get; }

        void Cut();

        void Copy();

        void Paste();

        void Delete();

        void SelectAll();

        void Undo();

        void Redo();

        void LoadFile(string fileName);

        void SaveFile(string fileName);

        void Search();

        void Replace();

        void GotoLine();

        void Print();

        void PrintPreview();

        void MakeVisible(Point position, bool centerLine);

        string GetLine(int index);
    }
}

/*
 * The WPF flavour of 004's IScriptEdit: what the integration and the Roslyn/IronPython
 * extensions use of a script editor (ScriptCodeEdit implements it).
 */
using System;
using Point = System.Drawing.Point;
using System.Windows;
using System.Windows.Controls;
using Veldevik.Syntax.Lexer;

namespace Veldevik.Editor.Common.Wpf
{
    public interface IScriptEdit
    {
        event EventHandler StatusChanged;

        event EventHandler ParserChanged;

        event EventHandler ModifiedChanged;

        string FileName { get; set; }

        string Text { get; set; }

        bool Modified { get; }

        bool ReadOnly { get; set; }

        Point Position { get; set; }

        ILexer Lexer { get; set; }

        ScriptCodeEditStatus Status { get; }

        DependencyObject Parent { get; }

        ContextMenu DefaultMenu { get; }

        bool CanCut { get; }

        bool CanCopy { get; }

        bool CanPaste { get; }

        bool CanDelete { get; }

        bool CanUndo { get; }

        bool CanRedo { get; }

        bool ApplyTemplate();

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

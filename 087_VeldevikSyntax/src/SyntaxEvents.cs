using System;
using System.Collections.Generic;
using System.Drawing;
using Veldevik.Common;

namespace Veldevik.Syntax
{
    /// <summary>
    /// Sent through SyntaxParser.Notify when the references of the symbol at a position are found, for the editor to highlight.
    /// </summary>
    public class HighlightReferencesEventArgs : EventArgs
    {
        public HighlightReferencesEventArgs(IRangeList references, Point position = default)
        {
            References = references;
            Position = position;
        }

        public IRangeList References { get; }

        public Point Position { get; }
    }

    /// <summary>
    /// Sent through SyntaxParser.Notify when outlining regions were computed (asynchronously).
    /// </summary>
    public class OutliningEventArgs : EventArgs
    {
        public OutliningEventArgs(IList<IRange> ranges)
        {
            Ranges = ranges;
        }

        public IList<IRange> Ranges { get; }
    }

    /// <summary>
    /// Sent through SyntaxParser.Notify with text changes for the editor to apply (e.g. formatting).
    /// </summary>
    public class TextChangesEventArgs : EventArgs
    {
        public TextChangesEventArgs(IList<ITextUndo> changes)
        {
            Changes = changes;
        }

        public IList<ITextUndo> Changes { get; }
    }

    /// <summary>
    /// Sent through SyntaxParser.Notify when code fixes or refactorings apply at a position.
    /// </summary>
    public class CodeActionEventArgs : EventArgs
    {
        public CodeActionEventArgs(Point position, Point startPos, Point endPos, ISyntaxError error, bool hasFixes, bool hasRefactors)
        {
            Position = position;
            StartPos = startPos;
            EndPos = endPos;
            Error = error;
            HasFixes = hasFixes;
            HasRefactors = hasRefactors;
        }

        public Point Position { get; }

        public Point StartPos { get; }

        public Point EndPos { get; }

        public ISyntaxError Error { get; }

        public bool HasFixes { get; }

        public bool HasRefactors { get; }
    }
}

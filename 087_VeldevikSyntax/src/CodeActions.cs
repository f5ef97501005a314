using System;
using System.Collections.Generic;
using System.Drawing;

namespace Veldevik.Syntax
{
    /// <summary>
    /// A fix of a syntax error: its description and the text changes that make it.
    /// </summary>
    public interface ICodeFix
    {
        string Description { get; set; }

        IList<ITextUndo> TextChanges { get; }
    }

    /// <summary>
    /// A fix of a syntax error.
    /// </summary>
    public class CodeFix : ICodeFix
    {
        public string Description { get; set; } = string.Empty;

        public IList<ITextUndo> TextChanges { get; } = new List<ITextUndo>();
    }

    /// <summary>
    /// A refactoring that applies to a range of text; its changes are computed on demand by <see cref="TextChangesFunc"/>.
    /// </summary>
    public interface ICodeRefactor
    {
        string Name { get; set; }

        string Description { get; set; }

        string ActionName { get; set; }

        string ActionDescription { get; set; }

        Point Position { get; set; }

        Point EndPos { get; set; }

        Func<ICodeRefactor, bool, IList<ITextUndo>> TextChangesFunc { get; set; }

        IList<ITextUndo> GetTextChanges(bool allDocuments);
    }

    /// <summary>
    /// A refactoring that applies to a range of text.
    /// </summary>
    public class CodeRefactor : ICodeRefactor
    {
        public string Name { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public string ActionName { get; set; } = string.Empty;

        public string ActionDescription { get; set; } = string.Empty;

        public Point Position { get; set; }

        public Point EndPos { get; set; }

        public Func<ICodeRefactor, bool, IList<ITextUndo>> TextChangesFunc { get; set; }

        public IList<ITextUndo> GetTextChanges(bool allDocuments)
        {
            return TextChangesFunc?.Invoke(this, allDocuments);
        }
    }
}

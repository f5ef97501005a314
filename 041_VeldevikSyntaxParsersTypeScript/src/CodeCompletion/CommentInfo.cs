using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Syntax.Parsers.TypeScript.CodeCompletion
{
    /// <summary>
    /// A documentation comment to insert: <see cref="Text"/> is the whole comment.
    /// </summary>
    public class CommentInfo : ICodeCompletionProvider
    {
        public string Text { get; set; } = string.Empty;

        public object Images { get; set; }

        public int SelIndex { get; set; }

        public bool UseHtmlFormatting { get; set; }

        public int Count => string.IsNullOrEmpty(Text) ? 0 : 1;

        public string GetColumnText(int index, int column) => Text;

        public string GetDescription(int index) => string.Empty;

        public int GetImageIndex(int index) => -1;

        /// <summary>A comment has no items to list.</summary>
        public System.Collections.IEnumerator GetEnumerator() => System.Linq.Enumerable.Empty<IListMember>().GetEnumerator();
    }
}

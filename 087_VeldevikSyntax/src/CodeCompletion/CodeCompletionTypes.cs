using System;
using System.Drawing;

namespace Veldevik.Syntax.CodeCompletion
{
    /// <summary>
    /// What code completion is asked for.
    /// </summary>
    public enum CodeCompletionType
    {
        /// <summary>No completion.</summary>
        None,

        /// <summary>The completion could not be determined.</summary>
        Unknown,

        /// <summary>List the members of what stands before the typed '.'.</summary>
        ListMembers,

        /// <summary>Complete the word at the caret (only one candidate inserts it at once).</summary>
        CompleteWord,

        /// <summary>List the words of the document.</summary>
        ListWords,

        /// <summary>Show the parameters of the called method.</summary>
        ParameterInfo,

        /// <summary>Show the description of the symbol under the caret or mouse.</summary>
        QuickInfo,

        /// <summary>Insert the closing brace of a typed opening one.</summary>
        CompleteBrace,

        /// <summary>List every kind of completion item.</summary>
        All,

        /// <summary>List names in scope.</summary>
        Names,

        /// <summary>List names in scope together with keywords.</summary>
        NamesPlus,

        /// <summary>List methods.</summary>
        Methods,

        /// <summary>List the types or files a reference can name.</summary>
        Reference,

        /// <summary>List the tags of a markup language.</summary>
        Tag,

        /// <summary>Close the open markup element.</summary>
        CloseElement,

        /// <summary>List the static members of a type.</summary>
        StaticElement,

        /// <summary>List the instance members of an object.</summary>
        InstanceMember,

        /// <summary>Go to the definition of the symbol.</summary>
        GotoDefinition,

        /// <summary>Insert a keyword's template after Tab.</summary>
        KeywordTab,

        /// <summary>Insert a keyword's template text.</summary>
        KeywordText,

        /// <summary>Switch to the next or previous overload in the parameter tip.</summary>
        OverloadSwitch,

        /// <summary>List the qualifiers (modifiers) a declaration can take.</summary>
        Qualifiers,

        /// <summary>Complete the statement being typed.</summary>
        StatementCompletion,

        /// <summary>Insert a documentation comment.</summary>
        Comment,

        /// <summary>Insert the documentation comment template of a function.</summary>
        FunctionDocumentationComment,

        /// <summary>Close the tooltip.</summary>
        CloseToolTip,

        /// <summary>Complete after a delimiter character.</summary>
        Delimiters,

        /// <summary>Complete after a delimiter character before the caret.</summary>
        DelimChar,

        /// <summary>Complete after a delimiter character after the caret.</summary>
        DelimCharForward,

        /// <summary>Complete the active parameter.</summary>
        ActiveParamCompletion,

        /// <summary>Complete after a comma and show the next parameter.</summary>
        CommaAndParam,

        /// <summary>Complete after a typed trigger character.</summary>
        AfterCharacter,

        /// <summary>List the targets of a triple-slash reference.</summary>
        TripleSlashReference,

        /// <summary>Show the code fixes.</summary>
        RenderCodeFixes,

        /// <summary>Show the refactorings.</summary>
        RenderCodeRefactors,

        /// <summary>Show the code fixes and refactorings.</summary>
        RenderCodeFixesAndRefactors,

        /// <summary>Show the overloads.</summary>
        Overload,

        /// <summary>List the items of the default popup list.</summary>
        DefaultPopupList,

        /// <summary>Select from a list with Tab.</summary>
        TabSelectList,
    }

    /// <summary>
    /// A group of completion items shown together.
    /// </summary>
    public class CodeCompletionCategory
    {
        /// <param name="id">The key of the category.</param>
        /// <param name="name">The internal name.</param>
        /// <param name="displayName">The name shown; the internal name when null.</param>
        /// <param name="order">Where the category sorts among the others.</param>
        public CodeCompletionCategory(string id, string name, string displayName = null, int order = 0)
        {
            Id = id;
            Name = name;
            DisplayName = displayName ?? name;
            Order = order;
        }

        public string Id { get; }

        public string Name { get; }

        public string DisplayName { get; }

        public int Order { get; }

        public override string ToString() => DisplayName;
    }

    /// <summary>
    /// What a completion item is besides its member type.
    /// </summary>
    [Flags]
    public enum CodeCompletionMemberAttributes
    {
        None = 0,

        /// <summary>The property can be read.</summary>
        Getter = 1,

        /// <summary>The property can be written.</summary>
        Setter = 2,

        /// <summary>The item shows its stored description only, no generated signature.</summary>
        NoDescription = 4,
    }

    /// <summary>
    /// Attributes of a member a repository offers.
    /// </summary>
    [Flags]
    public enum MemberAttribute
    {
        None = 0,
        Static = 1,
        Instance = 2,
        Public = 4,
        Protected = 8,
        Private = 16,
        Internal = 32,
        Abstract = 64,
        Virtual = 128,
        Override = 256,
        Constructor = 512,
    }

    /// <summary>
    /// What code completion computed and how the editor shows it.
    /// </summary>
    public class CodeCompletionArgs : EventArgs
    {
        public CodeCompletionType CompletionType { get; set; }

        public ICodeCompletionProvider Provider { get; set; }

        /// <summary>Start of the text the chosen item replaces.</summary>
        public Point StartPosition { get; set; }

        /// <summary>End of the text the chosen item replaces.</summary>
        public Point EndPosition { get; set; }

        /// <summary>Where the popup shows.</summary>
        public Point DisplayPosition { get; set; }

        public bool NeedShow { get; set; }

        public bool NeedReparse { get; set; }

        /// <summary>Whether the provider shows as a tooltip rather than a list.</summary>
        public bool ToolTip { get; set; }

        /// <summary>Delay before showing, in milliseconds.</summary>
        public int Interval { get; set; }

        public int SelIndex { get; set; } = -1;

        public char KeyChar { get; set; }

        public string Text { get; set; }

        public string InsertText { get; set; }

        public string CompletionName { get; set; }

        public bool Accepted { get; set; }

        /// <summary>Set by a handler that answered the request itself; the editor shows nothing more.</summary>
        public bool Handled { get; set; }

        public bool AllowAsync { get; set; }

        public bool AllowMultipleDocuments { get; set; }

        public object CustomData { get; set; }

        public object Types { get; set; }

        /// <summary>Whether the list shows a button that opens the code actions.</summary>
        public bool Button { get; set; }

        /// <summary>Whether a parser that completes asynchronously hands the result to the editor through its notification.</summary>
        public bool Notify { get; set; }

        public void Init(CodeCompletionType type, Point position)
        {
            CompletionType = type;
            StartPosition = position;
            EndPosition = position;
            DisplayPosition = position;
            Provider = null;
            NeedShow = false;
            ToolTip = false;
            SelIndex = -1;
        }
    }

    /// <summary>
    /// Raised when a completion popup closes: whether an item was accepted.
    /// </summary>
    public class ClosingEventArgs : EventArgs
    {
        public ClosingEventArgs(bool accepted, char keyChar = '\0')
        {
            Accepted = accepted;
            KeyChar = keyChar;
        }

        public bool Accepted { get; set; }

        public char KeyChar { get; set; }

        /// <summary>The text the accepted item inserts; handlers may change it.</summary>
        public string InsertText { get; set; }

        /// <summary>
        /// Gets or sets the text of the accepted item; a handler may change what is inserted.
        /// </summary>
        public string Text { get; set; }

        /// <summary>The list that closed (set by <see cref="IListMembers.OnClosePopup"/>).</summary>
        public IListMembers Provider { get; set; }

        /// <summary>Start of the text the accepted item replaces.</summary>
        public Point StartPosition { get; set; }

        /// <summary>End of the text the accepted item replaces.</summary>
        public Point EndPosition { get; set; }

        /// <summary>Whether the inserted text is formatted (indented) after the insertion.</summary>
        public bool NeedSmartFormat { get; set; }

        /// <summary>Whether the key that closed the popup is not typed after the insertion.</summary>
        public bool SkipKeyChar { get; set; }

        public bool Cancel { get; set; }
    }
}

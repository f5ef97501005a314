namespace Veldevik.Syntax.Parsers.Advanced
{
    /// <summary>
    /// Constants of the advanced parsers and their repositories.
    /// </summary>
    public static class SyntaxParserConsts
    {
        /// <summary>The name of an outlined comment run.</summary>
        public const string OutlineCommentText = "/* ... */";

        /// <summary>How deep nested types and schema elements are followed.</summary>
        public const int MaxRecursionLevel = 16;

        /// <summary>Whether member lists offer the extension methods of imported namespaces.</summary>
        public static bool UseExtensionMethods = true;

        public const string CategoryNamespaces = "Namespaces";
        public const string CategoryClasses = "Classes";
        public const string CategoryConstants = "Constants";
        public const string CategoryDelegates = "Delegates";
        public const string CategoryEnums = "Enums";
        public const string CategoryFields = "Fields";
        public const string CategoryEvents = "Events";
        public const string CategoryInterfaces = "Interfaces";
        public const string CategoryMethods = "Methods";
        public const string CategoryExtensionMethods = "ExtensionMethods";
        public const string CategoryProperties = "Properties";
        public const string CategoryStructs = "Structs";
        public const string CategorySnippets = "Snippets";
        public const string CategoryKeywords = "Keywords";
    }
}

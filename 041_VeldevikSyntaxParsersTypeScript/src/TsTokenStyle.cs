namespace Veldevik.Syntax.Parsers.TypeScript
{
    /// <summary>
    /// The style bytes TypeScriptTokenizer gives the editor's text cells (its style index + 1).
    /// </summary>
    public static class TsTokenStyle
    {
        /// <summary>Comments: index 3 of TypeScriptTokenizer.GetSyntaxToken, stored as 4.</summary>
        public const byte BlockComment = 4;
    }
}

/*
 * Defines one shared ClassifiedTypeName for each classification label, so code can pass these
 * fields around instead of repeating raw strings. Every field is static readonly and built once
 * when the class is first used; the wrapped strings are lowercase and several contain spaces.
 */
namespace Veldevik.Common.TypeScript.Types
{
    public static class ClassificationTypeNames
    {
        public static readonly ClassifiedTypeName Comment = new ClassifiedTypeName("comment");
        public static readonly ClassifiedTypeName Identifier = new ClassifiedTypeName("identifier");
        public static readonly ClassifiedTypeName Keyword = new ClassifiedTypeName("keyword");
        /// <summary>
        /// Field names and labels differ here and below: NumericLiteral wraps number and
        /// StringLiteral wraps string, so labels can't be derived from field names.
        /// </summary>
        public static readonly ClassifiedTypeName NumericLiteral = new ClassifiedTypeName("number");
        public static readonly ClassifiedTypeName Operator = new ClassifiedTypeName("operator");
        public static readonly ClassifiedTypeName StringLiteral = new ClassifiedTypeName("string");
        public static readonly ClassifiedTypeName WhiteSpace = new ClassifiedTypeName("whitespace");
        public static readonly ClassifiedTypeName Text = new ClassifiedTypeName("text");
        public static readonly ClassifiedTypeName Punctuation = new ClassifiedTypeName("punctuation");
        /// <summary>
        /// From here on the labels are multi-word phrases with single spaces, such as class name;
        /// the exact spacing is part of the value.
        /// </summary>
        public static readonly ClassifiedTypeName ClassName = new ClassifiedTypeName("class name");
        public static readonly ClassifiedTypeName EnumName = new ClassifiedTypeName("enum name");
        public static readonly ClassifiedTypeName InterfaceName = new ClassifiedTypeName("interface name");
        public static readonly ClassifiedTypeName ModuleName = new ClassifiedTypeName("module name");
        public static readonly ClassifiedTypeName TypeParameterName = new ClassifiedTypeName("type parameter name");
        public static readonly ClassifiedTypeName TypeAliasName = new ClassifiedTypeName("type alias name");
        public static readonly ClassifiedTypeName ParameterName = new ClassifiedTypeName("parameter name");
        public static readonly ClassifiedTypeName DocCommentTagName = new ClassifiedTypeName("doc comment tag name");
        /// <summary>
        /// These three tag-name fields separate opening, closing and self-closing JSX tags, each
        /// with its own label.
        /// </summary>
        public static readonly ClassifiedTypeName JsxOpenTagName = new ClassifiedTypeName("jsx open tag name");
        public static readonly ClassifiedTypeName JsxCloseTagName = new ClassifiedTypeName("jsx close tag name");

        public static readonly ClassifiedTypeName JsxSelfClosingTagName =
            new ClassifiedTypeName("jsx self closing tag name");

        public static readonly ClassifiedTypeName JsxAttribute = new ClassifiedTypeName("jsx attribute");
        public static readonly ClassifiedTypeName JsxText = new ClassifiedTypeName("jsx text");

        /// <summary>
        /// The longest label; like the rest it is one literal with single spaces between words.
        /// </summary>
        public static readonly ClassifiedTypeName JsxAttributeStringLiteralValue =
            new ClassifiedTypeName("jsx attribute string literal value");
    }
}

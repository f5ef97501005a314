/*
 * Provides one shared SymbolDisplayPartKind for each category of display part, each wrapping the
 * string name of that kind. SignatureHelpParameter compares part kinds against ParameterName,
 * Punctuation and Space, while SignatureHelpItem and SignatureHelpParameter also match the raw
 * strings "keyword" and "parameterName", so those values must stay as written.
 */
namespace Veldevik.Common.TypeScript.Types
{
    public static class SymbolDisplayPartKinds
    {
        public static readonly SymbolDisplayPartKind AliasName = new SymbolDisplayPartKind("aliasName");
        public static readonly SymbolDisplayPartKind ClassName = new SymbolDisplayPartKind("className");
        public static readonly SymbolDisplayPartKind EnumName = new SymbolDisplayPartKind("enumName");
        public static readonly SymbolDisplayPartKind FieldName = new SymbolDisplayPartKind("fieldName");
        public static readonly SymbolDisplayPartKind InterfaceName = new SymbolDisplayPartKind("interfaceName");
        /// <summary>
        /// Its value is matched as the literal "keyword" in SignatureHelpItem, so changing it here
        /// won't change that filter.
        /// </summary>
        public static readonly SymbolDisplayPartKind Keyword = new SymbolDisplayPartKind("keyword");
        public static readonly SymbolDisplayPartKind LineBreak = new SymbolDisplayPartKind("lineBreak");
        public static readonly SymbolDisplayPartKind NumericLiteral = new SymbolDisplayPartKind("numericLiteral");
        public static readonly SymbolDisplayPartKind StringLiteral = new SymbolDisplayPartKind("stringLiteral");
        public static readonly SymbolDisplayPartKind LocalName = new SymbolDisplayPartKind("localName");
        public static readonly SymbolDisplayPartKind MethodName = new SymbolDisplayPartKind("methodName");
        public static readonly SymbolDisplayPartKind ModuleName = new SymbolDisplayPartKind("moduleName");
        public static readonly SymbolDisplayPartKind Operator = new SymbolDisplayPartKind("operator");
        /// <summary>
        /// Used both as this field and as the literal "parameterName" in
        /// SignatureHelpParameter.GetDisplayParts.
        /// </summary>
        public static readonly SymbolDisplayPartKind ParameterName = new SymbolDisplayPartKind("parameterName");
        public static readonly SymbolDisplayPartKind PropertyName = new SymbolDisplayPartKind("propertyName");
        /// <summary>
        /// Covers both the optional marker and the colon that SignatureHelpParameter strips before
        /// a type.
        /// </summary>
        public static readonly SymbolDisplayPartKind Punctuation = new SymbolDisplayPartKind("punctuation");
        /// <summary>
        /// Stripped once, after the punctuation, when a parameter's type is extracted.
        /// </summary>
        public static readonly SymbolDisplayPartKind Space = new SymbolDisplayPartKind("space");
        public static readonly SymbolDisplayPartKind Text = new SymbolDisplayPartKind("text");
        public static readonly SymbolDisplayPartKind TypeParameterName = new SymbolDisplayPartKind("typeParameterName");
        public static readonly SymbolDisplayPartKind EnumMemberName = new SymbolDisplayPartKind("enumMemberName");
        public static readonly SymbolDisplayPartKind FunctionName = new SymbolDisplayPartKind("functionName");
        public static readonly SymbolDisplayPartKind RegularExpressionLiteral = new SymbolDisplayPartKind("regularExpressionLiteral");
    }
}

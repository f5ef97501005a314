using System;

namespace Veldevik.Common.TypeScript.Types
{
    /// <summary>
    /// FormatCodeOptions.
    /// </summary>
    public class FormatCodeOptions
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FormatCodeOptions"/> class.
        /// </summary>
        /// <param name="insertSpaceAfterCommaDelimiter">Insert space after comma delimiter.</param>
        public FormatCodeOptions(bool insertSpaceAfterCommaDelimiter)
        {
            // Only this flag is set here; every other bool stays false, the three sizes and
            // IndentStyle stay 0, and NewLineCharacter stays null until assigned through its
            // setter.
            InsertSpaceAfterCommaDelimiter = insertSpaceAfterCommaDelimiter;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FormatCodeOptions"/> class.
        /// </summary>
        /// <param name="insertSpaceAfterCommaDelimiter">Insert space after comma delimiter.</param>
        /// <param name="insertSpaceAfterSemicolonInForStatements">Insert space after semicolon in for statements.</param>
        /// <param name="insertSpaceBeforeAndAfterBinaryOperators">Insert space before and after binary operators.</param>
        /// <param name="insertSpaceAfterConstructor">Insert space after constructor.</param>
        /// <param name="insertSpaceAfterKeywordsInControlFlowStatements">Insert space after keywords in control flow statements.</param>
        /// <param name="insertSpaceAfterFunctionKeywordForAnonymousFunctions">Insert space after function keyword for anonymous functions.</param>
        /// <param name="insertSpaceAfterOpeningAndBeforeClosingNonemptyParenthesis">Insert space after opening and before closing nonempty parenthesis.</param>
        /// <param name="insertSpaceAfterOpeningAndBeforeClosingNonemptyBrackets">Insert space after opening and before closing nonempty brackets.</param>
        /// <param name="insertSpaceAfterOpeningAndBeforeClosingNonemptyBraces">Insert space after opening and before closing nonempty braces.</param>
        /// <param name="insertSpaceAfterOpeningAndBeforeClosingTemplateStringBraces">Insert space after opening and before closing template string braces.</param>
        /// <param name="insertSpaceAfterOpeningAndBeforeClosingJsxExpressionBraces">Insert space after opening and before closing jsx expression braces.</param>
        /// <param name="insertSpaceAfterTypeAssertion">Insert space after type assertion.</param>
        /// <param name="insertSpaceBeforeFunctionParenthesis">Insert space before function parenthesis.</param>
        /// <param name="placeOpenBraceOnNewLineForFunctions">Place open brace on new line for functions.</param>
        /// <param name="placeOpenBraceOnNewLineForControlBlocks">Place open brace on new line for control blocks.</param>
        /// <param name="insertSpaceBeforeTypeAnnotation">Insert space before type annotation.</param>
        /// <param name="baseIndentSize">Base indent size.</param>
        /// <param name="indentSize">Indent size.</param>
        /// <param name="tabSize">Tab size.</param>
        /// <param name="newLineCharacter">New line character.</param>
        /// <param name="convertTabsToSpaces">Convert tabs to spaces.</param>
        /// <param name="indentStyle">Indent style.</param>
        public FormatCodeOptions(
            bool insertSpaceAfterCommaDelimiter,
            bool insertSpaceAfterSemicolonInForStatements,
            bool insertSpaceBeforeAndAfterBinaryOperators,
            bool insertSpaceAfterConstructor,
            bool insertSpaceAfterKeywordsInControlFlowStatements,
            bool insertSpaceAfterFunctionKeywordForAnonymousFunctions,
            bool insertSpaceAfterOpeningAndBeforeClosingNonemptyParenthesis,
            bool insertSpaceAfterOpeningAndBeforeClosingNonemptyBrackets,
            bool insertSpaceAfterOpeningAndBeforeClosingNonemptyBraces,
            bool insertSpaceAfterOpeningAndBeforeClosingTemplateStringBraces,
            bool insertSpaceAfterOpeningAndBeforeClosingJsxExpressionBraces,
            bool insertSpaceAfterTypeAssertion,
            bool insertSpaceBeforeFunctionParenthesis,
            bool placeOpenBraceOnNewLineForFunctions,
            bool placeOpenBraceOnNewLineForControlBlocks,
            bool insertSpaceBeforeTypeAnnotation,
            int baseIndentSize,
            int indentSize,
            int tabSize,
            string newLineCharacter,
            bool convertTabsToSpaces,
            int indentStyle)
        {
            // Every argument is copied straight to its property with no range or null check, so
            // negative sizes, a zero tab size or a null line-break string reach the formatter
            // unchanged.
            InsertSpaceAfterCommaDelimiter = insertSpaceAfterCommaDelimiter;
            InsertSpaceAfterSemicolonInForStatements = insertSpaceAfterSemicolonInForStatements;
            InsertSpaceBeforeAndAfterBinaryOperators = insertSpaceBeforeAndAfterBinaryOperators;
            InsertSpaceAfterConstructor = insertSpaceAfterConstructor;
            InsertSpaceAfterKeywordsInControlFlowStatements = insertSpaceAfterKeywordsInControlFlowStatements;
            InsertSpaceAfterFunctionKeywordForAnonymousFunctions = insertSpaceAfterFunctionKeywordForAnonymousFunctions;
            InsertSpaceAfterOpeningAndBeforeClosingNonemptyParenthesis = insertSpaceAfterOpeningAndBeforeClosingNonemptyParenthesis;
            InsertSpaceAfterOpeningAndBeforeClosingNonemptyBrackets = insertSpaceAfterOpeningAndBeforeClosingNonemptyBrackets;
            InsertSpaceAfterOpeningAndBeforeClosingNonemptyBraces = insertSpaceAfterOpeningAndBeforeClosingNonemptyBraces;
            InsertSpaceAfterOpeningAndBeforeClosingTemplateStringBraces = insertSpaceAfterOpeningAndBeforeClosingTemplateStringBraces;
            InsertSpaceAfterOpeningAndBeforeClosingJsxExpressionBraces = insertSpaceAfterOpeningAndBeforeClosingJsxExpressionBraces;
            InsertSpaceAfterTypeAssertion = insertSpaceAfterTypeAssertion;
            InsertSpaceBeforeFunctionParenthesis = insertSpaceBeforeFunctionParenthesis;
            PlaceOpenBraceOnNewLineForFunctions = placeOpenBraceOnNewLineForFunctions;
            PlaceOpenBraceOnNewLineForControlBlocks = placeOpenBraceOnNewLineForControlBlocks;
            InsertSpaceBeforeTypeAnnotation = insertSpaceBeforeTypeAnnotation;
            BaseIndentSize = baseIndentSize;
            IndentSize = indentSize;
            TabSize = tabSize;
            // Held as a string, not a char, so a two-character sequence such as "\r\n" fits as
            // well as a single "\n".
            NewLineCharacter = newLineCharacter;
            ConvertTabsToSpaces = convertTabsToSpaces;
            // Kept as a plain int rather than an enum, so any integer is accepted here; what each
            // number means is decided by whoever reads it.
            IndentStyle = indentStyle;
        }

        /// <summary>
        /// Gets or sets a value indicating whether insert space after comma delimiter.
        /// </summary>
        public bool InsertSpaceAfterCommaDelimiter
        {
            // Every property has a public setter, so an instance built with either constructor can
            // still be changed afterwards, and a shared instance sees every change made through
            // it.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether insert space after semicolon in for statements.
        /// </summary>
        public bool InsertSpaceAfterSemicolonInForStatements
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether insert space before and after binary operators.
        /// </summary>
        public bool InsertSpaceBeforeAndAfterBinaryOperators
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether insert space after constructor.
        /// </summary>
        public bool InsertSpaceAfterConstructor
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether insert space after keywords in control flow statements.
        /// </summary>
        public bool InsertSpaceAfterKeywordsInControlFlowStatements
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether insert space after function keyword for anonymous functions.
        /// </summary>
        public bool InsertSpaceAfterFunctionKeywordForAnonymousFunctions
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether insert space after opening and before closing nonempty parenthesis.
        /// </summary>
        public bool InsertSpaceAfterOpeningAndBeforeClosingNonemptyParenthesis
        {
            // Per the property name, this applies to nonempty parentheses only; empty pairs are
            // outside this setting.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether insert space after opening and before closing nonempty brackets.
        /// </summary>
        public bool InsertSpaceAfterOpeningAndBeforeClosingNonemptyBrackets
        {
            // Like the parenthesis setting above, this one names nonempty square brackets only.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether insert space after opening and before closing nonempty braces.
        /// </summary>
        public bool InsertSpaceAfterOpeningAndBeforeClosingNonemptyBraces
        {
            // Covers nonempty curly braces; template string braces and jsx expression braces each
            // have their own setting below, so all three can differ.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether insert space after opening and before closing template string braces.
        /// </summary>
        public bool InsertSpaceAfterOpeningAndBeforeClosingTemplateStringBraces
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether insert space after opening and before closing jsx expression braces.
        /// </summary>
        public bool InsertSpaceAfterOpeningAndBeforeClosingJsxExpressionBraces
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether insert space after type assertion.
        /// </summary>
        public bool InsertSpaceAfterTypeAssertion
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether insert space before function parenthesis.
        /// </summary>
        public bool InsertSpaceBeforeFunctionParenthesis
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether place open brace on new line for functions.
        /// </summary>
        public bool PlaceOpenBraceOnNewLineForFunctions
        {
            // Functions and control blocks have separate brace settings, so one can put the
            // opening brace on a new line while the other keeps it on the same line.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether place open brace on new line for control blocks.
        /// </summary>
        public bool PlaceOpenBraceOnNewLineForControlBlocks
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether insert space before type annotation.
        /// </summary>
        public bool InsertSpaceBeforeTypeAnnotation
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets base indent size.
        /// </summary>
        public int BaseIndentSize
        {
            // Indent sizes are counted in columns; with BaseIndentSize 4 and IndentSize 2, a line
            // nested two levels would start at column 4 + 2 * 2 = 8, assuming the formatter adds
            // them this way.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets indent size.
        /// </summary>
        public int IndentSize
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets tab size.
        /// </summary>
        public int TabSize
        {
            // TabSize is separate from IndentSize, so with IndentSize 2 and TabSize 4 and tabs
            // kept, a four-column indent could be one tab and a two-column indent two spaces.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets new line character.
        /// </summary>
        public string NewLineCharacter
        {
            // Defaults to null when the single-argument constructor is used.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether convert tabs to spaces.
        /// </summary>
        public bool ConvertTabsToSpaces
        {
            // When false, indentation may mix tabs and spaces depending on TabSize and IndentSize.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets indent style.
        /// </summary>
        public int IndentStyle
        {
            get;
            set;
        }
    }
}

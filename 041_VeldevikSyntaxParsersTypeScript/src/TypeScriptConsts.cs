using System.Drawing;
using Veldevik.Syntax;

namespace Veldevik.Syntax.Parsers.TypeScript
{
    public class TypeScriptConsts
    {
        /// <summary>
        /// Constant for "Types" string.
        /// </summary>
        public const string TypeInternalName = "Types";

        /// <summary>
        /// Constant for "Warnings" string.
        /// </summary>
        public const string WarningsInternalName = "Warnings";

        /// <summary>
        /// Constant for "XmlParams" string.
        /// </summary>
        public const string XmlParamsInternalName = "XmlParams";

        /// <summary>
        /// Constant for "Method" string.
        /// </summary>
        public const string MethodInternalName = "Method";

        /// <summary>
        /// Defines the chars code completion should appear on in TypeScript by default.​
        /// </summary>
        public static string DefaultTypeScriptCodeCompletionChars = ".(,/*''\"";

        /// <summary>
        /// Defines the chars code completion should appear on in TypeScript
        /// when ExtendedCodeCompletion option is on.​
        /// </summary>
        public static string DefaultExtendedTypeScriptCodeCompletionChars
            = ".(,/*''\"abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>
        /// Defines the chars auto indent shorcut (default: Enter key) should appear on in TypeScript by default.​
        /// </summary>
        public static string DefaultTypeScriptAutoIndentChars = "\r\n";

        /// <summary>
        /// Defines the chars smart format should appear on in TypeScript by default.​
        /// </summary>
        public static string DefaultTypeScriptSmartFormatChars = ";{}";

        /// <summary>
        /// Defines the chars should start xml comment in TypeScript language by default.​
        /// </summary>
        public static string DefaultTypeScriptXmlCommentStart = "/**";

        /// <summary>
        /// Default file extention.
        /// </summary>
        public static string DefaultExtesion = ".ts";

        /// <summary>
        /// Default color by which types had painted in Parsers.TypeScript.
        /// </summary>
        public static Color DefaultTypeForeColor = Color.Teal;

        /// <summary>
        /// Default color by which warning had painted in Parsers.TypeScript.
        /// </summary>
        public static Color DefaultWarningsForeColor = Color.Navy;

        /// <summary>
        /// Default color by which xml parameters had painted in Parsers.TypeScript.
        /// </summary>
        public static Color DefaultXmlParamsForeColor = Color.Black;

        /// <summary>
        /// Default color by which methods had painted in Parsers.TypeScript.
        /// </summary>
        public static Color DefaultMethodForeColor = Color.Brown;

        /// <summary>
        /// Default time intreval in millisecond of parse in document.
        /// </summary>
        public static int DefaultParseInterval = 500;

        /// <summary>
        /// Defines the count of lines out of the visible area in the document for asynchronous parsing.​
        /// </summary>
        public static int LookAheadLinesAsync = 512;

        /// <summary>
        /// Deffes the count of lines out of the visible area in the document.​
        /// </summary>
        public static int LookAheadLines = 128;

        /// <summary>
        /// Default SyntaxOptions member by default.​
        /// </summary>
        public static SyntaxOptions DefaultTypeScriptSyntaxOptions = (SyntaxOptions)495663;

        /// <summary>
        /// Defines if draw guidelines for statements.
        /// </summary>
        public static bool StatementsGuideLines = true;

        /// <summary>
        /// Defines if draw guidelines for declarations.
        /// </summary>
        public static bool DeclarationGuideLines = true;

        /// <summary>
        /// Category namespaces
        /// </summary>
        public static string CategoryNamespaces = "Namespaces";

        /// <summary>
        /// Category classes
        /// </summary>
        public static string CategoryClasses = "Classes";

        /// <summary>
        /// Category constants
        /// </summary>
        public static string CategoryConstants = "Constants";

        /// <summary>
        /// Category delegates
        /// </summary>
        public static string CategoryDelegates = "Delegates";

        /// <summary>
        /// Category enums
        /// </summary>
        public static string CategoryEnums = "Enums";

        /// <summary>
        /// Category fields
        /// </summary>
        public static string CategoryFields = "Fields";

        /// <summary>
        /// Category local variables
        /// </summary>
        public static string CategoryLocalVars = "Local Vars";

        /// <summary>
        /// Category parameters
        /// </summary>
        public static string CategoryParameters = "Parameters";

        /// <summary>
        /// Category events
        /// </summary>
        public static string CategoryEvents = "Events";

        /// <summary>
        /// Category interfaces
        /// </summary>
        public static string CategoryInterfaces = "Interfaces";

        /// <summary>
        /// Category methods
        /// </summary>
        public static string CategoryMethods = "Methods";

        /// <summary>
        /// Category properties
        /// </summary>
        public static string CategoryProperties = "Properties";

        /// <summary>
        /// Category structs
        /// </summary>
        public static string CategoryStructs = "Structs";

        /// <summary>
        /// Category snippets
        /// </summary>
        public static string CategorySnippets = "Snippets";

        /// <summary>
        /// Category keywords
        /// </summary>
        public static string CategoryKeywords = "Keywords";
    }
}

using System;
using System.Drawing;

namespace Veldevik.Syntax.Parsers.Python
{
    /// <summary>
    /// Defines the syntax files consts.
    /// </summary>
    public class SyntaxParserConsts
    {
        /// <summary>
        /// Namespace index in the Declarations array.
        /// </summary>
        public const int NamespaceIndex = 2;

        /// <summary>
        /// Class type index in the Declarations array.
        /// </summary>
        public const int ClassIndex = 3;

        /// <summary>
        /// Field const index in the Declarations array.
        /// </summary>
        public const int ConstIndex = 4;

        /// <summary>
        /// Delegate index in the Declarations array.
        /// </summary>
        public const int DelegateIndex = 5;

        /// <summary>
        /// Enum index in the Declarations array.
        /// </summary>
        public const int EnumIndex = 6;

        /// <summary>
        /// Event index in the Declarations array.
        /// </summary>
        public const int EventIndex = 7;

        /// <summary>
        /// Field index in the Declarations array.
        /// </summary>
        public const int FieldIndex = 8;

        /// <summary>
        /// Local index in the Declarations array.
        /// </summary>
        public const int LocalIndex = 9;

        /// <summary>
        /// Method index in the Declarations array.
        /// </summary>
        public const int MethodIndex = 10;

        /// <summary>
        /// Struct index in the Declarations array.
        /// </summary>
        public const int StructIndex = 12;

        /// <summary>
        /// The internal name for bytes.
        /// </summary>
        public static string BytesInternalName = "bytes";

        /// <summary>
        /// The internal name for methods.
        /// </summary>
        public static string MethodsInternalName = "methods";

        /// <summary>
        /// The internal name for types.
        /// </summary>
        public static string TypesInternalName = "types";

        /// <summary>
        /// The category for namespaces.
        /// </summary>
        public static string CategoryNamespaces = "Namespaces";

        /// <summary>
        /// The category for classes.
        /// </summary>
        public static string CategoryClasses = "Classes";

        /// <summary>
        /// The category for fields.
        /// </summary>
        public static string CategoryFields = "Fields";

        /// <summary>
        /// The category for locals.
        /// </summary>
        public static string CategoryLocals = "Locals";

        /// <summary>
        /// The category for methods.
        /// </summary>
        public static string CategoryMethods = "Methods";

        /// <summary>
        /// Text for id that can't find.
        /// </summary>
        public const string CantFindDeclaration = "Can't find declaration";

        /// <summary>
        /// Text for id declaration.
        /// </summary>
        public const string QualifiedDeclartion = "Qualified Identifier";

        /// <summary>
        /// Text for type declaration.
        /// </summary>
        public const string TypeDeclaration = "Type Declaration";

        /// <summary>
        /// Text for qualified type name in type reference.
        /// </summary>
        public const string TypeSpecifier = "Type Specifier";

        /// <summary>
        /// Text for file reference.
        /// </summary>
        public const string FileNameSpecifier = "File Specifier";

        /// <summary>
        /// Text for doccomment.
        /// </summary>
        public const string DocComment = "Doc Comment";

        /// <summary>
        /// Default fore color for types.
        /// </summary>
        public static Color DefaultTypeForeColor = Color.FromArgb(49, 145, 179);

        /// <summary>
        /// Default fore color for methods.
        /// </summary>
        public static Color DefaultMethodForeColor = Color.SaddleBrown;

        /// <summary>
        /// Default fore color for bytes.
        /// </summary>
        public static Color DefaultByteForeColor = Color.Red;

        /// <summary>
        /// Default Python syntax options.
        /// </summary>
        public static SyntaxOptions DefaultPythonSyntaxOptions = SyntaxOptions.PythonParserOptions;

        /// <summary>
        /// Default Python code completion characters: '.' lists members, '(' and ',' ask for parameter info.
        /// </summary>
        public static string DefaultPythonCodeCompletionChars = ".(,";
    }
}

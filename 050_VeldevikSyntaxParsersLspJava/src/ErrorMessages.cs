/*
 * Message texts for the Java parser's exceptions, kept as compile-time constants. Entries
 * containing {0} need composite formatting, such as string.Format, before use; the others are
 * thrown as they are, as JavaServerLocator does with the two deployment messages.
 */
namespace Veldevik.Syntax.Parsers.Lsp.Java
{
    internal static class ErrorMessages
    {
        /// <summary>
        /// LSP server was not found at '{0}'.
        /// </summary>
        public const string ServerNotFound =
            "LSP server was not found at '{0}'.";

        /// <summary>
        /// Embedded deployment is not supported by JavaParser. Please use Veldevik.Syntax.Parsers.Java.Embedded.JavaParserEmbedded instead.
        /// </summary>
        public const string EmbeddedDeploymentNotSupported =
            "Embedded deployment is not supported by JavaParser. " +
            "Please use Veldevik.Syntax.Parsers.Java.Embedded.JavaParserEmbedded instead.";

        /// <summary>
        /// System deployment is not supported by JavaParser.
        /// </summary>
        public const string SystemDeploymentNotSupported =
            "System deployment is not supported by JavaParser.";

        /// <summary>
        /// Calling {0}() after the LSP server connection is made is not allowed. Please call JavaParser.{0}
        /// earlier in the initialization process (for example, in your Form constructor).
        /// </summary>
        public const string CallingMethodAfterServerConnectedNotAllowed =
            "Calling {0}() after the LSP server connection is made is not allowed." +
            " Please call JavaParser.{0} earlier in the initialization process (for example, in your Form constructor).";

        /// <summary>
        /// Setting {0}() after the LSP server connection is made is not allowed. Please set JavaParser.{0}
        /// earlier in the initialization process (for example, in your Form constructor).
        /// </summary>
        public const string SettingPropertyAfterServerConnectedNotAllowed =
            "Setting {0}() after the LSP server connection is made is not allowed." +
            " Please set JavaParser.{0} earlier in the initialization process (for example, in your Form constructor).";
    }
}

/*
 * Message texts for LuaServerLocator's exceptions; ServerNotFound is a string.Format pattern, and
 * its {0} receives the folder that was searched for the executable.
 */
namespace Veldevik.Syntax.Parsers.Lsp.Lua
{
    internal static class ErrorMessages
    {
        public const string ServerNotFound = "lua-language-server.exe was not found at '{0}'.";
        public const string EmbeddedDeploymentNotSupported = "Embedded deployment is not supported by LuaParser. Please use Veldevik.Syntax.Parsers.Lua.Embedded.LuaParserEmbedded instead.";
        public const string SystemDeploymentNotSupported = "System deployment is not supported by LuaParser.";
    }
}

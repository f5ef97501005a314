/*
 * Sets up the Lua workspace with the language id "lua" and LuaServerLocator, and fixes deployment
 * to application-defined, the only mode that locator supports.
 */
namespace Veldevik.Syntax.Parsers.Lsp.Lua
{
    /// <inheritdoc />
    public class LuaWorkspace : LspWorkspace
    {
        /// <inheritdoc />
        public LuaWorkspace()
            : base()
        {
            ServerDeploymentOptions.Mode = ServerDeploymentMode.ApplicationDefined;
        }

        /// <inheritdoc />
        protected override string LanguageID => "lua";

        /// <inheritdoc />
        protected override ServerLocator CreateServerLocator()
        {
            return new LuaServerLocator();
        }
    }
}

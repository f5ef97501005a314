/*
 * Where a ServerLocator takes the language server from.
 */
namespace Veldevik.Syntax.Parsers.Lsp
{
    public enum ServerDeploymentMode
    {
        /// <summary>The server bundled with the parser is deployed to a directory and started from there.</summary>
        Embedded,

        /// <summary>The server installed on the system (found on PATH) is started.</summary>
        System,

        /// <summary>The server in the directory the application names is started.</summary>
        ApplicationDefined,

        /// <summary>The bundled server is deployed and used when the locator has one; otherwise the system server is started.</summary>
        UseIfAvailable,
    }
}

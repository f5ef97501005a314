/*
 * Makes a Java workspace use the bundled server: the constructor selects embedded deployment mode,
 * and the locator factory returns the embedded locator.
 */
namespace Veldevik.Syntax.Parsers.Lsp.Java.Embedded
{
    /// <summary>
    /// Represents the workspace parser for the Java Language Server Protocol with the embedded server.
    /// </summary>
    public class JavaWorkspaceEmbedded : JavaWorkspace
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="JavaWorkspaceEmbedded"/> class.
        /// </summary>
        public JavaWorkspaceEmbedded()
        {
            ServerDeploymentOptions.Mode = ServerDeploymentMode.Embedded;
        }

        /// <inheritdoc/>
        protected override ServerLocator CreateServerLocator()
        {
            // Each call returns a new locator that deploys the bundle into its target folder and
            // builds the process start info from the resulting bundle path.
            return new JavaServerLocatorEmbedded();
        }
    }
}

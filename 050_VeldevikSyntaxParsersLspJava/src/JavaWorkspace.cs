/*
 * Java-specific language server workspace. It asks for the application-defined server through
 * JavaServerLocator and sends initialization options that turn on signature help. It uses
 * ProjectDirectory as the workspace root when one is set.
 */
namespace Veldevik.Syntax.Parsers.Lsp.Java
{
    /// <inheritdoc/>
    public class JavaWorkspace : LspWorkspace
    {
        private string? projectDirectory;

        /// <inheritdoc/>
        public JavaWorkspace()
        {
            // Matches JavaServerLocator, which throws for the embedded and system modes.
            ServerDeploymentOptions.Mode = ServerDeploymentMode.ApplicationDefined;
        }

        /// <inheritdoc cref="JavaParser"/>
        public string? ProjectDirectory
        {
            get
            {
                return this.projectDirectory;
            }

            set
            {
                // Assigning the same value does nothing, so the language server is reset only on a
                // real change.
                if (projectDirectory == value)
                    return;

                projectDirectory = value;
                ResetLanguageServer();
            }
        }

        /// <inheritdoc/>
        protected override object? InitializationOptions
        {
            get
            {
                // Nested anonymous objects give the shape settings, then java, then signatureHelp,
                // with enabled set to true.
                return new
                {
                    settings = new
                    {
                        java = new
                        {
                            signatureHelp = new
                            {
                                enabled = true,
                            },
                        },
                    },
                };
            }
        }

        /// <inheritdoc/>
        protected override string LanguageID
        {
            get { return "java"; }
        }

        /// <inheritdoc/>
        protected override string? WorkspaceRoot
        {
            get
            {
                // A null or empty ProjectDirectory falls back to the base root.
                if (!string.IsNullOrEmpty(ProjectDirectory))
                {
                    return ProjectDirectory;
                }

                return base.WorkspaceRoot;
            }
        }

        /// <inheritdoc/>
        protected override ServerLocator CreateServerLocator()
        {
            return new JavaServerLocator();
        }
    }
}

/*
 * Holds the settings a ServerLocator reads to find or deploy the server: the mode and the
 * directory each mode uses. Every setter first ignores an assignment of the value already held. It
 * then asks the isConnectedToServer delegate given at construction and throws if a connection
 * exists, so changes are accepted only before connecting. Reading the properties is allowed at any
 * time, so the options must be configured before the connection is made.
 */
using System;

namespace Veldevik.Syntax.Parsers.Lsp
{
    /// <summary>
    /// Options to instruct the <see cref="ServerLocator" /> on where to
    /// get the LSP server executable from.
    /// </summary>
    public class ServerDeploymentOptions
    {
        /// <summary>
        /// Holds the enum's default value until Mode is first assigned.
        /// </summary>
        private ServerDeploymentMode mode;
        private string applicationDefinedServerDirectory;
        /// <summary>
        /// Backing field of EmbeddedDeploymentTargetDirectory.
        /// </summary>
        private string embeddedDeploymentTargetPath;
        /// <summary>
        /// Called on every real change to a property, and never null after construction because the
        /// constructor rejects null.
        /// </summary>
        private Func<bool> isConnectedToServer;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerDeploymentOptions" /> class.
        /// </summary>
        /// <param name="isConnectedToServer">A lambda returning a value indicating whether the connection with
        /// the LSP server has already been made.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="isConnectedToServer" /> is <see langword="null" />.</exception>
        public ServerDeploymentOptions(Func<bool> isConnectedToServer)
        {
            if (isConnectedToServer is null)
            {
                throw new ArgumentNullException(nameof(isConnectedToServer));
            }

            this.isConnectedToServer = isConnectedToServer;
        }

        /// <summary>
        /// Gets or sets a value indicating where to obtain the server executable from. See
        /// <see cref="ServerDeploymentMode" /> for possible options and their implications.
        /// </summary>
        public ServerDeploymentMode Mode
        {
            get => this.mode;
            set
            {
                // Because of this early return, assigning the current value succeeds even after
                // connecting, and the delegate is not called.
                if (mode == value)
                {
                    return;
                }

                // The delegate runs only when the value would actually change; if it returns true,
                // the assignment is rejected and the old value is kept.
                if (this.isConnectedToServer())
                {
                    throw new Exception(
                        $"Setting ServerDeploymentOptions.{nameof(Mode)} property is allowed only before the connection to LSP server has been made. "
                        + "Please set this property earlier in the initialization process.");
                }

                this.mode = value;
            }
        }

        /// <summary>
        /// Gets or sets the path to the directory with server executables if the <see cref="Mode" /> is
        /// set to <see cref="ServerDeploymentMode.ApplicationDefined" />.
        /// </summary>
        public string ApplicationDefinedServerDirectory
        {
            get => this.applicationDefinedServerDirectory;
            set
            {
                // This is plain string equality, so null and an empty string count as different
                // values, and switching between them after connecting throws.
                if (applicationDefinedServerDirectory == value)
                {
                    return;
                }

                if (this.isConnectedToServer())
                {
                    throw new Exception(
                        $"Setting ServerDeploymentOptions.{nameof(ApplicationDefinedServerDirectory)} property is allowed only before the connection to LSP server has been made. "
                        + "Please set this property earlier in the initialization process.");
                }

                this.applicationDefinedServerDirectory = value;
            }
        }

        /// <summary>
        /// Gets or sets the value indicating where embedded server executable is deployed if the <see cref="Mode" /> is
        /// set to <see cref="ServerDeploymentMode.Embedded" />.
        /// </summary>
        public string EmbeddedDeploymentTargetDirectory
        {
            get => this.embeddedDeploymentTargetPath;
            set
            {
                if (embeddedDeploymentTargetPath == value)
                {
                    return;
                }

                // This guard works like the one in Mode: all three setters check equality first
                // and the connection second.
                if (this.isConnectedToServer())
                {
                    throw new Exception(
                        $"Setting ServerDeploymentOptions.{nameof(EmbeddedDeploymentTargetDirectory)} property is allowed only before the connection to LSP server has been made. "
                        + "Please set this property earlier in the initialization process.");
                }

                this.embeddedDeploymentTargetPath = value;
            }
        }
    }
}

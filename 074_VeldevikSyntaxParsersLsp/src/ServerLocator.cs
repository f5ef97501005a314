/*
 * Turns a ServerDeploymentOptions object into a ProcessStartInfo for the server executable.
 * GetServerStartInfo delegates to GetServerExecutablePathCore, which switches on the options' Mode
 * and calls one of three abstract hooks that a subclass implements: deploy an embedded server,
 * locate a system server, or locate a server in an application-defined directory.
 * ValidateApplicationDefinedServerDirectory checks the application-defined directory before the
 * hook sees it. If a hook returns null, GetServerStartInfo throws, so as written it never returns
 * null.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Veldevik.Syntax.Parsers.Lsp
{
    /// <summary>
    /// A base class encapsulating logic that locates (and, if necessary, deploys) a LSP server executable,
    /// to be used by a LSP <see cref="LspServer" /> implementation.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The actual class to tell the <see cref="ServerLocator" /> which server to use is <see cref="ServerDeploymentOptions" />.
    /// This class just provides the logic that executes the instructions of the <see cref="ServerDeploymentOptions" />
    /// and that can be overridden to provide a custom behavior for locating the server.
    /// </para>
    /// </remarks>
    public abstract class ServerLocator
    {
        /// <summary>
        /// Deploys embedded server (if there is one) to the given directory and returns the start info of the deployed executable.
        /// </summary>
        /// <param name="targetDirectory">The path to the directory to deploy the embedded server to (may not be an existing directory).</param>
        /// <returns>The start info of the deployed executable.</returns>
        protected abstract ProcessStartInfo DeployEmbeddedServer(string targetDirectory);

        /// <summary>
        /// Locates system server executable.
        /// </summary>
        /// <returns>The start info of the executable.</returns>
        protected abstract ProcessStartInfo LocateSystemServer();

        /// <summary>
        /// Locates application defined server, from the directory defined in the options object passed into the <see cref="GetServerStartInfo(ServerDeploymentOptions)" /> method.
        /// </summary>
        /// <param name="applicationDefinedServerDirectory">The path to the directory containing the server.</param>
        /// <returns>The start info of the executable.</returns>
        protected abstract ProcessStartInfo LocateApplicationDefinedServer(string applicationDefinedServerDirectory);

        /// <summary>
        /// Deploys or locates server according the <paramref name="options">options</paramref> passed in.
        /// </summary>
        /// <param name="options">Determines what server should be deployed or located, and how.</param>
        /// <returns>The start info of the server executable.</returns>
        /// <exception cref="InvalidOperationException">
        /// <paramref name="options"/> has not been set properly.
        /// Notably, if <see cref="ServerDeploymentOptions.Mode" /> is set to <see cref="ServerDeploymentMode.ApplicationDefined" />
        /// while <see cref="ServerDeploymentOptions.ApplicationDefinedServerDirectory" /> is <see langword="null" /> or empty,
        /// this exception is thrown.
        /// </exception>
        public virtual ProcessStartInfo GetServerStartInfo(ServerDeploymentOptions options)
        {
            // Overrides of GetServerExecutablePathCore take effect here, since all of the
            // selection logic runs through this virtual call.
            ProcessStartInfo result = this.GetServerExecutablePathCore(options);
            // A null result from a hook becomes an InvalidOperationException without a message, so
            // the failure surfaces here rather than when the process is started.
            if (result == null)
            {
                throw new InvalidOperationException();
            }

            return result;
        }

        /// <summary>
        /// Deploys or locates server according the <paramref name="options">options</paramref> passed in.
        /// </summary>
        /// <param name="options">Determines what server should be deployed or located, and how.</param>
        /// <returns>The start info of the server executable.</returns>
        /// <exception cref="InvalidOperationException">
        /// <paramref name="options"/> has not been set properly.
        /// Notably, if <see cref="ServerDeploymentOptions.Mode" /> is set to <see cref="ServerDeploymentMode.ApplicationDefined" />
        /// while <see cref="ServerDeploymentOptions.ApplicationDefinedServerDirectory" /> is <see langword="null" /> or empty,
        /// this exception is thrown.
        /// </exception>
        protected virtual ProcessStartInfo GetServerExecutablePathCore(ServerDeploymentOptions options)
        {
            ProcessStartInfo result;

            switch (options.Mode)
            {
                case ServerDeploymentMode.Embedded:
                    // The target directory is passed as is, with no null or existence check,
                    // because the hook's contract allows a directory that does not exist yet.
                    result = this.DeployEmbeddedServer(options.EmbeddedDeploymentTargetDirectory);
                    break;
                case ServerDeploymentMode.System:
                    // System mode reads no directory from the options, and the subclass decides
                    // where to look.
                    result = this.LocateSystemServer();
                    break;
                case ServerDeploymentMode.ApplicationDefined:
                    // Two checks run in order. A null directory throws an
                    // InvalidOperationException with no message at the ?? throw expression, before
                    // any validation. An empty or missing directory reaches
                    // ValidateApplicationDefinedServerDirectory and throws there with a
                    // descriptive message. For example, "" fails IsNullOrEmpty, and a path to a
                    // deleted folder fails Directory.Exists.
                    result = this.LocateApplicationDefinedServer(
                        this.ValidateApplicationDefinedServerDirectory(options.ApplicationDefinedServerDirectory
                            ?? throw new InvalidOperationException()));
                    break;
                case ServerDeploymentMode.UseIfAvailable:
                    // The embedded server is deployed and used where the locator has one; a
                    // locator without one (its hook throws NotSupportedException) gives the
                    // system server instead.
                    try
                    {
                        result = this.DeployEmbeddedServer(options.EmbeddedDeploymentTargetDirectory);
                    }
                    catch (NotSupportedException)
                    {
                        result = this.LocateSystemServer();
                    }

                    break;
                default:
                    // Reached by any Mode value outside the four handled members, such as an
                    // integer cast to the enum.
                    throw new InvalidOperationException();
            }

            // result is definitely assigned on every path that does not throw, since each case
            // either sets it or throws.
            return result;
        }

        /// <summary>
        /// Validates the value of the <see cref="ServerDeploymentOptions.ApplicationDefinedServerDirectory" />
        /// in <see cref="ServerDeploymentMode.ApplicationDefined" /> scenarios.
        /// </summary>
        /// <param name="path">The path to validate. It must point to a non-empty string points to an existing directory.</param>
        /// <returns>The validated <paramref name="path" />. 
        /// Note that if the <paramref name="path" /> is not a valid path to an existing directory,
        /// this method throws an exception rather than returning it.</returns>
        /// <exception cref="InvalidOperationException">
        /// The <paramref name="path" /> is <see langword="null" /> or empty.
        /// </exception>
        /// <exception cref="DirectoryNotFoundException">
        /// The <paramref name="path" /> does not point to an existing directory.
        /// </exception>
        protected virtual string ValidateApplicationDefinedServerDirectory(string path)
        {
            // Null is already excluded when this is called from GetServerExecutablePathCore, but a
            // subclass can call this method directly, so both null and empty are rejected.
            if (string.IsNullOrEmpty(path))
            {
                throw new InvalidOperationException(
                    $"In {nameof(ServerDeploymentMode)}.{nameof(ServerDeploymentMode.ApplicationDefined)} mode, {nameof(ServerDeploymentOptions)}.{nameof(ServerDeploymentOptions.ApplicationDefinedServerDirectory)} must be set to a non-empty value.");
            }

            // Only existence is checked here; whether the directory holds a server executable is
            // left to LocateApplicationDefinedServer.
            if (!Directory.Exists(path))
            {
                throw new DirectoryNotFoundException(
                    $"In {nameof(ServerDeploymentMode)}.{nameof(ServerDeploymentMode.ApplicationDefined)} mode, {nameof(ServerDeploymentOptions)}.{nameof(ServerDeploymentOptions.ApplicationDefinedServerDirectory)} value must point to an existing directory.");
            }

            // Returning the input lets the call be nested inline as the argument to
            // LocateApplicationDefinedServer.
            return path;
        }
    }
}

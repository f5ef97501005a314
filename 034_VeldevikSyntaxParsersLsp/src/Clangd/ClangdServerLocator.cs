/*
 * Finds clangd.exe (clangd outside Windows) and builds the ProcessStartInfo that launches it,
 * taking it either from PATH or from an application-defined folder. Embedded deployment always throws. The start arguments
 * request bundled completion with no result limit. When a project exists, they also point clangd
 * at the compilation-database folder, which is created during that call if it is missing. A
 * missing executable raises FileNotFoundException naming the folder that was searched.
 */
using System;
using System.Text;
using System.Diagnostics;
using Veldevik.Common;
using System.IO;

namespace Veldevik.Syntax.Parsers.Lsp.Clangd
{
	public class ClangdServerLocator : ServerLocator
	{
		/// <summary>
		/// The manager passed in is the workspace's own instance, which the workspace empties when
		/// its project changes.
		/// </summary>
		public ClangdServerLocator(
			ICProjectProvider projectProvider,
			CompileCommandsFileManager compileCommandsFileManager)
		{
			if (projectProvider == null) throw new ArgumentNullException(nameof(projectProvider));
			if (compileCommandsFileManager == null) throw new ArgumentNullException(nameof(compileCommandsFileManager));

			ProjectProvider = projectProvider;
			CompileCommandsFileManager = compileCommandsFileManager;
		}

		protected ICProjectProvider ProjectProvider { get; }

		protected CompileCommandsFileManager CompileCommandsFileManager { get; }

		protected override ProcessStartInfo DeployEmbeddedServer(string targetDirectory)
		{
			throw new NotSupportedException(ErrorMessages.EmbeddedDeploymentNotSupported);
		}

		protected override ProcessStartInfo LocateSystemServer()
		{
			return GetProcessStartInfo(GetClangdPath(GetSystemPathClangdDirectory()));
		}

		protected override ProcessStartInfo LocateApplicationDefinedServer(string applicationDefinedServerDirectory)
		{
			return GetProcessStartInfo(GetClangdPath(applicationDefinedServerDirectory));
		}

		protected virtual ProcessStartInfo GetProcessStartInfo(string fileName)
		{
			return new ProcessStartInfo(fileName, GetProcessStartParameters());
		}

		protected virtual string GetProcessStartParameters()
		{
			var builder = new StringBuilder("--completion-style=bundled --limit-results=0");

			var project = ProjectProvider.Project;
			if (project != null)
			{
				// Requesting the folder here writes the JSON before clangd starts. After a project
				// change the folder was deleted, so this call rebuilds it under a new name. The
				// path is quoted so that spaces in it survive.
				builder.Append(" --compile-commands-dir=\"" + CompileCommandsFileManager.GetCompileCommandsDirectory() + "\"");
			}

			return builder.ToString();
		}

		private static string GetSystemPathClangdDirectory()
		{
			// The resolved command supplies only its folder. GetClangdPath then still requires a
			// file named clangd.exe (clangd outside Windows) inside that folder.
			var path = CommandLinePathResolver.TryGetFullPathForCommand("clangd");

			if (path == null || !File.Exists(path))
			{
				throw new FileNotFoundException(string.Format(
					ErrorMessages.ClangdNotFoundInSystemPath,
					nameof(ServerDeploymentMode.System)));
			}
			else return Path.GetDirectoryName(path);
		}

		private static string GetClangdPath(string directory)
		{
			var path = Path.Combine(directory, Consts.IsWindows ? "clangd.exe" : "clangd");

			if (!File.Exists(path))
			{
				throw new FileNotFoundException(string.Format(
					ErrorMessages.ClangdNotFound,
					Path.GetDirectoryName(path)));
			}

			return path;
		}
	}
}

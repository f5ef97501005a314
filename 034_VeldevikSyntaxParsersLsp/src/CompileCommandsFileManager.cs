/*
 * Manages one temp folder holding compile_commands.json for the provider's current project.
 * GetCompileCommandsDirectory creates and fills the folder on its first call, then returns the
 * cached path until DeleteCompileCommandsDirectory removes it. The next call after that builds a
 * new folder from the project as it stands then. Dispose deletes the folder once.
 */
using System;
using System.IO;

namespace Veldevik.Syntax.Parsers.Lsp
{
	public class CompileCommandsFileManager : IDisposable
	{
		private readonly ICProjectProvider projectProvider;
		private string compileCommandsDirectory;
		private bool isDisposed;

		public CompileCommandsFileManager(ICProjectProvider projectProvider)
		{
			this.projectProvider = projectProvider;
		}

		public string GetCompileCommandsDirectory()
		{
			if (compileCommandsDirectory == null)
			{
				compileCommandsDirectory = CreateCompileCommandsDirectory();
			}

			return compileCommandsDirectory;
		}

		public void DeleteCompileCommandsDirectory()
		{
			if (compileCommandsDirectory == null) return;

			try
			{
				// Delete errors are swallowed and the path is cleared anyway, so a locked folder
				// is left on disk while the next request still gets a new folder.
				Directory.Delete(compileCommandsDirectory, true);
			}
			catch { }

			compileCommandsDirectory = null;
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (isDisposed) return;

			if (disposing)
			{
				DeleteCompileCommandsDirectory();
			}

			isDisposed = true;
		}

		private string CreateCompileCommandsDirectory()
		{
			// A new GUID on each creation gives every folder a distinct name under a shared temp
			// subfolder. When Project is null, the folder is returned with no JSON file in it.
			var directory = Path.Combine(Path.GetTempPath(), "VeldeVik.LSP.Clangd", Guid.NewGuid().ToString("N"));

			if (!Directory.Exists(directory))
			{
				Directory.CreateDirectory(directory);
			}

			var filePath = Path.Combine(directory, "compile_commands.json");
			var project = projectProvider.Project;

			if (project != null)
			{
				File.WriteAllText(filePath, CompileCommandsFileGenerator.Generate(project));
			}

			return directory;
		}
	}
}

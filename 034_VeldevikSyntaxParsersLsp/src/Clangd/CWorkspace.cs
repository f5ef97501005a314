/*
 * Workspace that serves as project provider for its own server locator and compilation-database
 * manager. Any change inside the assigned project deletes the generated folder and resets the
 * language server, so the next start writes a fresh compile_commands.json. When all parsers
 * disconnect, the manager is disposed, which deletes the folder. The property then creates a new
 * manager on its next read.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace Veldevik.Syntax.Parsers.Lsp.Clangd
{
	public class CWorkspace : LspWorkspace, ICProjectProvider
	{
		private CProject project;
		private CompileCommandsFileManager compileCommandsFileManager;

		public CWorkspace()
		{
			// By default clangd is looked up in the PATH directories.
			ServerDeploymentOptions.Mode = ServerDeploymentMode.System;
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public CProject Project
		{
			get => project;
			set
			{
				// Assigning the same instance again is ignored. Otherwise the old project is
				// unhooked so its edits no longer reset this workspace's server.
				if (project == value)
				{
					return;
				}

				if (project != null)
				{
					project.Changed -= Project_Changed;
				}

				project = value;

				if (project != null)
				{
					project.Changed += Project_Changed;
				}

				ReloadServerConfiguration();
			}
		}

		protected CompileCommandsFileManager CompileCommandsFileManager
		{
			get => compileCommandsFileManager ??
				(compileCommandsFileManager = new CompileCommandsFileManager(this));
		}

		protected override string LanguageID => "c";

		protected override ServerLocator CreateServerLocator()
		{
			return new ClangdServerLocator(this, CompileCommandsFileManager);
		}

		protected override void OnAllParsersDisconnected()
		{
			base.OnAllParsersDisconnected();
			Common.Utilities.Dispose(ref compileCommandsFileManager);
		}

		private void Project_Changed(object sender, EventArgs e)
		{
			ReloadServerConfiguration();
		}

		private void ReloadServerConfiguration()
		{
			// The folder is deleted before the reset, so the restarted server's locator builds a
			// new one from the current project.
			CompileCommandsFileManager?.DeleteCompileCommandsDirectory();
			ResetLanguageServer();
		}
	}
}

/*
 * Holds the include folders and source files that feed the compilation database. Any add, remove,
 * replace or clear on either list raises Changed, which a workspace uses to rebuild its server
 * setup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Veldevik.Syntax.Parsers.Lsp
{
	public class CProject
	{
		private readonly ObservableCollection<string> includeDirectories;
		private readonly ObservableCollection<string> sourceFiles;

		public CProject()
		{
			includeDirectories = new ObservableCollection<string>();
			includeDirectories.CollectionChanged += (o, e) => OnChanged();

			sourceFiles = new ObservableCollection<string>();
			sourceFiles.CollectionChanged += (o, e) => OnChanged();
		}

		public event EventHandler Changed;

		/// <summary>
		/// The observable collections are exposed directly as IList, so edits made through these
		/// properties still raise Changed.
		/// </summary>
		public IList<string> IncludeDirectories => includeDirectories;

		public IList<string> SourceFiles => sourceFiles;

		protected virtual void OnChanged()
		{
			Changed?.Invoke(this, EventArgs.Empty);
		}
	}
}

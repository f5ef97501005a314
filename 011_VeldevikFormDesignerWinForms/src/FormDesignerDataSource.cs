/*
 * Ties one user code file to its designer and resource files and serves them as streams. The
 * constructor derives the designer file name, default resource file name and designed class name
 * through FormFilesUtility. Text edits read the whole file, change it in memory and write it back
 * through a stream that truncates the file. Resource reads for a culture whose file is missing or
 * empty fall back to the invariant culture. Writing a culture file that did not exist raises
 * ResourceCultureAdded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Veldevik.Common;

namespace Veldevik.FormDesigner.WinForms
{
	public class FormDesignerDataSource : IFormDesignerDataSource
	{
		string designedClassFullName;
		public event EventHandler<ResourceCultureAddedEventArgs> ResourceCultureAdded;
		public bool SupportsCultureResources { get; } = true;
		public DesignedComponentAssemblyFileProvider DesignedComponentAssembly { get; }
		IDesignedComponentAssemblyProvider IFormDesignerDataSource.DesignedComponentAssembly => DesignedComponentAssembly;
		public string DesignedClassFullName => designedClassFullName;
		public string DesignerFileName { get; private set; }

		public string DefaultResourceFileName { get; private set; }

		[Obsolete("Use DefaultResourceFileName instead.")]
		public string ResourceFileName => DefaultResourceFileName;

		public string UserCodeFileName { get; private set; }
		public IEnumerable<DesignerAssemblyResources> AssemblyResources { get; private set; }

		public FormDesignerDataSource(string userCodeFileName, string namespaceName = "", string className = "",
			IEnumerable<DesignerAssemblyResources> assemblyResources = null,
			string designerFileNameSuffix = ".Designer")
		{
			Check.NonNullOrEmpty(userCodeFileName, nameof(userCodeFileName));

			FormFilesUtility.GetDesignerSourceParameters(userCodeFileName,
				namespaceName, className,
				out var designerFileName, out var resourceFileName, out var designedClassFullName,
				designerFileNameSuffix: designerFileNameSuffix);

			UserCodeFileName = userCodeFileName;
			DesignerFileName = designerFileName;
			DefaultResourceFileName = resourceFileName;
			this.designedClassFullName = designedClassFullName;

			DesignedComponentAssembly = new DesignedComponentAssemblyFileProvider();

			// When the caller passes no resources, they are looked up from the user code file
			// using the same designer suffix.
			AssemblyResources = assemblyResources ?? FormFilesUtility.TryFindFormAssemblyResources(userCodeFileName,
				designerFileNameSuffix: designerFileNameSuffix);
		}

		public bool IsModified { get; set; }

		public Language UserCodeLanguage => null; // Auto detect from UserCodeFileName.

		/// <summary>
		/// Each operation re-reads and rewrites the user code file, so later insertion points are
		/// read against text that earlier insertions have already changed.
		/// </summary>
		public void InsertTextIntoUserCode(FormDesignerTextSourceOperations.TextInsertionOperation[] operations)
		{
			foreach (FormDesignerTextSourceOperations.TextInsertionOperation operation in operations)
				InsertTextIntoUserCode(operation.Text, operation.InsertionPoint.Y, operation.InsertionPoint.X);
		}

		public void ReplaceTextInDesignerCode(FormDesignerTextSourceOperations.TextReplacementOperation[] operations)
		{
			// The file is read once and each replacement is applied to the result of the one
			// before, so the region of a later operation refers to text already changed by earlier
			// ones.
			string designerCode = File.ReadAllText(DesignerFileName);

			foreach (FormDesignerTextSourceOperations.TextReplacementOperation operation in operations)
			{
				designerCode = FormFilesUtility.ReplaceTextInCode(
					designerCode, operation.NewText, operation.OldTextRegion.Top, operation.OldTextRegion.Left,
					operation.OldTextRegion.Bottom, operation.OldTextRegion.Right);
			}

			// The file is only opened for writing after every replacement has been applied, and
			// FileMode.Create truncates the old content.
			using (Stream stream = OpenStream(DesignerFileName, StreamAccessMode.Write))
			using (StreamWriter sw = new StreamWriter(stream))
				sw.Write(designerCode);
		}

		public Stream OpenDesignerStream(StreamAccessMode mode)
		{
			return OpenStream(DesignerFileName, mode);
		}

		public Stream OpenResourceStream(StreamAccessMode mode, CultureInfo cultureInfo)
		{
			var fileName = GetResourceFileName(cultureInfo);
			// A zero-length file counts the same as a missing one.
			bool resourceFileExists = File.Exists(fileName) && new FileInfo(fileName).Length > 0;

			// The recursive call passes InvariantCulture, so it cannot take this branch again and
			// stops after one step.
			if (mode == StreamAccessMode.Read && cultureInfo != CultureInfo.InvariantCulture && !resourceFileExists)
				// Try to open resource for InvariantCulture.
				return OpenResourceStream(mode, CultureInfo.InvariantCulture);

			// This must be computed before OpenStream, because opening for write creates the file
			// and would make it look as if it already existed.
			bool raiseEvent = mode == StreamAccessMode.Write && cultureInfo != CultureInfo.InvariantCulture && !resourceFileExists;

			var stream = OpenStream(GetResourceFileName(cultureInfo), mode);

			// The event comes only after the stream opened, so a failed open raises nothing.
			if (raiseEvent)
				OnResourceCultureAdded(cultureInfo, fileName);

			return stream;
		}

		public Stream OpenUserCodeStreamForReading()
		{
			return OpenStream(UserCodeFileName, StreamAccessMode.Read);
		}

		public string GetResourceFileName(CultureInfo cultureInfo)
		{
			return FormFilesUtility.GetResourceFileName(DefaultResourceFileName, cultureInfo);
		}

		void OnResourceCultureAdded(CultureInfo cultureInfo, string resourceFileName)
		{
			if (ResourceCultureAdded != null)
				ResourceCultureAdded(this, new ResourceCultureAddedEventArgs(cultureInfo, resourceFileName));
		}

		/// <summary>
		/// Line and column are zero-based indexes taken from InsertionPoint.Y and X, and empty text
		/// is rejected before the file is read.
		/// </summary>
		void InsertTextIntoUserCode(string text, int lineIndex, int columnIndex)
		{
			Check.NonNullOrEmpty(text, nameof(text));

			string userCode = FormFilesUtility.InsertTextIntoCode(File.ReadAllText(UserCodeFileName), text,
				lineIndex, columnIndex);

			using (Stream stream = OpenStream(UserCodeFileName, StreamAccessMode.Write))
			using (StreamWriter sw = new StreamWriter(stream))
				sw.Write(userCode);
		}

		void ReplaceTextInDesignerCode(string text, int startLineIndex, int startColumnIndex, int endLineIndex,
			int endColumnIndex)
		{
			Check.NonNullOrEmpty(text, nameof(text));

			string designerCode = FormFilesUtility.ReplaceTextInCode(File.ReadAllText(DesignerFileName), text,
				startLineIndex, startColumnIndex, endLineIndex, endColumnIndex);

			using (Stream stream = OpenStream(DesignerFileName, StreamAccessMode.Write))
			using (StreamWriter sw = new StreamWriter(stream))
				sw.Write(designerCode);
		}

		/// <summary>
		/// Read shares File.OpenRead, Write creates or truncates the file, and any other mode value
		/// throws.
		/// </summary>
		Stream OpenStream(string fileName, StreamAccessMode mode)
		{
			switch (mode)
			{
				case StreamAccessMode.Read:
					return File.OpenRead(fileName);
				case StreamAccessMode.Write:
					return new FileStream(fileName, FileMode.Create, FileAccess.Write);
				default:
					throw Check.GetEnumValueNotSupportedException(mode);
			}
		}
	}
}

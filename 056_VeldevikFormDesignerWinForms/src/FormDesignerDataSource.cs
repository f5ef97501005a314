/*
 * Serves a form's files to the designer from disk: user code, designer code and per-culture
 * resource files. The constructor fixes every path once through FormFilesUtility and either takes
 * the given assembly resources or searches the project for them. Streams are opened on demand;
 * writes truncate the target file, and text edits read the whole file, change it through the line
 * and column helpers, and write it back. Reading a culture that has no resources falls back to the
 * neutral file, and writing a new culture raises ResourceCultureAdded.
 */
using Veldevik.Common;

using System;
using System.Collections.Generic;
using System.IO;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// Implements <see cref="IFormDesignerDataSource"/> using file system as a back end
    /// for storing the form and form resources.
    /// </summary>
    public class FormDesignerDataSource : IFormDesignerDataSource
    {
        ///<inheritdoc/>
        public event System.EventHandler<ResourceCultureAddedEventArgs>? ResourceCultureAdded;

        /// <summary>
        /// Set once in the constructor; may be null when no class name could be worked out.
        /// </summary>
        string? designedClassFullName;

        ///<inheritdoc/>
        public FormDesignerDataSource(string userCodeFileName, string? namespaceName = "",
            string? className = "", IEnumerable<DesignerAssemblyResources>? assemblyResources = null)
        {
            Check.NonNullOrEmpty(userCodeFileName, nameof(userCodeFileName));

            // All paths are derived once here; later renames of files on disk are not picked up.
            FormFilesUtility.GetDesignerSourceParameters(userCodeFileName,
                namespaceName, className, out var designerFileName,
                out var defaultResourceFileName, out var designedClassFullName);

            this.UserCodeFileName = userCodeFileName;
            this.DesignerFileName = designerFileName;
            this.DefaultResourceFileName = defaultResourceFileName;
            this.designedClassFullName = designedClassFullName;

            this.DesignedComponentAssembly = new DesignedComponentAssemblyFileProvider();

            // A caller-supplied sequence, even an empty one, skips the project search; only null
            // triggers it, and that search may itself give null.
            if (assemblyResources != null)
            {
                this.AssemblyResources = assemblyResources;
            }
            else
            {
                this.AssemblyResources = FormFilesUtility.TryFindFormAssemblyResources(userCodeFileName);
            }
        }

        ///<inheritdoc cref="IFormDesignerDataSource.DesignedComponentAssembly"/>
        public DesignedComponentAssemblyFileProvider DesignedComponentAssembly { get; }

        /// <summary>
        /// Explicit implementation so the public property can expose the concrete provider type.
        /// </summary>
        IDesignedComponentAssemblyProvider IFormDesignerDataSource.DesignedComponentAssembly =>
            this.DesignedComponentAssembly;

        ///<inheritdoc/>
        public string? DesignedClassFullName => designedClassFullName;

        ///<inheritdoc cref="IFormDesignerDataSource.DesignerFileName"/>
        public string DesignerFileName { get; private set; }

        ///<inheritdoc cref="IFormDesignerDataSource.DefaultResourceFileName"/>
        public string? DefaultResourceFileName { get; private set; }

        /// <summary>
        /// Gets DefaultResourceFileName.
        /// </summary>
        [Obsolete("Use DefaultResourceFileName instead.")]
        public string? ResourceFileName => DefaultResourceFileName;

        ///<inheritdoc cref="IFormDesignerDataSource.UserCodeFileName"/>
        public string UserCodeFileName { get; private set; }

        ///<inheritdoc cref="IFormDesignerDataSource.AssemblyResources"/>
        public IEnumerable<DesignerAssemblyResources>? AssemblyResources { get; private set; }

        ///<inheritdoc cref="IFormDesignerDataSource.IsModified"/>
        public bool IsModified { get; set; }

        ///<inheritdoc/>
        public void InsertTextIntoUserCode(FormDesignerTextSourceOperations.TextInsertionOperation[] operations)
        {
            // Each operation reads and rewrites the whole file, so a later operation's position
            // refers to the text after earlier insertions.
            foreach (var op in operations)
            {
                InsertTextIntoUserCode(op.Text,
                    op.InsertionPoint.Y, op.InsertionPoint.X);
            }
        }

        ///<inheritdoc/>
        public void ReplaceTextInDesignerCode(FormDesignerTextSourceOperations.TextReplacementOperation[] operations)
        {
            // Read once, all replacements applied in memory, then written once.
            var designerCode = File.ReadAllText(this.DesignerFileName);

            // Regions apply in order against the text as already changed, so a replacement that
            // changes line counts shifts the positions of later regions.
            foreach (var op in operations)
            {
                designerCode = FormFilesUtility.ReplaceTextInCode(designerCode, op.NewText,
                    op.OldTextRegion.Top, op.OldTextRegion.Left, op.OldTextRegion.Bottom, op.OldTextRegion.Right);
            }

            // StreamWriter disposal flushes and closes the file stream; the text is written as
            // UTF-8 without a byte order mark.
            using (var stream = this.OpenStream(this.DesignerFileName, StreamAccessMode.Write))
            {
                using (var writer = new StreamWriter(stream))
                {
                    writer.Write(designerCode);
                }
            }
        }

        ///<inheritdoc/>
        public System.IO.Stream OpenDesignerStream(StreamAccessMode mode)
        {
            return this.OpenStream(this.DesignerFileName, mode);
        }

        ///<inheritdoc/>
        public System.IO.Stream OpenResourceStream(StreamAccessMode mode, System.Globalization.CultureInfo cultureInfo)
        {
            string resourceFileName = GetResourceFileName(cultureInfo);

            // An empty file counts as missing, so a culture file created but never filled still
            // falls back when read.
            bool resourceFileExists = File.Exists(resourceFileName) &&
                new FileInfo(resourceFileName).Length > 0;

            // The fallback recurses once with the invariant culture, e.g. reading de-DE without
            // "Form1.de-DE.resx" opens "Form1.resx".
            if (mode == StreamAccessMode.Read && cultureInfo != System.Globalization.CultureInfo.InvariantCulture
                && !resourceFileExists)
            {
                return OpenResourceStream(mode, System.Globalization.CultureInfo.InvariantCulture);
            }

            // Decided before opening, because opening for write creates the file and would make it
            // look existing.
            var addNewCulture = mode == StreamAccessMode.Write &&
                cultureInfo != System.Globalization.CultureInfo.InvariantCulture && !resourceFileExists;

            var stream = OpenStream(GetResourceFileName(cultureInfo), mode);

            // Raised only after the stream has been opened, so handlers see the new file already
            // on disk.
            if (addNewCulture)
            {
                OnResourceCultureAdded(cultureInfo, resourceFileName);
            }

            return stream;
        }

        ///<inheritdoc/>
        public Stream OpenUserCodeStreamForReading()
        {
            return this.OpenStream(this.UserCodeFileName, StreamAccessMode.Read);
        }

        ///<inheritdoc/>
        public string GetResourceFileName(System.Globalization.CultureInfo cultureInfo)
        {
            return FormFilesUtility.GetResourceFileName(this.DefaultResourceFileName, cultureInfo);
        }

        private void OnResourceCultureAdded(System.Globalization.CultureInfo cultureInfo,
            string resourceFileName)
        {
            this.ResourceCultureAdded?.Invoke(this,
                new ResourceCultureAddedEventArgs(cultureInfo, resourceFileName));
        }

        /// <summary>
        /// Single insertion: reads the file, inserts at the zero-based line and column, and
        /// overwrites the file with "\r\n" line endings.
        /// </summary>
        private void InsertTextIntoUserCode(string text, int lineIndex, int columnIndex)
        {
            Check.NonNullOrEmpty(text, nameof(text));

            var userCode = File.ReadAllText(this.UserCodeFileName);

            var newCode = FormFilesUtility.InsertTextIntoCode(userCode, text, lineIndex, columnIndex);

            using (var stream = this.OpenStream(this.UserCodeFileName, StreamAccessMode.Write))
            {
                using (var writer = new StreamWriter(stream))
                {
                    writer.Write(newCode);
                }
            }
        }

        private void ReplaceTextInDesignerCode(string text, int startLineIndex, int startColumnIndex, int endLineIndex, int endColumnIndex)
        {
            Check.NonNullOrEmpty(text, nameof(text));

            var designerCode = File.ReadAllText(this.DesignerFileName);

            var newCode = FormFilesUtility.ReplaceTextInCode(designerCode, text, startLineIndex, startColumnIndex, endLineIndex, endColumnIndex);

            using (var stream = this.OpenStream(this.DesignerFileName, StreamAccessMode.Write))
            {
                using (var writer = new StreamWriter(stream))
                {
                    writer.Write(newCode);
                }
            }
        }

        /// <summary>
        /// Read opens an existing file for reading only; Write always creates or truncates, so the
        /// old content is gone as soon as the stream is opened.
        /// </summary>
        private Stream OpenStream(string fileName, StreamAccessMode mode)
        {
            switch (mode)
            {
                case StreamAccessMode.Read:
                    return System.IO.File.OpenRead(fileName);
                case StreamAccessMode.Write:
                    return new System.IO.FileStream(fileName, FileMode.Create, FileAccess.Write);
                default:
                    throw Check.GetEnumValueNotSupportedException<StreamAccessMode>(mode);
            }
        }
    }
}

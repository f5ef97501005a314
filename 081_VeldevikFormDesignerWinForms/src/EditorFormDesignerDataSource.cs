using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Veldevik.Common;
using Veldevik.FormDesigner.WinForms.Properties;

namespace Veldevik.FormDesigner.WinForms
{
/// <summary>
/// Represents the default data source for a form designer control.
/// </summary>
public class EditorFormDesignerDataSource : IFormDesignerDataSource
{
    /// <summary>
    /// Called for every file the data source opens: the user code and designer files here, and each
    /// resource file the first time its culture is asked for.
    /// </summary>
    private readonly System.Func<string, IFormDesignerTextSource> openTextSourceFunc;

    private string designedClassFullName;

    /// <summary>
    /// One text source per culture, filled lazily by GetResourceTextSource. The invariant culture
    /// is stored here too once DefaultResourceTextSource is read.
    /// </summary>
    private Dictionary<CultureInfo, IFormDesignerTextSource> resourceTextSources =
        new Dictionary<CultureInfo, IFormDesignerTextSource>();

    /// <summary>
    /// Initializes a new instance of the <see cref="EditorFormDesignerDataSource" /> class using
    /// the specified user code file name and <see cref="IFormDesignerTextSource" />. Designer code file name, default
    /// resource file name, designed class full name of the form will be initialized based on the specified user
    /// code file name.
    /// </summary>
    /// <param name="userCodeFileName">The user code file name.</param>
    /// <param name="openTextSourceFunc">
    /// A function that takes a file name as its argument and returns an
    /// <see cref="IFormDesignerTextSource" />
    /// instance to be populated from the file with the specified name.
    /// </param>
    /// <param name="assemblyResources">
    /// An object containing paths to form code files and resource files,
    /// the full class name of the form, the path of the base directory of these files,
    /// and the root namespace of the assembly.
    /// </param>
    /// <param name="designerFileNameSuffix"> Designer file name suffix. </param>
    public EditorFormDesignerDataSource(
        string userCodeFileName,
        System.Func<string, IFormDesignerTextSource> openTextSourceFunc,
        IEnumerable<DesignerAssemblyResources> assemblyResources = null,
        string designerFileNameSuffix = ".Designer")
    {
        // Only the file name is checked; a null openTextSourceFunc fails at its first call below.
        Check.NonNullOrEmpty(userCodeFileName, nameof(userCodeFileName));

        string designerFileName, defaultResourceFileName, designedClassFullName;
        // The designer file name, default resource file name and class full name are all derived
        // from the user code file name. The two empty strings are passed through as given.
        FormFilesUtility.GetDesignerSourceParameters(
            userCodeFileName,
            string.Empty,
            string.Empty,
            out designerFileName,
            out defaultResourceFileName,
            out designedClassFullName,
            designerFileNameSuffix);

        // The user code and designer text sources are opened before any field is set, so a failure
        // here leaves no half-built instance behind.
        UserCodeTextSource = openTextSourceFunc(userCodeFileName);
        DesignerTextSource = openTextSourceFunc(designerFileName);

        UserCodeFileName = userCodeFileName;
        this.openTextSourceFunc = openTextSourceFunc;
        DesignerFileName = designerFileName;
        DefaultResourceFileName = defaultResourceFileName;
        this.designedClassFullName = designedClassFullName;
        DesignedComponentAssembly = new DesignedComponentAssemblyFileProvider();
        // When no resources are given, they are looked up from the user code file name with the
        // same designer suffix.
        AssemblyResources = assemblyResources ??
                            FormFilesUtility.TryFindFormAssemblyResources(
                                userCodeFileName,
                                designerFileNameSuffix);
    }

    /// <summary>
    /// Occurs when a user creates resources for a new culture.
    /// </summary>
    public event System.EventHandler<ResourceCultureAddedEventArgs> ResourceCultureAdded;

    /// <summary>
    /// Gets the <see cref="DesignedComponentAssemblyFileProvider" /> instance used by the form designer.
    /// </summary>
    /// <value>
    /// An instance of <see cref="DesignedComponentAssemblyFileProvider" /> class containing data about
    /// the location of the assembly file containing the designed component class.
    /// </value>
    public DesignedComponentAssemblyFileProvider DesignedComponentAssembly { get; }

    /// <inheritdoc />
    IDesignedComponentAssemblyProvider IFormDesignerDataSource.DesignedComponentAssembly => this
        .DesignedComponentAssembly;

    /// <inheritdoc />
    public string DesignedClassFullName => this.designedClassFullName;

    /// <inheritdoc />
    public string DesignerFileName { get; private set; }

    /// <inheritdoc />
    public IFormDesignerTextSource DesignerTextSource { get; private set; }

    /// <inheritdoc />
    public string DefaultResourceFileName { get; private set; }

    /// <summary>
    /// Gets the file name of the resource file corresponding to the current culture
    /// for the component being edited in the data source.
    /// </summary>
    [System.Obsolete("Use DefaultResourceFileName instead.")]
    public string ResourceFileName => this.DefaultResourceFileName;

    /// <summary>
    /// Gets a collection of file names of all resource files belonging to the component
    /// being edited by the data source.
    /// </summary>
    /// <value> A collection of file names of resource files. </value>
    public IEnumerable<string> ResourceFileNames
    {
        get
        {
            // The default file name is always listed first, even if its text source has never been
            // opened.
            yield return DefaultResourceFileName;
            // Only cultures already opened are listed. The invariant culture is skipped, since its
            // file is the default file listed above.
            foreach (Tuple<CultureInfo, IFormDesignerTextSource> item in this.ResourceTextSources)
            {
                if (CultureInfo.InvariantCulture.Equals(item.Item1))
                {
                    continue;
                }

                yield return FormFilesUtility.GetResourceFileName(
                    DefaultResourceFileName,
                    item.Item1);
            }
        }
    }

    /// <inheritdoc />
    public IFormDesignerTextSource DefaultResourceTextSource
    {
        get { return GetResourceTextSource(CultureInfo.InvariantCulture); }
    }

    /// <summary>
    /// Gets the text source containing the contents of the resource file associated with the
    /// current data source, assuming the InvariantCulture culture is the preferred
    /// culture for UI resources.
    /// </summary>
    [System.Obsolete("Use DefaultResourceTextSource instead.")]
    public IFormDesignerTextSource ResourceTextSource => this.DefaultResourceTextSource;

    /// <inheritdoc />
    public IEnumerable<Tuple<CultureInfo, IFormDesignerTextSource>> ResourceTextSources
    {
        get
        {
            // Yields a fresh projection on every enumeration. Adding a culture while a caller is
            // enumerating changes the dictionary under the enumeration and makes it throw.
            return this.resourceTextSources.Select(x => Tuple.Create(x.Key, x.Value));
        }
    }

    /// <inheritdoc />
    public string UserCodeFileName { get; private set; }

    /// <inheritdoc />
    public IFormDesignerTextSource UserCodeTextSource { get; private set; }

    /// <inheritdoc />
    public IEnumerable<DesignerAssemblyResources> AssemblyResources { get; private set; }

    /// <inheritdoc />
    public bool IsModified { get; private set; }

    /// <inheritdoc />
    public string GetResourceFileName(CultureInfo cultureInfo)
    {
        return FormFilesUtility.GetResourceFileName(
            this.DefaultResourceFileName,
            cultureInfo);
    }

    /// <inheritdoc />
    public IFormDesignerTextSource GetResourceTextSource(
        CultureInfo cultureInfo)
    {
        IFormDesignerTextSource textSource;
        // The first request for a culture creates the file on disk if it is missing or empty. It
        // then opens and caches the file, so later calls reuse the same text source.
        if (!this.resourceTextSources.TryGetValue(cultureInfo, out textSource))
        {
            string resourceFileName = GetResourceFileName(cultureInfo);
            CreateResourceFileIfNeeded(resourceFileName);
            textSource = this.openTextSourceFunc(resourceFileName);
            this.resourceTextSources.Add(cultureInfo, textSource);
        }

        return textSource;
    }

    /// <inheritdoc />
    public void Save()
    {
        // Files are written in the order designer, user code, resources. If a write throws,
        // IsModified stays as it was, even though earlier files were already saved.
        DesignerTextSource.SaveFile(DesignerFileName);

        UserCodeTextSource.SaveFile(UserCodeFileName);

        foreach (
            Tuple<CultureInfo, IFormDesignerTextSource> item in this.ResourceTextSources)
        {
            // Each file name is computed again from the culture rather than stored, so it always
            // matches GetResourceFileName.
            item.Item2.SaveFile(GetResourceFileName(item.Item1));
        }

        // All files are saved, so nothing is left unsaved.
        IsModified = false;
    }

    /// <inheritdoc />
    public void InsertTextIntoUserCode(
        FormDesignerTextSourceOperations.TextInsertionOperation[] operations)
    {
        Check.NonNull(operations, nameof(operations));

        // Only the user code text source is changed here; nothing reaches disk until Save.
        UserCodeTextSource.InsertText(operations);
        IsModified = true;
    }

    /// <inheritdoc />
    public Stream OpenDesignerStream(StreamAccessMode mode)
    {
        if (mode == StreamAccessMode.Write)
        {
            // Opening for write marks the data source modified even if nothing is ever written to
            // the stream.
            IsModified = true;
        }

        return OpenStream(DesignerTextSource, mode);
    }

    /// <inheritdoc />
    public Stream OpenResourceStream(StreamAccessMode mode, CultureInfo cultureInfo)
    {
        if (mode == StreamAccessMode.Write)
        {
            IsModified = true;
        }

        string resourceFileName = GetResourceFileName(cultureInfo);

        // This check must run before GetResourceTextSource, because that call writes the empty
        // template and the file would then look as if it had content.
        bool resourceFileExists = System.IO.File.Exists(resourceFileName);

        // The resource file counts only if it exists and is not empty.
        bool resourceFileHasContent = resourceFileExists &&
                                      new FileInfo(resourceFileName).Length > 0;

        // A culture-specific read with no content of its own falls back to the invariant
        // resources. No file is created for the requested culture in this case.
        if (mode == StreamAccessMode.Read &&
            cultureInfo != CultureInfo.InvariantCulture &&
            !resourceFileHasContent)
        {
            return OpenResourceStream(mode, CultureInfo.InvariantCulture);
        }

        // This is computed before the stream is opened because opening creates the file, so the
        // state before creation is needed to tell whether the culture is new.
        bool resourceCultureAdded = mode == StreamAccessMode.Write &&
                                    cultureInfo != CultureInfo.InvariantCulture &&
                                    !resourceFileHasContent;

        System.IO.Stream resultStream = OpenStream(
            GetResourceTextSource(cultureInfo),
            mode);

        if (resourceCultureAdded)
        {
            // The event is raised after the stream exists, so handlers see a file that has already
            // been created on disk.
            OnResourceCultureAdded(cultureInfo, resourceFileName);
        }

        return resultStream;
    }

    /// <inheritdoc />
    public Stream OpenUserCodeStreamForReading()
    {
        return OpenStream(UserCodeTextSource, StreamAccessMode.Read);
    }

    /// <inheritdoc />
    public void ReplaceTextInDesignerCode(
        FormDesignerTextSourceOperations.TextReplacementOperation[] operations)
    {
        Check.NonNull(operations, nameof(operations));

        DesignerTextSource.ReplaceText(operations);
        IsModified = true;
    }

    /// <summary>
    /// Both a missing file and a zero-length file are replaced with the empty template. A non-empty
    /// file is never overwritten.
    /// </summary>
    private static void CreateResourceFileIfNeeded(string resourceFileName)
    {
        if (!System.IO.File.Exists(resourceFileName) ||
            new FileInfo(resourceFileName).Length == 0)
        {
            using (
                StreamWriter writer = System.IO.File.CreateText(resourceFileName))
            {
                writer.Write(Resources.EmptyResxTemplate);
            }
        }
    }

    private void OnResourceCultureAdded(
        CultureInfo cultureInfo,
        string resourceFileName)
    {
        // Without subscribers, adding a culture raises nothing and is otherwise silent.
        if (ResourceCultureAdded != null)
        {
            ResourceCultureAdded(
                this,
                new ResourceCultureAddedEventArgs(cultureInfo, resourceFileName));
        }
    }

    private Stream OpenStream(IFormDesignerTextSource source, StreamAccessMode mode)
    {
        switch (mode)
        {
            case StreamAccessMode.Read:
                // A read gives a snapshot of the current text encoded as UTF-8. Later edits to the
                // source do not show up in that stream.
                return new System.IO.MemoryStream(
                    Encoding.UTF8.GetBytes(source.Text));
            case StreamAccessMode.Write:
                // A write goes through a TextSourceStream over the text source, not to disk. Save
                // writes the file.
                return new TextSourceStream(source);
            default:
                // Any mode other than Read or Write throws.
                throw Check.GetEnumValueNotSupportedException(mode);
        }
    }
}
}

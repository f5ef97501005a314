using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Veldevik.Common;
using Veldevik.FormDesigner.WinForms.Properties;

namespace Veldevik.FormDesigner.WinForms;

/// <summary>
/// Represents an implementation of <see cref="IFormDesignerDataSource"/>, which reads from and writes files directly using an <see cref="Func{TResult}"/> to
/// open an <see cref="IFormDesignerTextSource"/> instance.
/// </summary>
public class EditorFormDesignerDataSource : IFormDesignerDataSource
{
    private readonly Func<string, IFormDesignerTextSource> openTextSourceFunc;

    private string designedClassFullName;

    private Dictionary<CultureInfo, IFormDesignerTextSource> resourceTextSources =
        new Dictionary<CultureInfo, IFormDesignerTextSource>();

    /// <summary>
    /// Initializes a new instance of the <see cref="EditorFormDesignerDataSource"/> class.
    /// </summary>
    /// <param name="userCodeFileName">The path to the user code file.</param>
    /// <param name="openTextSourceFunc">The function to open an <see cref="IFormDesignerTextSource"/>.</param>
    /// <param name="assemblyResources">The user-supplied assembly resources to watch for changes.</param>
    /// <param name="designerFileNameSuffix">The suffix that is appended after the file name and before the dot
    /// and the extension of file in which generated code of form will be saved. Default value is ".Designer".</param>
    public EditorFormDesignerDataSource(
        string userCodeFileName, Func<string, IFormDesignerTextSource> openTextSourceFunc,
        IEnumerable<DesignerAssemblyResources> assemblyResources = null, string designerFileNameSuffix = ".Designer")
    {
        // Only the file name is checked here; openTextSourceFunc is invoked below without a null
        // check, so a null delegate fails on first use rather than at this guard.
        Check.NonNullOrEmpty(userCodeFileName, nameof(userCodeFileName));

        // Only file names and the class name are derived here; namespace and class name are empty,
        // so an existing file's class name is read from it.
        FormFilesUtility.GetDesignerSourceParameters(
            userCodeFileName,
            string.Empty,
            string.Empty,
            out var designerFileName,
            out var resourceFileName,
            out var designedClassFullName,
            designerFileNameSuffix);

        // Both text sources are opened eagerly, so the delegate must accept a path to a designer
        // file that may not exist yet.
        UserCodeTextSource = openTextSourceFunc.Invoke(userCodeFileName);
        DesignerTextSource = openTextSourceFunc.Invoke(designerFileName);

        UserCodeFileName = userCodeFileName;
        this.openTextSourceFunc = openTextSourceFunc;

        // ReSharper disable once VirtualMemberCallInConstructor
        DesignerFileName = designerFileName;

        // ReSharper disable once VirtualMemberCallInConstructor
        DefaultResourceFileName = resourceFileName;

        this.designedClassFullName = designedClassFullName;

        // Each data source gets its own assembly provider; it is not shared across instances.
        DesignedComponentAssembly = new DesignedComponentAssemblyFileProvider();

        // Use provided assembly resources or attempt to automatically find them
        AssemblyResources = assemblyResources ?? FormFilesUtility.TryFindFormAssemblyResources(userCodeFileName, designerFileNameSuffix);
    }

    /// <inheritdoc/>
    public event EventHandler<ResourceCultureAddedEventArgs> ResourceCultureAdded;

    /// <summary>
    /// Gets the designed component assembly file provider.
    /// </summary>
    public DesignedComponentAssemblyFileProvider DesignedComponentAssembly { get; }

    /// <inheritdoc/>
    IDesignedComponentAssemblyProvider IFormDesignerDataSource.DesignedComponentAssembly => DesignedComponentAssembly;

    /// <inheritdoc/>
    public string DesignedClassFullName => designedClassFullName;

    /// <inheritdoc/>
    public string DesignerFileName { get; private set; }

    /// <inheritdoc/>
    public IFormDesignerTextSource DesignerTextSource { get; private set; }

    /// <inheritdoc/>
    public string DefaultResourceFileName { get; private set; }

    /// <inheritdoc/>
#pragma warning disable 809
    [Obsolete("Use DefaultResourceFileName instead.")]
    public string ResourceFileName => DefaultResourceFileName;
#pragma warning restore 809

    /// <inheritdoc/>
    public IEnumerable<string> ResourceFileNames
    {
        // Yields one name per culture already opened through GetResourceTextSource, not per file
        // on disk, so the result is empty until a resource is first requested.
        get
        {
            foreach ((var culture, var textSource) in ResourceTextSources)
            {
                yield return GetResourceFileName(culture);
            }
        }
    }

    /// <inheritdoc/>
    public IFormDesignerTextSource DefaultResourceTextSource => GetResourceTextSource(CultureInfo.InvariantCulture);

    /// <inheritdoc/>
#pragma warning disable 809
    [Obsolete("Use DefaultResourceTextSource instead.")]
    public IFormDesignerTextSource ResourceTextSource => DefaultResourceTextSource;
#pragma warning restore 809

    /// <inheritdoc/>
    public IEnumerable<Tuple<CultureInfo, IFormDesignerTextSource>> ResourceTextSources =>
        resourceTextSources
            .Select(x => Tuple.Create(x.Key, x.Value));

    /// <inheritdoc/>
    public bool SupportsCultureResources { get; } = true;

    /// <inheritdoc/>
    public string UserCodeFileName { get; private set; }

    /// <inheritdoc/>
    public IFormDesignerTextSource UserCodeTextSource { get; private set; }

    /// <inheritdoc/>
    public IEnumerable<DesignerAssemblyResources> AssemblyResources { get; private set; }

    /// <summary>
    /// Gets a value indicating whether this instance has modifications to be saved.
    /// </summary>
    /// <value><see langword="true"/> if this instance has modifications to be saved; otherwise, <see langword="false"/>.</value>
    public bool IsModified { get; private set; }

    /// <inheritdoc/>
    public Language UserCodeLanguage => null;

    /// <inheritdoc/>
    public string GetResourceFileName(CultureInfo cultureInfo)
    {
        // Every culture's file name is derived from the default resource file name, so all culture
        // files sit beside it.
        return FormFilesUtility.GetResourceFileName(DefaultResourceFileName, cultureInfo);
    }

    /// <inheritdoc/>
    public IFormDesignerTextSource GetResourceTextSource(CultureInfo cultureInfo)
    {
        // Text sources are cached per culture, so a culture's file is created and opened at most
        // once per instance; later calls return the same source even if the file changes on disk.
        if (!resourceTextSources.TryGetValue(cultureInfo, out var textSource))
        {
            var resourceFileName = GetResourceFileName(cultureInfo);
            // The file is written before the delegate opens it, so the delegate always sees an
            // existing file with a valid resource template.
            CreateResourceFileIfNeeded(resourceFileName);

            textSource = openTextSourceFunc.Invoke(resourceFileName);

            resourceTextSources.Add(cultureInfo, textSource);
        }

        return textSource;
    }

    /// <summary>
    /// Saves the modifications.
    /// </summary>
    public void Save()
    {
        // Saves every file regardless of IsModified; IsModified is cleared only after all saves
        // succeed, so an exception leaves it set.
        DesignerTextSource.SaveFile(DesignerFileName);
        UserCodeTextSource.SaveFile(UserCodeFileName);

        // Only cultures opened in this session are saved; culture files never requested are left
        // untouched.
        foreach (var textSourceTuple in ResourceTextSources)
        {
            textSourceTuple.Item2.SaveFile(GetResourceFileName(textSourceTuple.Item1));
        }

        IsModified = false;
    }

    /// <inheritdoc/>
    public void InsertTextIntoUserCode(FormDesignerTextSourceOperations.TextInsertionOperation[] operations)
    {
        Check.NonNull(operations, nameof(operations));

        UserCodeTextSource.InsertText(operations);
        IsModified = true;
    }

    /// <inheritdoc/>
    public Stream OpenDesignerStream(StreamAccessMode mode)
    {
        // Opening a write stream counts as a modification even if nothing is written to it.
        if (mode == StreamAccessMode.Write)
        {
            IsModified = true;
        }

        return OpenStream(DesignerTextSource, mode);
    }

    /// <inheritdoc/>
    public Stream OpenResourceStream(StreamAccessMode mode, CultureInfo cultureInfo)
    {
        if (mode == StreamAccessMode.Write)
        {
            IsModified = true;
        }

        var resourceFileName = GetResourceFileName(cultureInfo);
        // An empty file is treated as missing, matching CreateResourceFileIfNeeded, which rewrites
        // zero-length files with the template.
        var resourceFileExists = File.Exists(resourceFileName) && new FileInfo(resourceFileName).Length > 0;

        // Reading a culture with no resources falls back to the invariant resources instead of
        // creating an empty culture file; the recursion ends because the invariant culture skips
        // this branch.
        if (mode == StreamAccessMode.Read && cultureInfo != CultureInfo.InvariantCulture && !resourceFileExists)
        {
            return OpenResourceStream(mode, CultureInfo.InvariantCulture);
        }

        // Whether the culture is new must be decided before GetResourceTextSource, because that
        // call creates the file and would make it look as though it already existed.
        var raiseCultureAdded =
            mode == StreamAccessMode.Write &&
            cultureInfo != CultureInfo.InvariantCulture && !resourceFileExists;

        var stream = OpenStream(GetResourceTextSource(cultureInfo), mode);

        // The event is raised only after the stream is open, so handlers see the newly created
        // file on disk.
        if (raiseCultureAdded)
        {
            OnResourceCultureAdded(cultureInfo, resourceFileName);
        }

        return stream;
    }

    /// <inheritdoc/>
    public Stream OpenUserCodeStreamForReading()
    {
        return OpenStream(UserCodeTextSource, StreamAccessMode.Read);
    }

    /// <inheritdoc/>
    public void ReplaceTextInDesignerCode(FormDesignerTextSourceOperations.TextReplacementOperation[] operations)
    {
        Check.NonNull(operations, nameof(operations));

        DesignerTextSource.ReplaceText(operations);
        IsModified = true;
    }

    private static void CreateResourceFileIfNeeded(string resourceFileName)
    {
        // A zero-length file is overwritten as well, since an empty file is not a valid resource
        // document.
        if (!File.Exists(resourceFileName) || new FileInfo(resourceFileName).Length == 0)
        {
            using (var writer = File.CreateText(resourceFileName))
            {
                writer.Write(Resources.EmptyResxTemplate);
            }
        }
    }

    private void OnResourceCultureAdded(CultureInfo cultureInfo, string resourceFileName)
    {
        ResourceCultureAdded?.Invoke(this, new ResourceCultureAddedEventArgs(cultureInfo, resourceFileName));
    }

    /// <summary>
    /// Read streams are UTF-8 snapshots of the current text, so later edits do not show up in them;
    /// write streams go back to the text source.
    /// </summary>
    private Stream OpenStream(IFormDesignerTextSource source, StreamAccessMode mode)
    {
        switch (mode)
        {
            case StreamAccessMode.Read:
                return new MemoryStream(Encoding.UTF8.GetBytes(source.Text));
            case StreamAccessMode.Write:
                return new TextSourceStream(source);
            default:
                throw Check.GetEnumValueNotSupportedException(mode);
        }
    }
}

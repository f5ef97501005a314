namespace Veldevik.FormDesigner.WinForms
{
/// <summary>
/// Represents resources of designer assembly.
/// </summary>
public class DesignerAssemblyResources
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DesignerAssemblyResources"/> class with the specified parameters.
    /// </summary>
    /// <param name="resXFilePath">The path to the file containing the form resources.</param>
    /// <param name="codeFilePath">The path to the file containing the form code.</param>
    /// <param name="fullClassName">The full name of the form.</param>
    /// <param name="baseDirectoryPath">The directory containing the specified files.</param>
    /// <param name="assemblyRootNamespace">The default namespace for all assembly pages.</param>
    public DesignerAssemblyResources(
        string resXFilePath,
        string codeFilePath,
        string fullClassName,
        string baseDirectoryPath,
        string assemblyRootNamespace)
    {
        ResXFilePath = resXFilePath;
        CodeFilePath = codeFilePath;
        FullClassName = fullClassName;
        BaseDirectoryPath = baseDirectoryPath;
        AssemblyRootNamespace = assemblyRootNamespace;
    }

    /// <summary>
    /// Gets the default namespace for all pages of assembly.
    /// </summary>
    public string AssemblyRootNamespace
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the directory containing <see cref="CodeFilePath"/> and <see cref="ResXFilePath"/>.
    /// </summary>
    public string BaseDirectoryPath
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the path to the file containing the form code.
    /// </summary>
    public string CodeFilePath
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the full name of the form.
    /// </summary>
    public string FullClassName
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the path to the file containing the form resources.
    /// </summary>
    public string ResXFilePath
    {
        get;
        private set;
    }

    /// <summary>
    /// Creates a new instance of the <see cref="DesignerAssemblyResources"/> class with the parameters
    /// determined from the specified path to the form resources file.
    /// </summary>
    /// <param name="resXFilePath"> The path to the file containing the form resources. </param>
    /// <param name="language"> The language of the form. </param>
    /// <param name="assemblyRootNamespace"> The default namespace for all assembly pages. </param>
    /// <param name="designerFileNameSuffix"> Designer file name suffix. </param>
    /// <returns>
    /// An instance of the <see cref="DesignerAssemblyResources" /> class created.
    /// </returns>
    public static DesignerAssemblyResources FromResXFilePath(
        string resXFilePath,
        Language language,
        string assemblyRootNamespace,
        string designerFileNameSuffix = ".Designer")
    {
        // Every field is derived from the resource file path, the language and the suffix.
        return FormFilesUtility.GetDesignerAssemblyResources(
            resXFilePath,
            language,
            assemblyRootNamespace,
            designerFileNameSuffix);
    }
}
}

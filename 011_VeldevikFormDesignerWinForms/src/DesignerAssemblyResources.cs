using System.Reflection;
using System.Resources;

namespace Veldevik.FormDesigner.WinForms;

/// <summary>
/// Represents form files to be watched in addition to the opened form.
/// </summary>
public class DesignerAssemblyResources
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DesignerAssemblyResources"/> class.
    /// </summary>
    /// <param name="resXFilePath">The path of the .resx file containing <see cref="Assembly"/>'s information.</param>
    /// <param name="codeFilePath">The file path containing the reference <see cref="Assembly"/>'s code, if the code is not inside the <c>.resx</c> file.</param>
    /// <param name="fullClassName">The full name of the class implementing <see cref="Assembly"/>.</param>
    /// <param name="baseDirectoryPath">The base directory path to use when searching for referenced <see cref="Assembly"/>instances.</param>
    /// <param name="assemblyRootNamespace">The assembly's root namespace.</param>
    public DesignerAssemblyResources(string resXFilePath, string codeFilePath, string fullClassName, string baseDirectoryPath, string assemblyRootNamespace)
    {
        // Values are stored as given, without validation; any argument may be null.
        ResXFilePath = resXFilePath;
        CodeFilePath = codeFilePath;
        FullClassName = fullClassName;
        BaseDirectoryPath = baseDirectoryPath;
        AssemblyRootNamespace = assemblyRootNamespace;
    }

    /// <summary>
    /// Gets an assembly's root namespace.
    /// </summary>
    public string AssemblyRootNamespace { get; private set; }

    /// <summary>
    /// Gets the base directory path to use when searching for referenced assemblies.
    /// </summary>
    public string BaseDirectoryPath { get; private set; }

    /// <summary>
    /// Gets the file path containing the code of the referenced <see cref="Assembly"/> (if the code is not
    /// inside the <c>.resx</c> file).
    /// </summary>
    public string CodeFilePath { get; private set; }

    /// <summary>
    /// Gets the full name of the class implementing a referenced <see cref="Assembly"/>.
    /// </summary>
    public string FullClassName { get; private set; }

    /// <summary>
    /// Gets the path of the <c>.resx</c> file containing the referenced <see cref="Assembly"/>'s information.
    /// </summary>
    public string ResXFilePath { get; private set; }

    /// <summary>
    /// Gets designer assembly resources from the specified <c>.resx</c> file path.
    /// </summary>
    /// <param name="resXFilePath">The <c>.resx</c> file path.</param>
    /// <param name="language">The language.</param>
    /// <param name="assemblyRootNamespace">The assembly's root namespace.</param>
    /// <param name="designerFileNameSuffix">The suffix that is appended after the file name and before the dot
    /// and the extension of file in which generated code of form will be saved. Default value is ".Designer".</param>
    public static DesignerAssemblyResources FromResXFilePath(
        string resXFilePath, Language language, string assemblyRootNamespace, string designerFileNameSuffix = ".Designer")
    {
        // The paths and class name are derived by FormFilesUtility from the resx path and the
        // suffix, using the same default suffix as the data source constructor so the file names
        // match.
        return FormFilesUtility.GetDesignerAssemblyResources(resXFilePath, language, assemblyRootNamespace, designerFileNameSuffix);
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

using Veldevik.Common;
using Veldevik.Common.DotNet.Projects;

namespace Veldevik.FormDesigner.WinForms
{
/// <summary>
/// Represents a set of attributes defining referenced assemblies.
/// </summary>
public class DesignerReferencedAssemblies
{
    /// <summary>
    /// Null or empty means FrameworkPath is computed from TargetFrameworkVersion on every read.
    /// </summary>
    private string frameworkPath;

    /// <summary>
    /// Initializes a new instance of the <see cref="DesignerReferencedAssemblies" /> class using the
    /// specified arguments.
    /// </summary>
    /// <param name="assemblyNames">Referenced assemblies names.</param>
    /// <param name="targetFramework">Target framework for referenced assemblies names.</param>
    public DesignerReferencedAssemblies(string[] assemblyNames, TargetFramework targetFramework)
        : this(null, null, null, assemblyNames)
    {
        // The chained constructor has already set LatestVersion and a null TargetFramework; this
        // sets the framework that was passed in.
        TargetFrameworkVersion = TargetNETFrameworkVersion.LatestVersion;
        TargetFramework = targetFramework;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DesignerReferencedAssemblies" /> class using the
    /// specified array of assembly names.
    /// </summary>
    /// <param name="assemblyNames">An array of names of assemblies.</param>
    public DesignerReferencedAssemblies(params string[] assemblyNames)
        : this(null, null, null, assemblyNames)
    {
        TargetFrameworkVersion = TargetNETFrameworkVersion.LatestVersion;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DesignerReferencedAssemblies" /> class using the
    /// specified collection of assembly names and search paths of custom assemblies.
    /// </summary>
    /// <param name="assemblyNames">A collection of names of assemblies.</param>
    /// <param name="targetFramework">A target framework.</param>
    public DesignerReferencedAssemblies(
        IEnumerable<string> assemblyNames,
        TargetFramework targetFramework = null)
        : this(assemblyNames.ToArray(), targetFramework)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DesignerReferencedAssemblies" /> class using the
    /// specified collection of search paths, framework path, base directory, assembly names.
    /// </summary>
    /// <param name="searchPaths">A collection of search paths of custom assemblies.</param>
    /// <param name="frameworkPath">The framework path.</param>
    /// <param name="baseDirectory">The base directory.</param>
    /// <param name="assemblyNames">A collection of names of assemblies.</param>
    public DesignerReferencedAssemblies(
        IEnumerable<string> searchPaths,
        string frameworkPath,
        string baseDirectory,
        params string[] assemblyNames)
        : this(
            searchPaths,
            frameworkPath,
            baseDirectory,
            assemblyNames,
            TargetNETFrameworkVersion.LatestVersion,
            null)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DesignerReferencedAssemblies" /> class using the
    /// specified collection of search paths, framework path and base directory, collection of assembly names
    /// and type of target .NET framework.
    /// </summary>
    /// <param name="searchPaths">A collection of search paths of custom assemblies.</param>
    /// <param name="frameworkPath">The framework path.</param>
    /// <param name="baseDirectory">The base directory.</param>
    /// <param name="assemblyNames">A collection of names of assemblies.</param>
    /// <param name="targetFrameworkVersion">Type of target .NET framework.</param>
    /// <param name="targetFramework">The target framework.</param>
    public DesignerReferencedAssemblies(
        IEnumerable<string> searchPaths,
        string frameworkPath,
        string baseDirectory,
        IEnumerable<string> assemblyNames,
        TargetNETFrameworkVersion targetFrameworkVersion,
        TargetFramework targetFramework)
    {
        // Null collections become empty, so the Add methods can always concatenate onto them.
        AssemblyNames = assemblyNames ?? Enumerable.Empty<string>();
        SearchPaths = searchPaths ?? Enumerable.Empty<string>();
        FrameworkPath = frameworkPath;
        BaseDirectory = baseDirectory;
        TargetFrameworkVersion = targetFrameworkVersion;
        TargetFramework = targetFramework;
    }

    /// <summary>
    /// Default <see cref="DesignerReferencedAssemblies" /> instance for C# code.
    /// </summary>
    public static DesignerReferencedAssemblies DefaultForCSharp =
        new DesignerReferencedAssemblies(
            "mscorlib",
            "System",
            "System.Windows.Forms",
            "System.Drawing",
            "System.Data",
            "System.Xml");

    /// <summary>
    /// Default <see cref="DesignerReferencedAssemblies" /> instance for VB code.
    /// </summary>
    public static DesignerReferencedAssemblies DefaultForVisualBasic =
        new DesignerReferencedAssemblies(
            "mscorlib",
            "System",
            "System.Windows.Forms",
            "System.Drawing",
            "System.Data",
            "System.Xml",
            "Microsoft.VisualBasic");

    /// <summary>
    /// Default <see cref="DesignerReferencedAssemblies" /> instance for TypeScript code.
    /// </summary>
    public static DesignerReferencedAssemblies DefaultForTypeScript =
        new DesignerReferencedAssemblies(
            "mscorlib",
            "System",
            "System.Windows.Forms",
            "System.Drawing",
            "System.Data",
            "System.Xml");

    /// <summary>
    /// Default <see cref="DesignerReferencedAssemblies" /> instance for Python code.
    /// </summary>
    public static DesignerReferencedAssemblies DefaultForPython =
        new DesignerReferencedAssemblies(
            "mscorlib",
            "System",
            "System.Windows.Forms",
            "System.Drawing",
            "System.Data",
            "System.Xml");

    /// <summary>
    /// Default <see cref="DesignerReferencedAssemblies" /> instance for IronPython code.
    /// </summary>
    public static DesignerReferencedAssemblies DefaultForIronPython =
        new DesignerReferencedAssemblies(
            "mscorlib",
            "System",
            "System.Windows.Forms",
            "System.Drawing",
            "System.Data",
            "System.Xml");

    /// <summary>
    /// Gets the collection of names of assemblies.
    /// </summary>
    /// <value> A collection of names of assemblies. </value>
    public IEnumerable<string> AssemblyNames
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the base directory.
    /// </summary>
    public string BaseDirectory
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the collection of search paths of custom assemblies.
    /// </summary>
    public IEnumerable<string> SearchPaths
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets or sets the type of target .NET framework.
    /// </summary>
    public TargetNETFrameworkVersion TargetFrameworkVersion { get; set; }

    /// <summary>
    /// Gets or sets the target framework.
    /// </summary>
    public TargetFramework TargetFramework { get; set; }

    /// <summary>
    /// Gets Framework path based on the specified or default types of the target .NET framework.
    /// </summary>
    /// <value>A framework path.</value>
    public string FrameworkPath
    {
        get
        {
            if (!string.IsNullOrEmpty(this.frameworkPath))
            {
                return this.frameworkPath;
            }

            // The path is worked out fresh on each read, so changing TargetFrameworkVersion later
            // changes the result.
            return AssemblyReferenceResolver.GetPathToDotNetFrameworkReferenceAssemblies(
                TargetFrameworkVersion);
        }

        private set => this.frameworkPath = value;
    }

    /// <summary>
    /// Returns an instance of the <see cref="DesignerReferencedAssemblies" /> class based on the current one
    /// with the specified collection of assemblies' names.
    /// </summary>
    /// <param name="assemblyNames">A new collection of names of assemblies.</param>
    /// <returns>
    /// A new instance of the <see cref="DesignerReferencedAssemblies" /> class with the specified collection of
    /// assemblies' names.
    /// </returns>
    public DesignerReferencedAssemblies WithAssemblyNames(
        IEnumerable<string> assemblyNames)
    {
        // The stored framework path is passed on, so when no explicit path was given the copy
        // still derives its FrameworkPath from its own TargetFrameworkVersion.
        return new DesignerReferencedAssemblies(
            SearchPaths,
            this.frameworkPath,
            BaseDirectory,
            assemblyNames,
            TargetFrameworkVersion,
            TargetFramework);
    }

    /// <summary>
    /// Returns an instance of the <see cref="DesignerReferencedAssemblies" /> class based on the current
    /// instance with an added collection of assembly names.
    /// </summary>
    /// <param name="assemblyNames">A collection of assemblies' names.</param>
    /// <returns>
    /// An instance of the <see cref="DesignerReferencedAssemblies" /> class with an added collection of
    /// assembly names.
    /// </returns>
    public DesignerReferencedAssemblies AddAssemblyNames(
        IEnumerable<string> assemblyNames)
    {
        // Duplicates are kept; for example, adding "System" to the C# default gives two "System"
        // entries.
        return WithAssemblyNames(AssemblyNames.Concat(assemblyNames).ToArray());
    }

    /// <summary>
    /// Returns an instance of the <see cref="DesignerReferencedAssemblies" /> class based on the current
    /// instance with an added assembly name.
    /// </summary>
    /// <param name="assemblyName">The name of the assembly to add.</param>
    /// <returns>
    /// An instance of the <see cref="DesignerReferencedAssemblies" /> class with an added assembly name.
    /// </returns>
    public DesignerReferencedAssemblies AddAssemblyName(string assemblyName)
    {
        return AddAssemblyNames(new[] { assemblyName });
    }

    /// <summary>
    /// Returns an instance of the <see cref="DesignerReferencedAssemblies" /> class based on the current
    /// one with the specified collection of search paths of custom assemblies.
    /// </summary>
    /// <param name="searchPaths">A new collection of search paths of custom assemblies.</param>
    /// <returns>
    /// A new instance of the <see cref="DesignerReferencedAssemblies" /> class with the specified collection of
    /// search paths of custom assemblies.
    /// </returns>
    public DesignerReferencedAssemblies WithSearchPaths(
        IEnumerable<string> searchPaths)
    {
        // As with WithAssemblyNames, the stored framework path is passed on to the copy.
        return new DesignerReferencedAssemblies(
            searchPaths,
            this.frameworkPath,
            BaseDirectory,
            AssemblyNames,
            TargetFrameworkVersion,
            TargetFramework);
    }

    /// <summary>
    /// Returns an instance of the <see cref="DesignerReferencedAssemblies" /> class based on the current
    /// instance with an added collection of search paths of custom assemblies.
    /// </summary>
    /// <param name="searchPaths">A collection of search paths of custom assemblies.</param>
    /// <returns>
    /// An instance of the <see cref="DesignerReferencedAssemblies" /> class with an added collection
    /// of search paths of custom assemblies.
    /// </returns>
    public DesignerReferencedAssemblies AddSearchPaths(
        IEnumerable<string> searchPaths)
    {
        // ToArray takes a snapshot, so later changes to the source collections do not reach the
        // new instance.
        return WithSearchPaths(
            SearchPaths.Concat(searchPaths).ToArray());
    }

    /// <summary>
    /// Returns an instance of the <see cref="DesignerReferencedAssemblies" /> class based on the current
    /// instance with an added search path of custom assembly.
    /// </summary>
    /// <param name="searchPath">The search path of custom assembly to add.</param>
    /// <returns>
    /// An instance of the <see cref="DesignerReferencedAssemblies" /> class with an added search path of
    /// custom assembly.
    /// </returns>
    public DesignerReferencedAssemblies AddSearchPath(string searchPath)
    {
        return AddSearchPaths(new[] { searchPath });
    }
}
}

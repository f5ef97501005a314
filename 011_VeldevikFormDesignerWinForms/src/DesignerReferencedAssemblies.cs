using System.Collections.Generic;
using System.Linq;

using Veldevik.Common;
using Veldevik.Common.Projects.DotNet;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// Useful class to set up the referenced assemblies which are used as
    /// the default search paths for resolving the designer's types.
    /// </summary>
	public class DesignerReferencedAssemblies
    {
        /// <summary>
        /// Backing field for FrameworkPath. A null or empty value means "derive from
        /// TargetFrameworkVersion".
        /// </summary>
        string frameworkPath;

        /// <summary>
        /// Initializes a new instance of the DesignerReferencedAssemblies class.
        /// </summary>
        /// <param name="assemblyNames">
        /// An array of the assembly names which should be searched by the resolver.
        /// </param>
        /// <param name="targetFramework">
        /// The target framework the resolving is delegated to.
        /// </param>
        public DesignerReferencedAssemblies(string[] assemblyNames, TargetFramework targetFramework)
            : this(null, null, null, assemblyNames)
        {
            // The chained constructor passes a null TargetFramework, so the argument must be
            // assigned here after the chain has run.
            TargetFrameworkVersion = TargetNETFrameworkVersion.Latest;
            // When this is not null, resolving is delegated to it, as the property documentation
            // states.
            TargetFramework = targetFramework;
        }

        /// <summary>
        /// Initializes a new instance of the DesignerReferencedAssemblies class.
        /// </summary>
        /// <param name="assemblyNames">
        /// An array of the assembly names which should be searched by the resolver.
        /// </param>
        public DesignerReferencedAssemblies(params string[] assemblyNames)
            : this(null, null, null, assemblyNames)
        {
            // A call with no arguments, or with an explicit null array, ends up with an empty
            // AssemblyNames because of the coalescing in the main constructor.
            TargetFrameworkVersion = TargetNETFrameworkVersion.Latest;
        }

        /// <summary>
        /// Initializes a new instance of the DesignerReferencedAssemblies class.
        /// </summary>
        /// <param name="assemblyNames">
        /// An array of the assembly names which should be searched by the resolver.
        /// </param>
        /// <param name="targetFramework">
        /// The target framework the resolving is delegated to.
        /// </param>
        public DesignerReferencedAssemblies(IEnumerable<string> assemblyNames,
            TargetFramework targetFramework = null)
            : this(assemblyNames.ToArray(), targetFramework)
        {
        }

        /// <summary>
        /// Initializes a new instance of the DesignerReferencedAssemblies class.
        /// </summary>
        /// <param name="searchPaths">
        /// A list of directory paths where shall be search for the assemblies.
        /// </param>
        /// <param name="frameworkPath">
        /// The path to the platform directory.
        /// </param>
        /// <param name="baseDirectory">
        /// The path to the directory where the program read or save files.
        /// </param>
        /// <param name="assemblyNames">
        /// An array of the assembly names which should be searched by the resolver.
        /// </param>
        public DesignerReferencedAssemblies(IEnumerable<string> searchPaths, string frameworkPath, string baseDirectory,
            params string[] assemblyNames)
            : this(searchPaths, frameworkPath, baseDirectory, assemblyNames, TargetNETFrameworkVersion.Latest, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the DesignerReferencedAssemblies class.
        /// </summary>
        /// <param name="searchPaths">
        /// A list of directory paths where shall be search for the assemblies.
        /// </param>
        /// <param name="frameworkPath">
        /// The path to the platform directory.
        /// </param>
        /// <param name="baseDirectory">
        /// The path to the directory where the program read or save files.
        /// </param>
        /// <param name="assemblyNames">
        /// An array of the assembly names which should be searched by the resolver.
        /// </param>
        /// <param name="targetFrameworkVersion">
        /// The target .NET Framework version.
        /// </param>
        /// <param name="targetFramework">
        /// The target framework the resolving is delegated to.
        /// </param>
        public DesignerReferencedAssemblies(IEnumerable<string> searchPaths, string frameworkPath, string baseDirectory,
            IEnumerable<string> assemblyNames, TargetNETFrameworkVersion targetFrameworkVersion,
            TargetFramework targetFramework)
        {
            // Null is replaced by an empty sequence so that AddAssemblyNames and AddSearchPaths
            // can always call Concat on the stored value. The enumerable is stored as given, not
            // copied.
            AssemblyNames = assemblyNames ?? Enumerable.Empty<string>();
            // Null becomes empty for the same reason as AssemblyNames. The order of the paths is
            // kept as supplied.
            SearchPaths = searchPaths ?? Enumerable.Empty<string>();
            // The raw value, which may be null or empty, goes into the backing field. The getter
            // decides the fallback when the property is read.
            FrameworkPath = frameworkPath;
            // BaseDirectory has no fallback and may stay null.
            BaseDirectory = baseDirectory;
            // This is the version FrameworkPath uses when no explicit framework path is stored.
            TargetFrameworkVersion = targetFrameworkVersion;
            TargetFramework = targetFramework;
        }

        /// <summary>
        /// Contains the assembly names of the start assemblies
        /// whose references should be found.
        /// </summary>
        public IEnumerable<string> AssemblyNames
        {
            // This property is read-only from outside. Callers obtain a changed list through
            // WithAssemblyNames or AddAssemblyNames, which return a new instance.
            get;
            private set;
        }

        /// <summary>
        /// Specifies the base directory to which the search paths are relative.
        /// </summary>
        public string BaseDirectory
        {
            // This property is only set by the constructor. The With and Add methods carry it over
            // unchanged.
            get;
            private set;
        }

        /// <summary>
        /// Contains the list of the search paths for the assemblies.
        /// </summary>
        public IEnumerable<string> SearchPaths
        {
            // The setter is private, so a changed list of paths always comes from a new instance
            // built by WithSearchPaths or AddSearchPaths.
            get;
            private set;
        }

        /// <summary>
        /// Specifies target .NET Framework version.
        /// </summary>
        public TargetNETFrameworkVersion TargetFrameworkVersion
        {
            get;
            // Unlike the collections, this property can be changed in place. It affects the value
            // of FrameworkPath whenever no explicit framework path was given.
            set;
        }

        /// <summary>
        /// Gets or sets target framework. If not null, the resolving
        /// of the assemblies will be delegated to it.
        /// </summary>
        public TargetFramework TargetFramework
        {
            get;
            // This property can also be changed in place. The With and Add methods copy the
            // current value into the new instance.
            set;
        }

        /// <summary>
        /// Contains the path to the .NET platform folder. This path used for resolving the
        /// platform assemblies.
        /// </summary>
        /// <value>
        /// If the path to the platform directory has null or empty value,
        /// the path to the reference assemblies of the target .NET Framework version is returned.
        /// </value>
        public string FrameworkPath
        {
            get 
            {
                // Both null and an empty string count as "not set" and fall through to the
                // target-version lookup.
                if (!string.IsNullOrEmpty(frameworkPath))
                    return frameworkPath;

                // This is evaluated on every read and is never cached. While no explicit path is
                // stored, changing TargetFrameworkVersion changes what FrameworkPath returns.
                return AssemblyReferenceResolver.GetPathToDotNetFrameworkReferenceAssemblies(TargetFrameworkVersion);
            }
            private set
            {
                // The value is stored exactly as given, with no trimming or validation.
                frameworkPath = value;
            }
        }

        /// <summary>
        /// Sets the value of AssemblyNames property.
        /// </summary>
        /// <param name="assemblyNames">
        /// A list of the subsequent assembly's names to start assemblies.
        /// </param>
        /// <returns>
        /// A new instance of the DesignerReferencedAssemblies
        /// which has the modified values of the AssemblyNames property.
        /// </returns>
        public DesignerReferencedAssemblies WithAssemblyNames(IEnumerable<string> assemblyNames)
        {
            // The stored framework path is passed on, so when no explicit path was given the
            // copy still derives its FrameworkPath from its own TargetFrameworkVersion.
            return new DesignerReferencedAssemblies(SearchPaths, frameworkPath, BaseDirectory, 
                assemblyNames, TargetFrameworkVersion, TargetFramework);
        }

        /// <summary>
        /// Adds the specified list of the subsequent assembly's names to the start assemblies.
        /// </summary>
        /// <param name="assemblyNames">
        /// A list of the subsequent assembly's names to start assemblies.
        /// </param>
        /// <returns>
        /// A new instance of the DesignerReferencedAssemblies
        /// which has the modified values of the AssemblyNames property.
        /// </returns>
        public DesignerReferencedAssemblies AddAssemblyNames(IEnumerable<string> assemblyNames)
        {
            // ToArray takes a snapshot, so the new instance does not depend on the caller's
            // enumerable changing later. AssemblyNames is never null because the constructor
            // coalesces it, but a null argument makes Concat throw ArgumentNullException.
            // Duplicates are kept, not merged.
            return WithAssemblyNames(
                AssemblyNames.Concat(assemblyNames).ToArray());
        }

        /// <summary>
        /// Adds the specified subsequent assembly's name to the start assemblies.
        /// </summary>
        /// <param name="assemblyName">
        /// Subsequent assembly's name to start assembly.
        /// </param>
        /// <returns>
        /// A new instance of the DesignerReferencedAssemblies
        /// which has the modified values of the AssemblyNames property.
        /// </returns>
        public DesignerReferencedAssemblies AddAssemblyName(string assemblyName)
        {
            // The single name is wrapped in an array and passed on as is. A null name is appended
            // like any other element, not filtered out.
            return AddAssemblyNames(new string[] { assemblyName });
        }

        /// <summary>
        /// Sets the value of the SearchPaths property.
        /// </summary>
        /// <param name="searchPaths">
        /// A list of the search paths.
        /// </param>
        /// <returns>
        /// A new instance of the DesignerReferencedAssemblies
        /// which has the modified values of the SearchPaths property.
        /// </returns>
        public DesignerReferencedAssemblies WithSearchPaths(IEnumerable<string> searchPaths)
        {
            // Same as WithAssemblyNames: the stored framework path is passed on, so the copy
            // follows later TargetFrameworkVersion changes when no explicit path was given.
            return new DesignerReferencedAssemblies(searchPaths, 
                frameworkPath, BaseDirectory, AssemblyNames, TargetFrameworkVersion, TargetFramework);
        }

        /// <summary>
        /// Adds the specified list of the search paths to the exists search paths.
        /// </summary>
        /// <param name="searchPaths">
        /// A list of the search paths.
        /// </param>
        /// <returns>
        /// A new instance of the DesignerReferencedAssemblies
        /// which has the modified values of the SearchPaths property.
        /// </returns>
        public DesignerReferencedAssemblies AddSearchPaths(IEnumerable<string> searchPaths)
        {
            // Works the same way as AddAssemblyNames: the existing paths come first and the new
            // ones follow in the given order. Duplicates are kept, and a null argument makes
            // Concat throw.
            return WithSearchPaths(
                SearchPaths.Concat(searchPaths).ToArray());
        }

        /// <summary>
        /// Adds the specified search path to the exists search paths.
        /// </summary>
        /// <param name="searchPath">
        /// A new search path.
        /// </param>
        /// <returns>
        /// A new instance of the DesignerReferencedAssemblies
        /// which has the modified values of the SearchPaths property.
        /// </returns>
        public DesignerReferencedAssemblies AddSearchPath(string searchPath)
        {
            // The single path is wrapped in an array and appended after the existing paths. A null
            // entry is kept.
            return AddSearchPaths(new string[] { searchPath });
        }

        /// <summary>
        /// Specifies default referenced assemblies for C# programs.
        /// </summary>
        public static DesignerReferencedAssemblies DefaultForCSharp
            = new DesignerReferencedAssemblies(
                "mscorlib",
                "System",
                "System.Windows.Forms",
                "System.Drawing",
                "System.Data",
                "System.Xml");

        /// <summary>
        /// Specifies default referenced assemblies for Visual Basic programs.
        /// </summary>
        public static DesignerReferencedAssemblies DefaultForVisualBasic
            = new DesignerReferencedAssemblies(
                 "mscorlib",
                 "System",
                 "System.Windows.Forms",
                 "System.Drawing",
                 "System.Data",
                 "System.Xml",
                 "Microsoft.VisualBasic");

        /// <summary>
        /// Specifies default referenced assemblies for TypeScript programs.
        /// </summary>
        public static DesignerReferencedAssemblies DefaultForTypeScript
            = new DesignerReferencedAssemblies(
                "mscorlib",
                "System",
                "System.Windows.Forms",
                "System.Drawing",
                "System.Data",
                "System.Xml");

        /// <summary>
        /// Specifies default referenced assemblies for Python programs.
        /// </summary>
        public static DesignerReferencedAssemblies DefaultForPython
            = new DesignerReferencedAssemblies(
                "mscorlib",
                "System",
                "System.Windows.Forms",
                "System.Drawing",
                "System.Data",
                "System.Xml");

        /// <summary>
        /// Specifies default referenced assemblies for IronPython programs.
        /// </summary>
        public static DesignerReferencedAssemblies DefaultForIronPython
    = new DesignerReferencedAssemblies(
        "mscorlib",
        "System",
        "System.Windows.Forms",
        "System.Drawing",
        "System.Data",
        "System.Xml");
    }
}

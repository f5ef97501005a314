using System.Collections.Generic;
using System.Linq;
using Veldevik.Common;

namespace Veldevik.FormDesigner.Wpf
{
    /// <summary>
    /// The assemblies a designed WPF form references and where they are looked up
    /// (WPF flavour of 011's DesignerReferencedAssemblies).
    /// </summary>
    public class DesignerReferencedAssemblies
    {
        string frameworkPath;

        public DesignerReferencedAssemblies(params string[] assemblyNames)
            : this(null, null, null, assemblyNames)
        {
        }

        /// <param name="searchPaths">Directories searched for the assemblies.</param>
        /// <param name="frameworkPath">The platform directory; empty means the reference assemblies folder.</param>
        /// <param name="baseDirectory">The directory relative names are resolved against.</param>
        /// <param name="assemblyNames">The assemblies whose references are resolved.</param>
        public DesignerReferencedAssemblies(IEnumerable<string> searchPaths, string frameworkPath, string baseDirectory,
            params string[] assemblyNames)
        {
            AssemblyNames = assemblyNames ?? Enumerable.Empty<string>();
            SearchPaths = searchPaths ?? Enumerable.Empty<string>();
            this.frameworkPath = frameworkPath;
            BaseDirectory = baseDirectory;
        }

        public IEnumerable<string> AssemblyNames { get; private set; }

        public string BaseDirectory { get; private set; }

        public IEnumerable<string> SearchPaths { get; private set; }

        /// <summary>
        /// The platform folder; when none was given, the .NET Framework reference assemblies folder.
        /// </summary>
        public string FrameworkPath
        {
            get
            {
                if (!string.IsNullOrEmpty(frameworkPath))
                    return frameworkPath;

                return AssemblyReferenceResolver.GetPathToDotNetFrameworkReferenceAssemblies();
            }
        }

        /// <summary>
        /// Default referenced assemblies for C# WPF programs.
        /// </summary>
        public static DesignerReferencedAssemblies DefaultForCSharp
            = new DesignerReferencedAssemblies(
                "mscorlib",
                "System",
                "System.Xml",
                "System.Xaml",
                "WindowsBase",
                "PresentationCore",
                "PresentationFramework");

        /// <summary>
        /// Default referenced assemblies for Visual Basic WPF programs.
        /// </summary>
        public static DesignerReferencedAssemblies DefaultForVisualBasic
            = new DesignerReferencedAssemblies(
                "mscorlib",
                "System",
                "System.Xml",
                "System.Xaml",
                "WindowsBase",
                "PresentationCore",
                "PresentationFramework",
                "Microsoft.VisualBasic");
    }
}

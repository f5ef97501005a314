/*
 * A project whose code runs on .NET.
 */
namespace Veldevik.Common.Projects.DotNet
{
    public abstract class DotNetProject : Projects.Project
    {
        /// <summary>Gets the assembly references (paths, names or NuGet package references).</summary>
        public System.Collections.Generic.IList<AssemblyReference> References { get; } = new System.Collections.Generic.List<AssemblyReference>();

        /// <summary>Gets the references the project gets without listing them.</summary>
        public System.Collections.Generic.IList<AssemblyReference> AutoReferences { get; } = new System.Collections.Generic.List<AssemblyReference>();

        /// <summary>Gets the references to other projects.</summary>
        public System.Collections.Generic.IList<ProjectReference> ProjectReferences { get; } = new System.Collections.Generic.List<ProjectReference>();

        /// <summary>Gets the shared frameworks referenced.</summary>
        public System.Collections.Generic.IList<FrameworkReference> FrameworkReferences { get; } = new System.Collections.Generic.List<FrameworkReference>();

        /// <summary>Gets the folders of the project (also the empty ones).</summary>
        public System.Collections.Generic.IList<string> Folders { get; } = new System.Collections.Generic.List<string>();

        /// <summary>Gets the resource files.</summary>
        public System.Collections.Generic.IList<string> Resources { get; } = new System.Collections.Generic.List<string>();

        public bool IsWpf { get; set; }

        public bool IsMaui { get; set; }

        /// <summary>The extension of the project's source files (".cs", ".vb" ...); 006 registers the files ending in it.</summary>
        public virtual string ProjectExtension => DefaultExtension;

        /// <summary>The Visual Basic MyType of the project ("WindowsForms" ...), or null.</summary>
        public string MyType { get; set; }

        /// <summary>The language version the project compiles with ("latest", "10" ...), or null.</summary>
        public string LanguageVersion { get; set; }

        /// <summary>The namespaces imported for every file (Visual Basic project imports).</summary>
        public System.Collections.Generic.IList<string> ImportedNamespaces { get; } = new System.Collections.Generic.List<string>();

        public string RootNamespace { get; set; }

        /// <summary>The framework the project targets, or null.</summary>
        public TargetFramework TargetFramework { get; set; }

        /// <summary>
        /// Reference paths relative to the project's folder made absolute where such a file exists;
        /// names and paths that resolve to nothing are given as they are.
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> TryResolveAbsolutePaths(System.Collections.Generic.IEnumerable<string> references)
        {
            string folder = string.IsNullOrEmpty(ProjectFileName) ? null : System.IO.Path.GetDirectoryName(ProjectFileName);
            foreach (var reference in references)
            {
                if (string.IsNullOrEmpty(reference) || folder == null || System.IO.Path.IsPathRooted(reference))
                {
                    yield return reference;
                    continue;
                }

                string path = System.IO.Path.GetFullPath(System.IO.Path.Combine(folder, reference));
                yield return System.IO.File.Exists(path) ? path : reference;
            }
        }

        /// <summary>A reference to an assembly.</summary>
        public class AssemblyReference
        {
            public AssemblyReference(string name, string fullName = null)
            {
                Name = name;
                FullName = fullName ?? name;
            }

            /// <summary>Short name (a NuGet reference's package name).</summary>
            public string Name { get; set; }

            /// <summary>Path or full assembly name as the project lists it.</summary>
            public string FullName { get; set; }

            /// <summary>The assembly's file where the reference names one, or null.</summary>
            public string HintPath { get; set; }

            public override string ToString() => FullName;
        }

        /// <summary>A reference to another project.</summary>
        public class ProjectReference
        {
            public string ProjectName { get; set; }

            public string ProjectPath { get; set; }
        }

        /// <summary>A shared framework and its assemblies.</summary>
        public class FrameworkReference
        {
            public string Name { get; set; }

            public System.Collections.Generic.IList<AssemblyReference> Assemblies { get; } = new System.Collections.Generic.List<AssemblyReference>();
        }
    }
}

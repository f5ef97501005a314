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

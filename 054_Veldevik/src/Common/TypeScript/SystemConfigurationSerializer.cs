using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace Veldevik.Common.TypeScript
{
    /// <summary>
    /// Host assembly.
    /// </summary>
    [DataContract]
    public class HostAssembly
    {
        /// <summary>
        /// Gets or sets assembly name.
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets assembly names.
        /// For additional namespaces
        /// </summary>
        [DataMember(Name = "names")]
        public string[] Names { get; set; }

        /// <summary>
        /// Gets or sets assembly alias.
        /// </summary>
        [DataMember(Name = "alias")]
        public string Alias { get; set; }

        /// <summary>
        /// Gets or sets additional options.
        /// </summary>
        [DataMember(Name = "options")]
        public string Options { get; set; }
    }

    /// <summary>
    /// Represents serialied project data.
    /// </summary>
    [DataContract]
    public class ProjectData
    {
        /// <summary>
        /// Gets or sets project name.
        /// </summary>
        [DataMember(Name = "name", Order = 0)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets language of the application.
        /// </summary>
        [DataMember(Name = "language", Order = 1)]
        public string Language { get; set; }

        /// <summary>
        /// Gets or sets files wich are in the project.
        /// </summary>
        [DataMember(Name = "files", Order = 5)]
        public string[] Files { get; set; }

        /// <summary>
        /// Gets or sets host assemblies.
        /// </summary>
        [DataMember(Name = "hostAssemblies", Order = 2)]
        public HostAssembly[] HostAssemblies { get; set; }

        /// <summary>
        /// Gets or sets host assemblies search paths.
        /// </summary>
        [DataMember(Name = "hostAssembliesSearchPaths", Order = 3)]
        public string[] HostAssembliesSearchPaths { get; set; }

        /// <summary>
        /// Gets or sets type definitions search paths.
        /// </summary>
        [DataMember(Name = "typeDefinitionsSearchPaths", Order = 4)]
        public string[] TypeDefinitionsSearchPaths { get; set; }
    }
}

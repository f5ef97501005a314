/*
 * Describes a project for data-contract serialization: its name, language, host assemblies, search
 * paths for assemblies and type definitions, and its file list. ProjectData holds an array of
 * HostAssembly entries. Each entry carries a name, alternative names, an alias and an options
 * string. The DataMember names set the serialized keys.
 */
using System.Runtime.Serialization;

namespace Veldevik.Common.TypeScript
{
    [DataContract]
    public class HostAssembly
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember (Name = "names")]
        public string[] Names { get; set; }

        [DataMember (Name = "alias")]
        public string Alias { get; set; }

        [DataMember (Name = "options")]
        public string Options { get; set; }

        public HostAssembly()
        {
        }
    }
    
    [DataContract]
    public class ProjectData
	{
        public ProjectData()
        {
        }

        /// <summary>
        /// Order fixes the sequence in which members are written, from name first to files last.
        /// </summary>
        [DataMember(Name = "name", Order = 0)]
		public string Name { get; set; }
		
		[DataMember(Name = "language", Order = 1)]
		public string Language { get; set; }

        [DataMember (Name = "hostAssemblies", Order = 2)]
        public HostAssembly[] HostAssemblies { get; set; }

        [DataMember (Name = "hostAssembliesSearchPaths", Order = 3)]
		public string[] HostAssembliesSearchPaths { get; set; }

        [DataMember (Name = "typeDefinitionsSearchPaths", Order = 4)]
		public string[] TypeDefinitionsSearchPaths { get; set; }

        [DataMember(Name = "files", Order = 5)]
        public string[] Files { get; set; }
    }
}

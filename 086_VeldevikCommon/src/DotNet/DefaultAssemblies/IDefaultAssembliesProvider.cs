/*
 * Lists the assemblies a script or project of a technology references by default.
 */
using Veldevik.Common.Projects.DotNet;

namespace Veldevik.Common.DotNet.DefaultAssemblies
{
    public interface IDefaultAssembliesProvider
    {
        /// <summary>
        /// Gets the default assemblies of a technology: full paths where the framework's folder is found,
        /// else file names.
        /// </summary>
        /// <param name="technology">The technology.</param>
        /// <param name="targetFramework">The target framework, or null for the one the process runs on.</param>
        /// <param name="hostObjects">True for the runtime assemblies the process can load (host objects);
        /// false for the reference assemblies a compiler reads.</param>
        string[] GetDefaultAssemblies(TechnologyEnvironment technology, TargetFramework targetFramework = null,
            bool hostObjects = false);
    }
}

/*
 * Creates the default assemblies provider of the framework the process runs on.
 */
using Veldevik.Common.DotNet.DefaultAssemblies.DotNetCore;

namespace Veldevik.Common.DotNet.DefaultAssemblies
{
    public static class DefaultAssembliesProviderFactory
    {
        public static IDefaultAssembliesProvider CreateDefaultAssembliesProvider()
        {
            if (Consts.IsNetFramework)
                return new DotNetFrameworkDefaultAssembliesProvider();
            return new DotNetCoreDefaultAssembliesProvider();
        }
    }
}

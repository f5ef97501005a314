/*
 * Builds a host-items configuration from project data: it creates an empty HostItemsConfiguration,
 * lets HostItemsConfigurationService fill it for the given project directory, and returns it.
 */
using Veldevik.Common.TypeScript.HostObjects;

namespace Veldevik.Common.TypeScript
{
    public static class ProjectDataExtensions
    {
        public static HostItemsConfiguration GetHostItemsConfiguration(this ProjectData projectData, string projectDirectory)
        {
            HostItemsConfiguration config = new HostItemsConfiguration();
            HostItemsConfigurationService.LoadHostItemsFromProject(config, projectData, projectDirectory);
            return config;
        }
    }
}

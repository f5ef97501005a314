/*
 * Builds a host items configuration for a project by having the configuration service fill a
 * fresh, empty one from the project data and directory.
 */
namespace Veldevik.Common.TypeScript {
    /// <summary>
    /// Extensions for <see cref="ProjectData"/>.
    /// </summary>
    public static class ProjectDataExtensions
    {
        /// <summary>
        /// Gets host items configuration for the project.
        /// </summary>
        public static HostObjects.HostItemsConfiguration GetHostItemsConfiguration(this ProjectData projectData, string projectDirectory)
        {
            // Each call returns a new instance, so changes to one result never affect another.
            var result = new HostObjects.HostItemsConfiguration();
            HostObjects.HostItemsConfigurationService.LoadHostItemsFromProject(result, projectData, projectDirectory);
            return result;
        }
    }
}

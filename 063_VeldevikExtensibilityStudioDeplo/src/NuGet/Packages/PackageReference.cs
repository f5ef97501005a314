namespace Veldevik.ExtensibilityStudio.Deployment.NuGet.Packages
{
    /// <summary>
    /// A package named by id and version; the version is kept as given and never parsed.
    /// </summary>
    public class PackageReference
    {
        public PackageReference(string name, string version)
        {
            Name = name;
            Version = version;
        }

        public string Name { get; }
        public string Version { get; }
    }
}

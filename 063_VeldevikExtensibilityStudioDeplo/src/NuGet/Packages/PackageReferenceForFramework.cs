/*
 * Pairs a package reference with the target framework it applies to; the default null framework is
 * what Package uses for references given without a framework.
 */
namespace Veldevik.ExtensibilityStudio.Deployment.NuGet.Packages
{
    public class PackageReferenceForFramework
    {
        public PackageReferenceForFramework(PackageReference reference, TargetFramework framework = null)
        {
            Reference = reference;    
            Framework = framework;
        }

        public PackageReference Reference { get; }
        public TargetFramework Framework { get; }
    }
}

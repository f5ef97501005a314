/*
 * Describes a NuGet package: its name and version go to the PackageReference base, and it also
 * holds a description, dependencies, payload files, target frameworks and two flags. The first two
 * constructors turn each plain PackageReference into a PackageReferenceForFramework with a null
 * framework and then chain into the third, which stores every value. Dependencies therefore always
 * holds framework-tagged entries.
 */
using System.Linq;

namespace Veldevik.ExtensibilityStudio.Deployment.NuGet.Packages
{
    public class Package : PackageReference
    {
        /// <summary>
        /// Each plain reference is wrapped with its framework left null; a null array makes Select
        /// throw ArgumentNullException before any field is set.
        /// </summary>
        public Package(string name, string version, string description, PackageReference[] dependencies, PayloadFile[] files, TargetFramework[] targetFrameworks,
            bool needsLicense = false, bool needsNativeLib = false)
            : this(name, version, description, 
                  dependencies.Select(x => new PackageReferenceForFramework(x)).ToArray()
                  , files, targetFrameworks, needsLicense, needsNativeLib)
        {
        }

        /// <summary>
        /// The wrapped plain references come first, followed by the per-framework ones in their
        /// given order, so two plain and one per-framework dependency give a three-entry array with
        /// the per-framework entry last.
        /// </summary>
        public Package(string name, string version, string description, 
            PackageReference[] dependencies, 
            PackageReferenceForFramework[] dependenciesPerFramework, 
            PayloadFile[] files, TargetFramework[] targetFrameworks, 
            bool needsLicense = false, bool needsNativeLib = false) : this(name, version, description,

                dependencies.Select(x => new PackageReferenceForFramework(x)).Concat(dependenciesPerFramework).ToArray()
                , files, targetFrameworks, needsLicense, needsNativeLib)
        {
        }

        // Lists of target-typed new(...) elements and empty lists fit both array overloads; they
        // mean per-framework references.
        [System.Runtime.CompilerServices.OverloadResolutionPriority(1)]
        public Package(string name, string version, string description, PackageReferenceForFramework[] dependencies, PayloadFile[] files, TargetFramework[] targetFrameworks,
            bool needsLicense = false, bool needsNativeLib = false) : base(name, version)
        {
            this.Description = description;
            this.Dependencies = dependencies;
            this.Files = files;
            this.NeedsLicense = needsLicense;
            this.NeedsNativeLib = needsNativeLib;
            this.TargetFrameworks = targetFrameworks;
        }

        public string Description { get; }
        /// <summary>
        /// An entry with a null Framework came in as a plain reference.
        /// </summary>
        public PackageReferenceForFramework[] Dependencies { get; }
        public PayloadFile[] Files { get; }
        public bool NeedsLicense { get; }
        public bool NeedsNativeLib { get; }
        public TargetFramework[] TargetFrameworks { get; }
    }
}

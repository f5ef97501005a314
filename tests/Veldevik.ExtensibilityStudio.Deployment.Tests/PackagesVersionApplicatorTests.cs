using System;
using System.IO;
using Veldevik.ExtensibilityStudio.Deployment.Files.Transactions;
using Veldevik.ExtensibilityStudio.Deployment.NuGet.Versioning;
using Xunit;

namespace Veldevik.ExtensibilityStudio.Deployment.Tests
{
    public class PackagesVersionApplicatorTests
    {
        private const string Nuspec =
            "<package>\r\n  <metadata>\r\n    <version>1.0.0</version>\r\n    <dependencies>\r\n" +
            "      <dependency id=\"VeldeVik.ExtensibilityStudio.Common\" version=\"1.0.0\" />\r\n" +
            "      <dependency id=\"Newtonsoft.Json\" version=\"13.0.3\" />\r\n" +
            "    </dependencies>\r\n  </metadata>\r\n</package>\r\n";

        [Fact]
        public void ApplyVersion_StampsPackageAndOwnDependencyVersions()
        {
            var file = new FileInfo(Path.Combine(Directory.CreateTempSubdirectory().FullName, "a.nuspec"));
            File.WriteAllText(file.FullName, Nuspec);
            var applicator = new PackagesVersionApplicator();
            var version = new PackagesVersion(new Version(24, 1, 3, 7));

            Assert.True(applicator.IsFileChangedByApplyingVersion(file, version));
            applicator.ApplyVersion(new TransactionalFileManager(), file, version);

            Assert.Equal(Nuspec.Replace("1.0.0", "24.1.3"), File.ReadAllText(file.FullName));
            Assert.False(applicator.IsFileChangedByApplyingVersion(file, version));
        }

        [Fact]
        public void UnsupportedFile_ApplyThrows_CheckReportsNoChange()
        {
            var file = new FileInfo(Path.Combine(Directory.CreateTempSubdirectory().FullName, "a.csproj"));
            File.WriteAllText(file.FullName, Nuspec);
            var applicator = new PackagesVersionApplicator();
            var version = new PackagesVersion(new Version(2, 0, 0));

            Assert.False(applicator.IsFileChangedByApplyingVersion(file, version));
            Assert.Throws<Exception>(() => applicator.ApplyVersion(new TransactionalFileManager(), file, version));
            Assert.Equal(Nuspec, File.ReadAllText(file.FullName));
        }
    }
}

using System;
using System.Linq;
using Veldevik.ExtensibilityStudio.Deployment.NuGet.Packages;
using Xunit;

namespace Veldevik.ExtensibilityStudio.Deployment.Tests
{
    public class PackagesDataTests
    {
        [Fact]
        public void RoslynOnly_ReturnsTheRoslynChainWithoutParsingTheVersion()
        {
            var packages = PackagesData.GetPackages("not-a-version", true);

            Assert.Equal(new[] { "Veldevik.Studio.Roslyn", "Veldevik.Studio.Roslyn.Features", "Veldevik.Studio.RoslynDependencies" },
                packages.Select(p => p.Name));
            Assert.All(packages, p => Assert.Equal("not-a-version", p.Version));
            var features = packages[1].Dependencies;
            Assert.Same(packages[0], features[0].Reference);
            Assert.Null(features[0].Framework);
            Assert.Equal(TargetFrameworks.DotNet4_62, features[1].Framework);
        }

        [Fact]
        public void Full_NamesPayloadsByMajorVersionAndEndsWithRoslynPackages()
        {
            var packages = PackagesData.GetPackages("24.1.3", false);

            var common = packages.Single(p => p.Name == "Veldevik.Studio.Common");
            Assert.Contains(common.Files, f => f.GroupName == "Common" && f.FileName == "Veldevik.Common.v24.dll");
            Assert.Equal(packages.Length, packages.Select(p => p.Name).Distinct().Count());
            Assert.Equal("Veldevik.Studio.RoslynDependencies", packages.Last().Name);
            var wpf = packages.Single(p => p.Name == "Veldevik.Studio.Common.Wpf");
            Assert.Same(common, Assert.Single(wpf.Dependencies).Reference);
        }

        [Fact]
        public void Full_EmbeddedCppDebuggerPullsInThePlainCppDebugger()
        {
            var packages = PackagesData.GetPackages("24.1.3", false);

            var cpp = packages.Single(p => p.Name == "Veldevik.Studio.Scripter.Debugger.Dap.Cpp.Lldb");
            var embedded = packages.Single(p => p.Name == "Veldevik.Studio.Scripter.Debugger.Dap.Cpp.Lldb.Embedded");
            Assert.Contains(embedded.Dependencies, d => ReferenceEquals(d.Reference, cpp));
        }

        [Fact]
        public void Full_UnparsableVersionThrows()
        {
            Assert.Throws<ArgumentException>(() => PackagesData.GetPackages("abc", false));
        }
    }
}

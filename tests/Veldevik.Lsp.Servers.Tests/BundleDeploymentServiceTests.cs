extern alias lemminx;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Xunit;
using ClangdService = Veldevik.Lsp.Servers.Bundles.Common.BundleDeploymentService;
using LemminxService = lemminx::Veldevik.Lsp.Servers.Bundles.Common.BundleDeploymentService;

namespace Veldevik.Lsp.Servers.Tests
{
    public class BundleDeploymentServiceTests
    {
        private class SyncProgress : IProgress<double>
        {
            public readonly List<double> Values = new List<double>();
            public void Report(double value) => Values.Add(value);
        }

        private static MemoryStream Zip(params (string Name, int Size)[] entries)
        {
            var stream = new MemoryStream();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                foreach (var (name, size) in entries)
                    using (var s = zip.CreateEntry(name).Open())
                        s.Write(new byte[size], 0, size);
            stream.Position = 0;
            return stream;
        }

        [Fact]
        public void Clangd_DeploysOnceAndReportsProgressOverTheWholeArchive()
        {
            string target = Path.Combine(Directory.CreateTempSubdirectory().FullName, "b");
            var progress = new SyncProgress();

            ClangdService.Deploy(Zip(("bin/a.bin", 300), ("c.bin", 100)), target, progress);
            ClangdService.Deploy(Zip(("x.bin", 1)), target);

            Assert.True(ClangdService.IsDeployed(target));
            Assert.Equal(300, new FileInfo(Path.Combine(target, "bin", "a.bin")).Length);
            Assert.False(File.Exists(Path.Combine(target, "x.bin")));
            Assert.Contains(0.75, progress.Values);
            Assert.Equal(1, progress.Values[progress.Values.Count - 1]);
        }

        [Fact]
        public void Lemminx_InterruptedDeploymentIsWipedAndRedone()
        {
            string target = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(target, "partial.jar"), "");
            Assert.False(LemminxService.IsDeployed(target));

            LemminxService.Deploy(Zip(("lib/", 0), ("server.jar", 10)), target);

            Assert.True(LemminxService.IsDeployed(target));
            Assert.False(File.Exists(Path.Combine(target, "partial.jar")));
            Assert.True(Directory.Exists(Path.Combine(target, "lib")));
            Assert.True(File.Exists(Path.Combine(target, "server.jar")));
        }
    }
}

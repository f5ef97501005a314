/*
 * Default assemblies of .NET (Core): the shared framework Microsoft.NETCore.App, plus
 * Microsoft.WindowsDesktop.App for Windows Forms and WPF. Runtime folders (dotnet/shared/...) serve
 * host objects; reference packs (dotnet/packs/...Ref/<version>/ref/<tfm>) serve compilers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Veldevik.Common.Projects.DotNet;

namespace Veldevik.Common.DotNet.DefaultAssemblies.DotNetCore
{
    public class DotNetCoreDefaultAssembliesProvider : IDefaultAssembliesProvider
    {
        private const string CoreFramework = "Microsoft.NETCore.App";

        private const string DesktopFramework = "Microsoft.WindowsDesktop.App";

        // Native libraries that sit beside the managed ones in the shared framework folders on Windows.
        private static readonly string[] NativePrefixes =
        {
            "api-ms-", "clr", "coreclr", "hostfxr", "hostpolicy", "mscordaccore", "mscordbi", "mscorrc",
            "Microsoft.DiaSymReader.Native", "System.IO.Compression.Native", "ucrtbase", "vcruntime",
            "D3DCompiler", "PenImc", "PresentationNative", "wpfgfx", "msquic",
        };

        public string[] GetDefaultAssemblies(TechnologyEnvironment technology, TargetFramework targetFramework = null,
            bool hostObjects = false)
        {
            var result = new List<string>();
            result.AddRange(GetFrameworkAssemblies(CoreFramework, hostObjects));
            if (technology == TechnologyEnvironment.WindowsForms || technology == TechnologyEnvironment.Wpf
                || technology == TechnologyEnvironment.WpfAndWindowsForms)
                result.AddRange(GetFrameworkAssemblies(DesktopFramework, hostObjects));
            return result.ToArray();
        }

        private static IEnumerable<string> GetFrameworkAssemblies(string framework, bool runtime)
        {
            string folder = runtime ? FindRuntimeFolder(framework) : FindReferenceFolder(framework);
            if (folder == null)
                return Enumerable.Empty<string>();
            return Directory.GetFiles(folder, "*.dll")
                .Where(x => !NativePrefixes.Any(p => Path.GetFileName(x).StartsWith(p, StringComparison.OrdinalIgnoreCase)))
                .OrderBy(x => x, StringComparer.OrdinalIgnoreCase);
        }

        private static string FindRuntimeFolder(string framework)
        {
            // The process itself runs on the core framework: its folder is the one of the core library.
            string coreLibFolder = Path.GetDirectoryName(typeof(object).Assembly.Location);
            if (!Consts.IsNetFramework)
            {
                if (framework == CoreFramework)
                    return coreLibFolder;
                string sibling = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(coreLibFolder)), framework,
                    Path.GetFileName(coreLibFolder));
                if (Directory.Exists(sibling))
                    return sibling;
            }
            return NewestVersionFolder(Path.Combine(DotNetRoot() ?? string.Empty, "shared", framework));
        }

        private static string FindReferenceFolder(string framework)
        {
            string pack = NewestVersionFolder(Path.Combine(DotNetRoot() ?? string.Empty, "packs", framework + ".Ref"));
            if (pack == null)
                return null;
            return NewestVersionFolder(Path.Combine(pack, "ref"));
        }

        private static string NewestVersionFolder(string parent)
        {
            if (!Directory.Exists(parent))
                return null;
            return Directory.GetDirectories(parent)
                .OrderByDescending(x => ParseVersion(Path.GetFileName(x)))
                .FirstOrDefault();
        }

        private static Version ParseVersion(string name)
        {
            string digits = new string(name.SkipWhile(c => !char.IsDigit(c)).TakeWhile(c => char.IsDigit(c) || c == '.').ToArray());
            Version version;
            return Version.TryParse(digits.Contains(".") ? digits : digits + ".0", out version) ? version : new Version(0, 0);
        }

        private static string DotNetRoot()
        {
            string root = Environment.GetEnvironmentVariable("DOTNET_ROOT");
            if (!string.IsNullOrEmpty(root) && Directory.Exists(root))
                return root;
            if (!Consts.IsNetFramework)
            {
                // <root>/shared/Microsoft.NETCore.App/<version>/System.Private.CoreLib.dll
                string coreLibFolder = Path.GetDirectoryName(typeof(object).Assembly.Location);
                return Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(coreLibFolder)));
            }
            foreach (var dir in (Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(Path.PathSeparator))
            {
                if (dir.Length > 0 && (File.Exists(Path.Combine(dir, "dotnet")) || File.Exists(Path.Combine(dir, "dotnet.exe"))))
                    return dir;
            }
            return null;
        }
    }
}

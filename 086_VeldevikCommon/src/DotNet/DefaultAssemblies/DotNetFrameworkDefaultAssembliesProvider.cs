/*
 * Default assemblies of the .NET Framework: the reference assemblies folder (Windows: Reference
 * Assemblies\Microsoft\Framework\.NETFramework\v4.x; Mono: lib/mono/4.x-api), or the runtime folder
 * for host objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Veldevik.Common.Projects.DotNet;

namespace Veldevik.Common.DotNet.DefaultAssemblies
{
    public class DotNetFrameworkDefaultAssembliesProvider : IDefaultAssembliesProvider
    {
        private static readonly string[] SystemAssemblies =
        {
            "mscorlib", "System", "System.Core", "System.Data", "System.Xml", "System.Xml.Linq", "Microsoft.CSharp",
        };

        private static readonly string[] WindowsFormsAssemblies = { "System.Windows.Forms", "System.Drawing" };

        private static readonly string[] WpfAssemblies = { "PresentationCore", "PresentationFramework", "WindowsBase", "System.Xaml" };

        public string[] GetDefaultAssemblies(TechnologyEnvironment technology, TargetFramework targetFramework = null,
            bool hostObjects = false)
        {
            var names = new List<string>();
            if (technology == TechnologyEnvironment.NetStandard)
            {
                names.Add("netstandard");
            }
            else
            {
                names.AddRange(SystemAssemblies);
                if (technology == TechnologyEnvironment.WindowsForms || technology == TechnologyEnvironment.WpfAndWindowsForms)
                    names.AddRange(WindowsFormsAssemblies);
                if (technology == TechnologyEnvironment.Wpf || technology == TechnologyEnvironment.WpfAndWindowsForms)
                    names.AddRange(WpfAssemblies);
            }

            string folder = hostObjects ? RuntimeEnvironment.GetRuntimeDirectory() : FindReferenceAssembliesFolder();
            return names.Select(x => Locate(folder, x + ".dll")).ToArray();
        }

        private static string Locate(string folder, string fileName)
        {
            if (folder == null)
                return fileName;
            foreach (var dir in new[] { folder, Path.Combine(folder, "Facades"), Path.Combine(folder, "WPF") })
            {
                string path = Path.Combine(dir, fileName);
                if (File.Exists(path))
                    return path;
            }
            return fileName;
        }

        private static string FindReferenceAssembliesFolder()
        {
            var candidates = new List<string>();
            string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            if (!string.IsNullOrEmpty(programFiles))
            {
                string root = Path.Combine(programFiles, @"Reference Assemblies\Microsoft\Framework\.NETFramework");
                if (Directory.Exists(root))
                    candidates.AddRange(Directory.GetDirectories(root, "v4.*"));
            }
            // Mono keeps its reference assemblies in 4.x-api folders beside its runtime folder.
            string monoLib = Path.GetDirectoryName(RuntimeEnvironment.GetRuntimeDirectory().TrimEnd('/', '\\'));
            if (monoLib != null && Directory.Exists(monoLib))
                candidates.AddRange(Directory.GetDirectories(monoLib, "4.*-api"));
            return candidates.OrderByDescending(x => x, StringComparer.OrdinalIgnoreCase).FirstOrDefault();
        }
    }
}

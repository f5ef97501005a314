/*
 * Finds the file of an assembly reference (a path, a file name or an assembly name) in the base
 * directory, the search paths, the framework reference folder and, when asked, in the runtime's
 * own assemblies (the GAC on .NET Framework). Used by the scripters to load script references and
 * by the form designers to compile and run designed forms.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Veldevik.Common.Projects.DotNet;

namespace Veldevik.Common
{
    public class AssemblyReferenceResolver
    {
        private static readonly string[] AssemblyExtensions = { ".dll", ".exe" };

        private readonly List<string> searchPaths;

        public AssemblyReferenceResolver(IEnumerable<string> searchPaths, string frameworkPath = null, string baseDirectory = null)
        {
            this.searchPaths = (searchPaths ?? Enumerable.Empty<string>()).Where(x => !string.IsNullOrEmpty(x)).ToList();
            FrameworkPath = string.IsNullOrEmpty(frameworkPath) ? RuntimeEnvironment.GetRuntimeDirectory() : frameworkPath;
            BaseDirectory = baseDirectory;
        }

        public IList<string> SearchPaths => searchPaths;

        public string FrameworkPath { get; }

        public string BaseDirectory { get; }

        /// <summary>
        /// Gets the folder of the .NET Framework reference assemblies: the Windows reference
        /// assemblies folder, else Mono's 4.x API folder, else the running runtime's folder.
        /// </summary>
        public static string GetPathToDotNetFrameworkReferenceAssemblies(TargetNETFrameworkVersion version = TargetNETFrameworkVersion.Latest)
        {
            var candidates = new List<string>();
            var programFiles = Environment.GetEnvironmentVariable("ProgramFiles(x86)") ?? Environment.GetEnvironmentVariable("ProgramFiles");
            if (!string.IsNullOrEmpty(programFiles))
            {
                var root = Path.Combine(programFiles, "Reference Assemblies", "Microsoft", "Framework", ".NETFramework");
                candidates.AddRange(new[] { "v4.8.1", "v4.8", "v4.7.2", "v4.7.1", "v4.7", "v4.6.2", "v4.6.1", "v4.6", "v4.5.2", "v4.5.1", "v4.5" }
                    .Select(x => Path.Combine(root, x)));
            }

            candidates.AddRange(new[] { "4.8-api", "4.7.2-api", "4.7.1-api", "4.7-api", "4.6.2-api", "4.6.1-api", "4.6-api", "4.5-api" }
                .Select(x => Path.Combine("/usr/lib/mono", x)));

            return candidates.FirstOrDefault(Directory.Exists) ?? RuntimeEnvironment.GetRuntimeDirectory();
        }

        public string ResolveReference(string reference)
        {
            return ResolveReference(reference, null, true, null);
        }

        public string ResolveReference(string reference, string baseFilePath)
        {
            return ResolveReference(reference, baseFilePath, true, null);
        }

        public string ResolveReference(string reference, string baseFilePath, bool searchInGAC)
        {
            return ResolveReference(reference, baseFilePath, searchInGAC, null);
        }

        /// <summary>
        /// Returns the file of a reference, or null when it is not found.
        /// </summary>
        public string ResolveReference(string reference, string baseFilePath, bool searchInGAC, TargetFramework targetFramework)
        {
            return ResolveReference(reference, baseFilePath, searchInGAC, targetFramework, out _);
        }

        /// <summary>
        /// Returns the assembly name of a reference, or null when it is not found.
        /// </summary>
        public AssemblyName TryResolveReferenceAssemblyName(string reference, string baseFilePath, bool searchInGAC, TargetFramework targetFramework)
        {
            var path = ResolveReference(reference, baseFilePath, searchInGAC, targetFramework, out var assembly);
            if (assembly != null)
                return assembly.GetName();
            if (string.IsNullOrEmpty(path))
                return null;
            try
            {
                return AssemblyName.GetAssemblyName(path);
            }
            catch (Exception e) when (e is BadImageFormatException || e is IOException)
            {
                return null;
            }
        }

        /// <summary>
        /// Tells whether a file is one of the framework's own assemblies (it lies in the framework
        /// or runtime folder, or in the GAC).
        /// </summary>
        public bool IsFrameworkAssembly(string assemblyPath)
        {
            if (string.IsNullOrEmpty(assemblyPath))
                return false;
            var fullPath = Path.GetFullPath(assemblyPath);
            var directory = Path.GetDirectoryName(fullPath);
            foreach (var frameworkDirectory in FrameworkDirectories())
            {
                if (string.Equals(NormalizeDirectory(directory), NormalizeDirectory(frameworkDirectory), StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            var separator = Path.DirectorySeparatorChar;
            return fullPath.IndexOf(separator + "GAC_", StringComparison.OrdinalIgnoreCase) >= 0
                || fullPath.IndexOf(separator + "gac" + separator, StringComparison.Ordinal) >= 0;
        }

        /// <summary>
        /// Tells whether an assembly is built for .NET (Core) or .NET Standard rather than the .NET
        /// Framework: it references System.Runtime, netstandard or System.Private.CoreLib and not mscorlib.
        /// </summary>
        public bool IsDotNetCoreAssembly(string assemblyPath)
        {
            if (string.IsNullOrEmpty(assemblyPath) || !File.Exists(assemblyPath))
                return false;
            var text = Encoding.ASCII.GetString(File.ReadAllBytes(assemblyPath));
            if (text.Contains("mscorlib\0"))
                return false;
            return text.Contains("System.Runtime\0") || text.Contains("netstandard\0") || text.Contains("System.Private.CoreLib\0");
        }

        /// <summary>
        /// The search: a rooted path as is; then the folder of baseFilePath, the base directory,
        /// the search paths and the framework folders, by file name (".dll" or ".exe" added when
        /// missing, an assembly name reduced to its simple name); then, when searchInGAC is set,
        /// the runtime's own loading by assembly name.
        /// </summary>
        protected virtual string ResolveReference(string reference, string baseFilePath, bool searchInGAC, TargetFramework targetFramework, out Assembly assembly)
        {
            assembly = null;
            if (string.IsNullOrWhiteSpace(reference))
                return null;

            reference = reference.Trim();
            if (IsRootedPath(reference))
                return File.Exists(reference) ? reference : null;

            var fileNames = GetCandidateFileNames(reference).ToList();
            foreach (var directory in GetSearchDirectories(baseFilePath))
            {
                foreach (var fileName in fileNames)
                {
                    string candidate;
                    try
                    {
                        candidate = Path.Combine(directory, fileName);
                    }
                    catch (ArgumentException)
                    {
                        continue;
                    }

                    if (File.Exists(candidate))
                        return Path.GetFullPath(candidate);
                }
            }

            if (!searchInGAC)
                return null;

            try
            {
                assembly = Assembly.Load(new AssemblyName(GetAssemblyNameText(reference)));
                return string.IsNullOrEmpty(assembly.Location) ? null : assembly.Location;
            }
            catch (Exception e) when (e is FileNotFoundException || e is FileLoadException || e is BadImageFormatException || e is ArgumentException)
            {
                assembly = null;
                return null;
            }
        }

        private IEnumerable<string> GetSearchDirectories(string baseFilePath)
        {
            if (!string.IsNullOrEmpty(baseFilePath))
                yield return Directory.Exists(baseFilePath) ? baseFilePath : Path.GetDirectoryName(baseFilePath);
            if (!string.IsNullOrEmpty(BaseDirectory))
                yield return BaseDirectory;
            foreach (var path in searchPaths)
                yield return path;
            foreach (var path in FrameworkDirectories())
                yield return path;
        }

        private IEnumerable<string> FrameworkDirectories()
        {
            if (!string.IsNullOrEmpty(FrameworkPath))
            {
                yield return FrameworkPath;
                yield return Path.Combine(FrameworkPath, "Facades");
            }

            yield return RuntimeEnvironment.GetRuntimeDirectory();
        }

        private static IEnumerable<string> GetCandidateFileNames(string reference)
        {
            var name = reference.Contains(",") ? GetAssemblyNameText(reference).Split(',')[0].Trim() : reference;
            var extension = Path.GetExtension(name);
            if (AssemblyExtensions.Any(x => string.Equals(x, extension, StringComparison.OrdinalIgnoreCase)))
            {
                yield return name;
                yield break;
            }

            foreach (var ext in AssemblyExtensions)
                yield return name + ext;
        }

        private static string GetAssemblyNameText(string reference)
        {
            var extension = Path.GetExtension(reference.Split(',')[0]);
            if (AssemblyExtensions.Any(x => string.Equals(x, extension, StringComparison.OrdinalIgnoreCase)))
                return Path.GetFileNameWithoutExtension(reference);
            return reference;
        }

        private static bool IsRootedPath(string path)
        {
            try
            {
                return Path.IsPathRooted(path) && (path.IndexOf(Path.DirectorySeparatorChar) >= 0 || path.IndexOf(Path.AltDirectorySeparatorChar) >= 0);
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        private static string NormalizeDirectory(string directory)
        {
            return string.IsNullOrEmpty(directory) ? string.Empty : Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
    }
}

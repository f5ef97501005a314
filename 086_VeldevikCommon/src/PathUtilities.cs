/*
 * Path helpers shared by all parts.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Veldevik.Common
{
    public static class PathUtilities
    {
        [Flags]
        public enum GenTempFileNameFlags
        {
            None = 0,
            /// <summary>The file name is placed in the temporary folder.</summary>
            UseTempPath = 1,
        }

        /// <summary>
        /// Whether the string can be used as a path: not empty and free of invalid characters.
        /// </summary>
        public static bool IsPathValid(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return false;
            return path.IndexOfAny(Path.GetInvalidPathChars()) < 0;
        }

        /// <summary>
        /// Whether the path is fixed to a drive or root and does not depend on the current directory.
        /// </summary>
        public static bool IsPathFullyQualified(string path)
        {
            if (string.IsNullOrEmpty(path))
                return false;
            if (path.Length >= 3 && char.IsLetter(path[0]) && path[1] == ':' && (path[2] == '\\' || path[2] == '/'))
                return true;
            if (path.StartsWith(@"\\", StringComparison.Ordinal) || path.StartsWith("//", StringComparison.Ordinal))
                return true;
            return Path.DirectorySeparatorChar == '/' && path[0] == '/';
        }

        /// <summary>
        /// Replaces both kinds of separators with the separator of this platform.
        /// </summary>
        public static string NormalizePathSeparators(string path)
        {
            if (path == null)
                return null;
            return path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }

        public static string GetTempPath() => Path.GetTempPath();

        /// <summary>
        /// Extension of a dynamic library on this platform.
        /// </summary>
        public static string GetLibraryExtension()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return ".dll";
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                return ".dylib";
            return ".so";
        }

        /// <summary>
        /// A new unique file name with the given extension.
        /// </summary>
        public static string GenTempFileName(string extension, GenTempFileNameFlags flags)
        {
            string name = Guid.NewGuid().ToString("N") + (extension ?? string.Empty);
            if ((flags & GenTempFileNameFlags.UseTempPath) != 0)
                return Path.Combine(Path.GetTempPath(), name);
            return name;
        }

        /// <summary>
        /// The full path spelled as the file system spells it, or the full path when it does not exist.
        /// </summary>
        public static string GetExactPath(string path)
        {
            string result;
            return TryGetExactPath(path, out result) ? result : Path.GetFullPath(path);
        }

        public static bool TryGetExactPath(string path, out string exactPath)
        {
            exactPath = null;
            if (!IsPathValid(path))
                return false;
            string full = Path.GetFullPath(path);
            if (!File.Exists(full) && !Directory.Exists(full))
                return false;
            var dir = new DirectoryInfo(full);
            string result = null;
            while (dir.Parent != null)
            {
                var entry = dir.Parent.EnumerateFileSystemInfos()
                    .FirstOrDefault(x => string.Equals(x.Name, dir.Name, StringComparison.OrdinalIgnoreCase));
                if (entry == null)
                    return false;
                result = result == null ? entry.Name : Path.Combine(entry.Name, result);
                dir = dir.Parent;
            }
            string root = dir.FullName;
            if (root.Length >= 2 && root[1] == ':')
                root = char.ToUpperInvariant(root[0]) + root.Substring(1);
            exactPath = result == null ? root : Path.Combine(root, result);
            return true;
        }
    }
}

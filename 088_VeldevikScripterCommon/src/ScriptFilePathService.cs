using System;
using System.IO;
using System.Linq;

namespace Veldevik.Scripter
{
    /// <summary>
    /// Resolves the full path of a script file from any part of its path, using the files and
    /// the project of a script source.
    /// </summary>
    public static class ScriptFilePathService
    {
        /// <summary>
        /// Returns the full path of <paramref name="fileName"/>: an existing rooted path as is,
        /// else the source file whose path ends with it, else the file next to the project or the
        /// script file; when nothing matches, the name as given.
        /// </summary>
        public static string GetRelativeFilePath(IScriptSourceBase source, string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return fileName;

            if (IsRooted(fileName) && File.Exists(fileName))
                return fileName;

            if (source == null)
                return fileName;

            var normalized = Normalize(fileName);
            var files = source.Files?.Where(x => !string.IsNullOrEmpty(x)).ToArray() ?? new string[0];

            var exact = files.FirstOrDefault(x => string.Equals(Normalize(x), normalized, StringComparison.OrdinalIgnoreCase));
            if (exact != null)
                return exact;

            var tail = normalized.TrimStart('/');
            var match = files.FirstOrDefault(x =>
            {
                var n = Normalize(x);
                return n.EndsWith("/" + tail, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(n, tail, StringComparison.OrdinalIgnoreCase);
            });
            if (match != null)
                return match;

            string baseFile = source.HasProject ? source.ProjectFileName : (source.HasScriptFile ? source.ScriptFile : null);
            var baseDirectory = !string.IsNullOrEmpty(baseFile) ? Path.GetDirectoryName(baseFile) : null;
            if (!string.IsNullOrEmpty(baseDirectory) && !IsRooted(fileName))
            {
                var candidate = Path.GetFullPath(Path.Combine(baseDirectory, fileName));
                if (File.Exists(candidate))
                    return candidate;
            }

            return fileName;
        }

        private static bool IsRooted(string path)
        {
            try
            {
                return Path.IsPathRooted(path);
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        private static string Normalize(string path) => path.Replace('\\', '/');
    }
}

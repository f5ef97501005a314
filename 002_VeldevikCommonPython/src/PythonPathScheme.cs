/*
 * Asks the python executable (CodeEnvironment.PythonName on PATH) for its installation scheme paths and
 * for its shared library.
 */
using System.Collections.Concurrent;
using System.IO;

namespace Veldevik.Common.Python
{
    public static class PythonPathScheme
    {
        // Asking python starts a process: the answers are kept per interpreter (the debugger reads them on
        // every traced line).
        private static readonly ConcurrentDictionary<string, string> schemePaths = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Gets a path of an installation scheme (the default scheme when scheme is null), or null when python
        /// cannot tell.
        /// </summary>
        public static string GetSchemePathValue(PythonPathValueKind kind, string scheme)
        {
            string name = kind == PythonPathValueKind.StdLib ? "stdlib" : "purelib";
            string schemeArgument = scheme == null ? string.Empty : $", '{scheme}'";
            string result = schemePaths.GetOrAdd(CodeEnvironment.PythonPath + "|" + name + schemeArgument, _ => CodeEnvironment.RunPythonScriptViaApp(
                $"import sysconfig; print(sysconfig.get_path('{name}'{schemeArgument}))"));
            if (string.IsNullOrEmpty(result) || result == "None")
                return null;
            return result;
        }

        /// <summary>
        /// Finds the python shared library in the interpreter's LIBDIR: the library it was linked as
        /// (LDLIBRARY), its installed soname (INSTSONAME), else any python library there.
        /// </summary>
        public static string FindPythonDll()
        {
            string libDir = CodeEnvironment.GetPythonConfigVar("LIBDIR");
            if (string.IsNullOrEmpty(libDir) || !Directory.Exists(libDir))
                return null;

            foreach (var variable in new[] { "LDLIBRARY", "INSTSONAME" })
            {
                string name = CodeEnvironment.GetPythonConfigVar(variable);
                if (string.IsNullOrEmpty(name) || !name.Contains(PathUtilities.GetLibraryExtension()))
                    continue;
                string path = Path.Combine(libDir, name);
                if (File.Exists(path))
                    return path;
            }

            return CodeEnvironment.FindPythonDll(libDir);
        }
    }
}

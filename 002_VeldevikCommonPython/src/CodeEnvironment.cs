using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Veldevik.Common.Python
{
    /// <summary>
    /// Represents a code execution environment.
    /// </summary>
    public class CodeEnvironment : ICodeEnvironment
    {
        /// <summary>
        /// The static fields below hold user overrides and cached defaults shared by the whole
        /// process; a null means no override has been set.
        /// </summary>
        private static string? pythonSitePackagesPath;
        private static string? assemblyLibPathOverride;
        private static string? pythonLibPath;
        private static string? pythonName;
        private static string? userPythonPath;
        private static string? systemPythonPath;
        private static string? assemblyLibPath;
        private static string? pythonLibPathSuffix;
        private static string? pythonLibNameWithoutExt;

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeEnvironment"/> class.
        /// </summary>
        /// <param name="globalItems">The global items.</param>
        /// <param name="modulesSearchPaths">The modules search paths.</param>
        /// <param name="imports">The imports.</param>
        /// <param name="references">The references.</param>
        /// <param name="technology">The technology.</param>
        public CodeEnvironment(
            IEnumerable<IScriptGlobalItem>? globalItems,
            IList<string> modulesSearchPaths,
            IList<string>? imports = null,
            IList<string>? references = null,
            TechnologyEnvironment technology = TechnologyEnvironment.System)
        {
            // Null arguments become empty arrays, so the list properties are never null.
            GlobalItems = globalItems ?? new IScriptGlobalItem[0];
            ModulesSearchPaths = modulesSearchPaths ?? new string[0];
            Imports = imports ?? new string[0];
            References = references ?? new string[0];
            Technology = technology;
        }

        /// <summary>
        /// Gets or sets the python library name without extension.
        /// </summary>
        /// <remarks>
        /// If not set, it returns 'Python' on Windows OS and 'libpython' on other platforms.
        /// Set this value only before loading the <see cref="PythonAPI"/>.
        /// </remarks>
        public static string PythonLibNameWithoutExt
        {
            get
            {
                string GetPythonLibraryPrefix()
                {
                    if (Consts.IsWindows)
                        return "Python";
                    else
                        return "libpython";
                }

                // A set value wins over the platform default, so assigning null restores the
                // default.
                if (pythonLibNameWithoutExt != null)
                    return pythonLibNameWithoutExt;
                return GetPythonLibraryPrefix();
            }

            set => pythonLibNameWithoutExt = value;
        }

        /// <summary>
        /// Gets or sets the python library path suffix, which is appended to the python path
        /// to form path to the python standard library path.
        /// </summary>
        /// <remarks>
        /// This property can be set only before loading the <see cref="PythonAPI"/>.<br/>
        /// By default is returns 'Lib' on windows OS and 'lib' on other platforms.
        /// </remarks>
        public static string PythonLibPathSuffix
        {
            get
            {
                // A null suffix falls back to the platform default; an empty string set by the
                // caller is returned as is.
                if (pythonLibPathSuffix == null)
                {
                    if (Consts.IsWindows)
                        return "Lib";
                    return "lib";
                }

                return pythonLibPathSuffix;
            }

            set => pythonLibPathSuffix = value;
        }

        /// <summary>
        /// Gets the python executable name with a platform-specific extension.
        /// </summary>
        public static string PythonNameAndExt
        {
            get
            {
                string result = PythonName;

                // The executable name on Windows.
                if (Consts.IsWindows)
                {
                    // The extension is appended unless the name already ends with it, so a name
                    // of "python3.11" becomes "python3.11.exe".
                    if (!result.EndsWith(".exe", System.StringComparison.OrdinalIgnoreCase))
                        result += ".exe";
                }

                return result;
            }
        }

        /// <summary>
        /// Gets or sets the python executable name.
        /// </summary>
        public static string PythonName
        {
            get
            {
                if (pythonName != null)
                    return pythonName;

                string result;
                if (Consts.IsWindows)
                {
                    result = "python";
                }
                else
                {
                    result = "python3";
                }

                return result;
            }

            set => pythonName = value;
        }

        /// <summary>
        /// Gets or sets the python path (home directory).
        /// </summary>
        /// <remarks>
        /// If not set, the value reported by <see cref="GetSystemPythonPath"/> is returned.
        /// </remarks>
        public static string? PythonPath
        {
            get
            {
                // The system path is looked up once and cached, even while a user path is set; a
                // null result is looked up again on the next read.
                if (systemPythonPath == null)
                    systemPythonPath = GetSystemPythonPath();

                // A user-set path takes precedence over the path found on PATH.
                if (userPythonPath != null)
                    return userPythonPath;
                return systemPythonPath;
            }

            set => userPythonPath = value;
        }

        /// <summary>
        /// Gets or sets the python site-packages path.
        /// </summary>
        public static string PythonSitePackagesPath
        {
            get
            {
                string GetDefaultValue()
                {
                    string? s = PythonLibPath;
                    if (!string.IsNullOrEmpty(s))
                        return Path.Combine(s!, "site-packages");
                    // An empty string, not null, is returned when no lib path is known.
                    return string.Empty;
                }

                // Order of lookup: explicit value, then on Windows the lib path plus
                // "site-packages", elsewhere the scheme's purelib path, and finally the lib-path
                // default.
                if (pythonSitePackagesPath != null)
                    return pythonSitePackagesPath;

                if (Consts.IsWindows)
                    return GetDefaultValue();

                string? result =
                    PythonPathScheme.GetSchemePathValue(PythonPathValueKind.PureLib, null);
                if (!string.IsNullOrEmpty(result))
                    return result!;

                return GetDefaultValue();
            }

            set => pythonSitePackagesPath = value;
        }

        /// <summary>
        /// Gets or sets a directory that contains the Python run-time libraries,
        /// that is the Lib directory under the python path.
        /// </summary>
        public static string? PythonLibPath
        {
            get
            {
                string? GetDefaultValue()
                {
                    string? s = PythonPath;
                    // Null or empty home paths are passed through unchanged rather than combined.
                    if (string.IsNullOrEmpty(s))
                        return s;
                    return Path.Combine(s!, PythonLibPathSuffix);
                }

                if (pythonLibPath != null)
                    return pythonLibPath;

                // Off Windows the scheme's stdlib path is asked first, because the standard
                // library there does not sit directly under the home directory as suffix alone.
                if (Consts.IsWindows)
                    return GetDefaultValue();

                string? result =
                    PythonPathScheme.GetSchemePathValue(PythonPathValueKind.StdLib, null);
                if (!string.IsNullOrEmpty(result))
                    return result;

                return GetDefaultValue();
            }

            set => pythonLibPath = value;
        }

        /// <summary>
        /// Gets or sets custom assembly lib path.
        /// </summary>
        public static string? AssemblyLibPath
        {
            get
            {
                // An override is checked before the cache, so setting it to null brings back the
                // computed default.
                if (assemblyLibPathOverride != null)
                    return assemblyLibPathOverride;

                if (assemblyLibPath == null)
                {
                    // The cache is set to empty first, so dynamic assemblies or an empty Location
                    // yield an empty string and are not probed again.
                    assemblyLibPath = string.Empty;

                    Assembly assembly = Assembly.GetExecutingAssembly();
                    if (!assembly.IsDynamic)
                    {
                        string s = assembly.Location;
                        if (!string.IsNullOrEmpty(s))
                            assemblyLibPath = Path.Combine(Path.GetDirectoryName(s)!, "lib");
                    }
                }

                return assemblyLibPath;
            }

            set => assemblyLibPathOverride = value;
        }

        /// <summary>
        /// Gets script global items.
        /// </summary>
        public IEnumerable<IScriptGlobalItem> GlobalItems { get; }

        /// <summary>
        /// Get a list of full file paths of referenced assemblies (DLL).
        /// </summary>
        public IList<string> ReferencedAssemblyPaths { get; } = new List<string>();

        /// <inheritdoc/>
        public IList<string> ModulesSearchPaths { get; }

        /// <inheritdoc/>
        public IList<string> Imports { get; }

        /// <inheritdoc/>
        public IList<string> References { get; }

        /// <inheritdoc/>
        public TechnologyEnvironment Technology { get; }

        /// <summary>
        /// Gets a python home directory (can be null) as reported by a system's python
        /// executable located on PATH or null if not possible.
        /// </summary>
        /// <remarks>
        /// To get python home directory, python executable must be on <c>PATH</c>.
        /// This value can differ from <see cref="PythonPath"/>.
        /// </remarks>
        public static string? GetSystemPythonPath()
        {
            // Resolves the executable name through PATH; the home directory is taken as the folder
            // that contains it.
            string? pythonExe =
                CommandLinePathResolver.TryGetFullPathForCommand(PythonName);

            if (pythonExe == null)
                return null;
            return Path.GetDirectoryName(pythonExe);
        }

        /// <summary>
        /// Runs a python script using the platform application associated with the python
        /// script file type.
        /// </summary>
        /// <param name="script">The script.</param>
        /// <param name="multiLineResult">
        /// If <c>true</c> then multiple output lines returned.
        /// </param>
        /// <returns>The output printed by the script.</returns>
        public static string? RunPythonScriptViaApp(string script, bool multiLineResult = false)
        {
            // The script is wrapped in double quotes on the command line; its double quotes are
            // escaped with a backslash, and the backslashes before them or at its end doubled, so
            // python gets the script unchanged.
            string argument = Regex.Replace(Regex.Replace(script, @"(\\*)""", @"$1$1\"""), @"(\\+)\z", "$1$1");
            return CommandLinePathResolver.RunShellCommandAndWaitResult(
                PythonName,
                $" -c \"{argument}\"",
                multiLineResult);
        }

        /// <summary>
        /// Runs a python script file using the platform application associated with the
        /// python script file type.
        /// </summary>
        /// <param name="pathToScriptFile">The path to the script file.</param>
        /// <param name="multiLineResult">
        /// If <c>true</c> then multiple output lines returned.
        /// </param>
        /// <returns>The output printed by the script.</returns>
        public static string? RunPythonFileViaApp(string pathToScriptFile, bool multiLineResult = false)
        {
            return CommandLinePathResolver.RunShellCommandAndWaitResult(
                PythonName,
                $"\"{pathToScriptFile}\"",
                multiLineResult);
        }

        /// <summary>
        /// Runs a python script through a temporary file and python executable file
        /// using the default python executable associated with the
        /// <c>*.py</c> file type.
        /// </summary>
        /// <param name="script">The script.</param>
        /// <param name="multiLineResult">
        /// If <c>true</c> then multiple output lines returned.
        /// </param>
        /// <param name="encoding">
        /// The encoding to be used when writing the script to a temporary file.
        /// </param>
        /// <returns>The output printed by the script.</returns>
        /// <remarks>
        /// If some other application is associated with the <c>*.py</c> files then
        /// this application is executed to run the script.
        /// </remarks>
        public static string? RunPythonScriptViaTempFile(
            string script,
            bool multiLineResult = false,
            System.Text.Encoding? encoding = null)
        {
            string scriptFileName =
                PathUtilities.GenTempFileName(".py", PathUtilities.GenTempFileNameFlags.UseTempPath);

            // Without an encoding the framework default for WriteAllText is used.
            if (encoding == null)
                File.WriteAllText(scriptFileName, script);
            else
                File.WriteAllText(scriptFileName, script, encoding);

            string? result = RunPythonFileViaApp(scriptFileName, multiLineResult);
            // The temporary file is removed only after the run returns; an exception from the run
            // leaves it behind.
            if (File.Exists(scriptFileName))
                File.Delete(scriptFileName);
            return result;
        }

        /// <summary>
        /// Gets data which is determined by interpreter build configuration.
        /// </summary>
        /// <remarks>
        /// The value of var is read from sysconfig.
        /// </remarks>
        /// <param name="s">Variable name.</param>
        public static string? GetPythonConfigVar(string s)
        {
            // Python prints "None" for an unknown variable, which is mapped to null; the name is
            // placed inside single quotes in the script.
            string result = RunPythonScriptViaApp(
                $"import sysconfig; print(sysconfig.get_config_var('{s}'));")!;
            if (result == "None")
                return null;
            return result;
        }

        /// <summary>
        /// Finds python dynamic library file.
        /// </summary>
        /// <param name="path">The path to the file.</param>
        /// <param name="opt">The search option.</param>
        /// <remarks>
        /// Of the matching dynamic library files, the one with the longest name is returned.
        /// </remarks>
        public static string? FindPythonDll(
            string path,
            SearchOption opt = SearchOption.TopDirectoryOnly)
        {
            // A missing directory gives null rather than an exception.
            if (path == null || !Directory.Exists(path))
                return null;
            // Example: on Windows with a ".dll" extension the pattern is "Python*.dll".
            string template = PythonLibNameWithoutExt + "*" + PathUtilities.GetLibraryExtension();
            // The longest match is taken so a versioned name wins over a shorter generic one; no
            // match gives null.
            return Directory.GetFiles(path, template, opt)
                .OrderByDescending(x => x.Length).FirstOrDefault()!;
        }
    }
}

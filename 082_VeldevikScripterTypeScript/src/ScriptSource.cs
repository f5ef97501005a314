using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Veldevik.Common.TypeScript;
using Veldevik.Common.TypeScript.HostObjects;

namespace Veldevik.Scripter.TypeScript
{
    /// <summary>
    /// Gets script code from different sources.
    /// </summary>
    public class ScriptSource : IScriptSource, ICloneable, IEquatable<IScriptSource>
    {
        /// <summary>
        /// The owning runner. Language reads its ScriptLanguage, and the From methods write to it.
        /// </summary>
        private IScriptRun scriptRun;
        private IList<string> files = new List<string>();
        private IList<string> searchPaths = new List<string>();
        private string scriptCode = string.Empty;
        private string expression = string.Empty;
        private string projectName = string.Empty;
        private string projectFileName = string.Empty;
        private string rootNamespace = string.Empty;
        /// <summary>
        /// Keys are lower-cased paths, matching the lookup in GetLastModifiedDate, so paths that
        /// differ only in case still match.
        /// </summary>
        private IDictionary<string, DateTime> fileDates = new Dictionary<string, DateTime>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptSource"/> class.
        /// </summary>
        /// <param name="scriptRun">An instance of the <see cref="IScriptRun"/> interface.</param>
        public ScriptSource(IScriptRun scriptRun)
        {
            this.scriptRun = scriptRun;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptSource"/> class.
        /// </summary>
        /// <param name="source">An instance of the <see cref="ScriptSource"/> class to clone.</param>
        internal ScriptSource(ScriptSource source)
        {
            scriptRun = source.ScriptRun;
            source.Files.CopyTo(files);
            source.SearchPaths.CopyTo(SearchPaths);
            scriptCode = source.ScriptCode;
            expression = source.Expression;
            projectName = source.ProjectName;
            rootNamespace = source.RootNamespace;
            projectFileName = source.ProjectFileName;
            // Write times are recorded at copy time, and HasBeenModified later compares current
            // times against them. Files that are missing at this point get no entry.
            fileDates.Clear();
            foreach (string file in files)
            {
                var fi = new FileInfo(file);
                if (fi.Exists)
                {
                    fileDates[file.ToLower()] = File.GetLastWriteTime(file);
                }
            }
        }

        /// <summary>
        /// Gets a path to Visual Studio project file (*.csproj, *.vbproj), if source from project.
        /// </summary>
        /// <value>The project file path.</value>
        public string ProjectFileName => projectFileName;

        /// <summary>
        /// Gets or sets a name of a project assembly (AssemblyName).
        /// </summary>
        /// <value>Project assembly name.</value>
        public string ProjectName
        {
            get { return projectName; }
            set { projectName = value; }
        }

        /// <summary>
        /// Gets a script language of a project assembly.
        /// </summary>
        /// <value>Project scrip language.</value>
        public ScriptLanguage Language => scriptRun.ScriptLanguage;

        /// <summary>
        /// Gets or sets a namespace that encompasses all top-level declarations in this project assembly.
        /// (RootNamespace)
        /// </summary>
        /// <value>Project root namespace.</value>
        public string RootNamespace
        {
            get { return rootNamespace; }
            set { rootNamespace = value; }
        }

        /// <summary>
        /// Gets a list of script files, if storing any script file.
        /// </summary>
        public IList<string> Files => files;

        /// <summary>
        /// Gets a list of folders used to locate modules outside the application's folder.
        /// </summary>
        public IList<string> SearchPaths => searchPaths;

        /// <summary>
        /// Gets a name of script file, if storing any script file.
        /// </summary>
        public string ScriptFile
        {
            get
            {
                // Returns the first file. FromScriptFile can put a designer file first, in which
                // case that file is returned here.
                if (files.Count <= 0)
                {
                    return string.Empty;
                }

                return files[0];
            }
        }

        /// <summary>
        /// Gets a script code, if storing script code.
        /// </summary>
        public string ScriptCode => scriptCode;

        /// <summary>
        /// Gets an expression that should be evaluate, if storing any expression.
        /// </summary>
        public string Expression => expression;

        /// <summary>
        /// Gets true when source has script project.
        /// </summary>
        public bool HasProject => !string.IsNullOrEmpty(projectFileName) && !string.IsNullOrEmpty(projectName) && files.Count > 0;

        /// <summary>
        /// Gets true when source has script file.
        /// </summary>
        public bool HasScriptFile => !string.IsNullOrEmpty(ScriptFile);

        /// <summary>
        /// Gets true when source has script code.
        /// </summary>
        public bool HasScriptCode => !string.IsNullOrEmpty(scriptCode);

        /// <summary>
        /// Gets true when source has expression to be evaluated.
        /// </summary>
        public bool HasExpression => !string.IsNullOrEmpty(expression);

        /// <summary>
        /// Gets or sets a value indicating whether value manually indicating that the source has changed.
        /// </summary>
        public bool Changed { get; set; }

        /// <summary>
        /// Gets a script run object.
        /// </summary>
        protected IScriptRun ScriptRun => scriptRun;

        /// <summary>
        /// Resets the state of the source to the initial state.
        /// Resets to default value every variable that stores the result of the last setting.
        /// </summary>
        public virtual void Reset()
        {
            // Search paths, recorded file dates and Changed are left untouched.
            files.Clear();
            projectName = string.Empty;
            expression = string.Empty;
            scriptCode = string.Empty;
            projectFileName = string.Empty;
            rootNamespace = string.Empty;
        }
        /// <summary>
        /// Resets to default, then stores source script project and return the value of the same object <see cref="ScriptSource"/> that was called.
        /// </summary>
        /// <param name="projectFileName">A name of script project to store as a source.</param>
        /// <returns>Same object as was called</returns>
        public virtual IScriptSource FromScriptProject(string projectFileName)
        {
            ResetProject();
            this.projectFileName = projectFileName;

            // When the file is missing, only projectFileName is kept. HasProject then stays false
            // because the name and the file list are empty.
            if (!string.IsNullOrEmpty(projectFileName))
            {
                var fi = new FileInfo(projectFileName);
                if (fi.Exists)
                {
                    var dir = Path.GetDirectoryName(projectFileName);

                    var project = ProjectSerializer.LoadProject(projectFileName);
                    // Falls back to the file name without extension. For example, C:\P\Calc.proj
                    // gives "Calc".
                    this.projectName = project.Name ?? Path.GetFileNameWithoutExtension(projectFileName);

                    ScriptLanguage language;
                    // This Enum.TryParse overload is case-sensitive, so the project language must
                    // match an enum member name exactly.
                    if (project.Language == null ||
                        !Enum.TryParse(project.Language, out language))
                    {
                        bool isTypeScript = project.Files != null && project.Files.Any(x => ScriptConsts.DefaultTypeScriptExtension
                                            .Equals(Path.GetExtension(x), StringComparison.OrdinalIgnoreCase));
                        language = isTypeScript ? ScriptLanguage.TypeScript : ScriptLanguage.JavaScript;
                    }

                    // Goes through the runner's setter, which marks the source changed only if the
                    // language differs.
                    scriptRun.ScriptLanguage = language;

                    if (project.Files != null)
                    {
                        foreach (var file in project.Files)
                        {
                            // Project entries are relative to the project folder, and GetFullPath
                            // resolves "..". For example, ..\lib\a.ts in C:\P\App gives
                            // C:\P\lib\a.ts.
                            string path = Path.GetFullPath(Path.Combine(dir, file));
                            files.Add(path);
                        }
                    }

                    // Reading ScriptHost creates the runner's host if none exists yet. Without
                    // host assemblies, the configuration is reset so that assemblies from an
                    // earlier project do not remain.
                    if (project.HostAssemblies != null && project.HostAssemblies.Any())
                        HostItemsConfigurationService.LoadHostItemsFromProject(scriptRun.ScriptHost.HostItemsConfiguration, project, dir);
                    else scriptRun.ScriptHost.HostItemsConfiguration.ResetToDefault();

                    // Overwrites the runner's search paths even when the project supplies none.
                    this.ScriptRun.TypeDefinitionsSearchPaths = project.TypeDefinitionsSearchPaths;
                    this.ScriptRun.ProjectDirectory = Path.GetDirectoryName(projectFileName);
                }
            }

            return this;
        }

        /// <summary>
        /// Resets to default, then stores source script file and return the value of the same object <see cref="ScriptSource"/> that was called.
        /// </summary>
        /// <param name="fileName">A name of script file to store as a source.</param>
        /// <returns>Same object as was called</returns>
        public virtual IScriptSource FromScriptFile(string fileName)
        {
            this.Reset();
            if (!string.IsNullOrEmpty(fileName))
            {
                var ext = Path.GetExtension(fileName);
                // Only .ts and .js, compared ignoring case, change the language. Any other
                // extension keeps the current language.
                if (string.Compare(ext, ScriptConsts.DefaultTypeScriptExtension, true) == 0)
                {
                    scriptRun.ScriptLanguage = ScriptLanguage.TypeScript;
                }
                else if (string.Compare(ext, ScriptConsts.DefaultJavaScriptExtension, true) == 0)
                {
                    scriptRun.ScriptLanguage = ScriptLanguage.JavaScript;
                }

                this.files.Add(fileName);
                // The designer companion is looked up only for rooted paths. For example,
                // C:\S\Form1.ts with C:\S\Form1.Designer.ts present gives the list
                // [Form1.Designer.ts, Form1.ts].
                if (Path.IsPathRooted(fileName))
                {
                    string designFile = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName) + ".Designer" + Path.GetExtension(fileName));
                    var fi = new FileInfo(designFile);
                    if (fi.Exists)
                    {
                        this.files.Insert(0, designFile);
                    }
                }
            }

            return this;
        }

        /// <summary>
        /// Resets to default, then stores script code and return the value of the same object <see cref="ScriptSource"/> that was called.
        /// </summary>
        /// <param name="scriptCode">Script code to store as a source.</param>
        /// <returns>Same object as was called</returns>
        public virtual IScriptSource FromScriptCode(string scriptCode)
        {
            this.Reset();
            this.scriptCode = scriptCode;
            return this;
        }

        /// <summary>
        /// Resets to default, then stores script code and return the value of the same object <see cref="ScriptSource"/> that was called.
        /// </summary>
        /// <param name="scriptCode">Script code to store as a source.</param>
        /// <param name="fileName">A file name to store </param>
        /// <returns>Same object as was called</returns>
        public virtual IScriptSource FromScriptCode(string scriptCode, string fileName) // For compatibility
        {
            Reset();
            this.scriptCode = scriptCode;
            // The name is stored alongside the code, so ScriptFile and Files report it.
            this.files.Add(fileName);
            return this;
        }

        /// <summary>
        /// Resets to default, then stores expression and return the value of the same object <see cref="ScriptSource"/> that was called.
        /// </summary>
        /// <param name="expression">An expression to store as a source.</param>
        /// <returns>Same object as was called</returns>
        public virtual IScriptSource FromExpression(string expression)
        {
            // Files and code are cleared, so after an expression is set the earlier script source
            // is gone.
            this.Reset();
            this.expression = expression;
            return this;
        }

        // Returns last modified date of the specified file (editor filename)
        // when last source setting has been generated.
        public DateTime GetLastModifiedDate(string fileName)
        {
            DateTime result;
            // A file with no recorded date gives DateTime.MinValue, so any existing file compares
            // as modified. A null fileName throws.
            if (!fileDates.TryGetValue(fileName.ToLower(), out result))
            {
                result = DateTime.MinValue;
            }

            return result;
        }

        // Returns true if script file or project has been changed
        // from time of script setting.
        public bool HasBeenModified(IScriptSource other)
        {
            // Any difference in the stored settings counts as a change before file times are
            // checked.
            if (!this.Equals(other))
            {
                return true;
            }

            foreach (string file in files)
            {
                var fi = new FileInfo(file);
                // Files that no longer exist are skipped, so deleting a file alone does not count
                // as a change.
                if (fi.Exists)
                {
                    if (File.GetLastWriteTime(file) != other.GetLastModifiedDate(file))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Resets only variables that stores only project information.
        /// Does not reset variables that stores other types sources.
        /// </summary>
        protected virtual void ResetProject()
        {
            // Currently does exactly what Reset does.
            this.Reset();
        }

        // Checked equality with other.
        public bool Equals(IScriptSource other)
        {
            // Files, search paths, project name and project file name are compared ignoring case.
            // Code, expression and root namespace are compared with case. Language is not
            // compared, because its setter sets Changed instead. A null other throws.
            bool ignoreCase = false;
            return other.Files.EqualsTo(this.Files, true)
                && other.SearchPaths.EqualsTo(this.SearchPaths, true)
                && string.Compare(other.ScriptCode, this.ScriptCode, ignoreCase) == 0
                && string.Compare(other.Expression, this.expression, ignoreCase) == 0
                && string.Compare(other.ProjectName, this.ProjectName, true) == 0
                && string.Compare(other.RootNamespace, this.rootNamespace, ignoreCase) == 0
                && string.Compare(other.ProjectFileName, this.ProjectFileName, true) == 0;
        }

        // Creates copy of this script source object.
        public object Clone()
        {
            // The copy also records the current file write times, which lets it serve as the
            // snapshot for HasBeenModified.
            return new ScriptSource(this);
        }
    }
}

/*
 * Holds what a run should execute, whether a project, script files, inline code or an expression,
 * plus reference and module search paths, and compares itself with an earlier copy. Clone captures
 * the lists, strings and the current write times of files that exist; ScriptHost keeps such a
 * clone after compiling and asks the live source through HasBeenModified whether anything differs.
 * Each From method clears the previous input first, so only one kind of input is active at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Veldevik.Common;
using Veldevik.Scripter;

namespace Veldevik.Scripter.Debugger.Dap
{
    /// <summary>
    /// Represents script source. The default implementation of <see cref="IScriptSource"/>.
    /// </summary>
    public partial class ScriptSource : IScriptSource
    {
        private IScriptRun scriptRun;
        private string frameworkPath;
        private IList<string> files = new List<string>();
        private IList<string> referencesSearchPaths = new List<string>();
        private IList<string> modulesSearchPaths = new List<string>();
        private string scriptCode = string.Empty;
        private string expression = string.Empty;
        private string projectName = string.Empty;
        private string projectFileName = string.Empty;
        /// <summary>
        /// Keyed by lower-cased path and filled only by the copy constructor, so the snapshot, not
        /// the live source, carries the times HasBeenModified compares against.
        /// </summary>
        private IDictionary<string, DateTime> fileDates = new Dictionary<string, DateTime>();
        private IList<string> references = new List<string>();
        private IList<string> imports = new List<string>();

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public ScriptSource(IScriptRun scriptRun)
        {
            this.scriptRun = scriptRun;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <remarks>
        /// This constructor is used to create a new instance
        /// that is a copy of the instance of the class.
        /// </remarks>
        internal ScriptSource(ScriptSource source)
        {
            scriptRun = source.ScriptRun;

            // Files goes into the private list that the date loop below then walks.
            source.Files.CopyTo(files);
            source.References.CopyTo(References);
            source.Imports.CopyTo(Imports);
            source.ReferencesSearchPaths.CopyTo(ReferencesSearchPaths);
            source.ModulesSearchPaths.CopyTo(ModulesSearchPaths);

            scriptCode = source.ScriptCode;
            expression = source.Expression;
            projectName = source.ProjectName;
            projectFileName = source.ProjectFileName;
            StartupFile = source.StartupFile;

            fileDates.Clear();
            foreach (string fnm in files)
            {
                var f = new FileInfo(fnm);

                if (f.Exists)
                {
                    // Lower-cased keys make GetLastModifiedDate lookups ignore path case; files
                    // that do not exist get no entry.
                    fileDates[fnm.ToLower()] = File.GetLastWriteTime(fnm);
                }
            }
        }

        /// <inheritdoc />
        public string ProjectFileName => projectFileName;

        /// <inheritdoc />
        public string ProjectName
        {
            get => projectName;
            set => projectName = value;
        }

        /// <inheritdoc />
        public string? StartupFile { get; set; }

        /// <inheritdoc />
        public IList<string> Files => files;

        /// <inheritdoc />
        public string FrameworkPath
        {
            // Unset or empty falls back to the reference assembly folder the resolver reports.
            get => !string.IsNullOrEmpty(frameworkPath)
                ? frameworkPath
                : AssemblyReferenceResolver.GetPathToDotNetFrameworkReferenceAssemblies();
            set => frameworkPath = value;
        }

        /// <inheritdoc />
        public IList<string> ReferencesSearchPaths => referencesSearchPaths;

        /// <inheritdoc />
        public IList<string> ModulesSearchPaths => modulesSearchPaths;

        /// <inheritdoc />
        public IList<string> References => references;

        /// <inheritdoc />
        public IList<string> Imports => imports;

        /// <inheritdoc />
        public string? ScriptFile => files.Count <= 0 ? string.Empty : files[0];

        /// <inheritdoc />
        public string ScriptCode => scriptCode;

        /// <inheritdoc />
        public string Expression => expression;

        /// <inheritdoc />
        public bool HasProject =>
            !string.IsNullOrEmpty(projectFileName) && !string.IsNullOrEmpty(projectName) && files.Count > 0;

        /// <inheritdoc />
        public bool HasScriptFile => !string.IsNullOrEmpty(ScriptFile);

        /// <inheritdoc />
        public bool HasScriptCode => !string.IsNullOrEmpty(scriptCode);

        /// <inheritdoc />
        public bool HasExpression => !string.IsNullOrEmpty(expression);

        /// <inheritdoc />
        public bool Changed { get; set; }

        protected IScriptRun ScriptRun => scriptRun;

        /// <inheritdoc />
        public virtual void Reset()
        {
            // Clears only the input itself; references, imports, search paths and recorded file
            // dates survive.
            files.Clear();
            projectName = string.Empty;
            StartupFile = null;
            expression = string.Empty;
            scriptCode = string.Empty;
            projectFileName = string.Empty;
        }

        /// <inheritdoc />
        public virtual IScriptSource FromScriptProject(string projectFileName)
        {
            // Null or empty throws ArgumentNullException and a missing file FileNotFoundException,
            // both before any state is cleared.
            if (string.IsNullOrEmpty(projectFileName))
            {
                throw new ArgumentNullException(nameof(projectFileName));
            }

            if (!File.Exists(projectFileName))
            {
                throw new FileNotFoundException();
            }

            // The name is stored after the reset, since Reset empties projectFileName, and only
            // then handed to LoadProject.
            ResetProject();

            this.projectFileName = projectFileName;

            LoadProject(projectFileName);

            return this;
        }

        /// <inheritdoc />
        public virtual IScriptSource FromScriptFile(string fileName)
        {
            // The previous input is cleared even when fileName is empty or the file is missing,
            // which leaves Files empty.
            Reset();

            if (!string.IsNullOrEmpty(fileName))
            {
                var scriptFileInfo = new FileInfo(fileName);

                if (scriptFileInfo.Exists)
                {
                    this.files.Add(fileName);

                    // A companion such as "Form1.Designer.py" beside "Form1.py" goes first, making
                    // it ScriptFile and leaving the named file second.
                    string designerFileName =
                       Path.Combine(
                       Path.GetDirectoryName(fileName),
                       Path.GetFileNameWithoutExtension(fileName) + ".Designer" + Path.GetExtension(fileName));

                    var designerFileInfo = new FileInfo(designerFileName);

                    if (designerFileInfo.Exists)
                    {
                        this.files.Insert(0, designerFileName);
                    }
                }
            }

            return this;
        }

        /// <inheritdoc />
        public virtual IScriptSource FromScriptCode(string scriptCode)
        {
            Reset();

            this.scriptCode = scriptCode;
            return this;
        }

        /// <inheritdoc />
        public virtual IScriptSource FromExpression(string? expression)
        {
            Reset();
            this.expression = expression;
            return this;
        }

        /// <inheritdoc />
        public DateTime GetLastModifiedDate(string fileName)
        {
            // Unknown files give DateTime.MinValue, which no real write time matches, so a file
            // absent from the snapshot reads as modified.
            if (!fileDates.TryGetValue(fileName.ToLower(), out DateTime d))
            {
                d = DateTime.MinValue;
            }

            return d;
        }

        /// <inheritdoc />
        public bool HasBeenModified(IScriptSource other)
        {
            // Any difference in lists or names counts as a change; otherwise each file that exists
            // now is checked against the time recorded in other, and files that no longer exist
            // are skipped.
            if (!Equals(other))
            {
                return true;
            }

            foreach (string fnm in files)
            {
                var f = new FileInfo(fnm);

                if (f.Exists)
                {
                    if (File.GetLastWriteTime(fnm) != other.GetLastModifiedDate(fnm))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <inheritdoc />
        protected virtual void ResetProject()
        {
            Reset();
        }

        /// <inheritdoc />
        public bool Equals(IScriptSource? other)
        {
            // Script code and expression compare case-sensitively, while project name, startup
            // file and project file name ignore case; References and Imports are not compared.
            var ignoreCase = false;

            return
                other != null &&
                other.Files.EqualsTo(Files, true) &&
                other.ReferencesSearchPaths.EqualsTo(ReferencesSearchPaths, true) &&
                other.ModulesSearchPaths.EqualsTo(ModulesSearchPaths, true) &&
                string.Compare(other.ScriptCode, ScriptCode, ignoreCase) == 0 &&
                string.Compare(other.Expression, expression, ignoreCase) == 0 &&
                string.Compare(other.ProjectName, ProjectName, true) == 0 &&
                string.Compare(other.StartupFile, StartupFile, true) == 0 &&
                string.Compare(other.ProjectFileName, ProjectFileName, true) == 0;
        }

        /// <summary>
        /// Goes through the copy constructor, so the copy records file write times as of this call.
        /// </summary>
        public object Clone() => new ScriptSource(this);
    }
}

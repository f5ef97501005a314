using System;
using System.Collections.Generic;
using System.IO;
using Veldevik.Common;
using Veldevik.Common.Projects.DotNet;
using Veldevik.Common.Python;

namespace Veldevik.Scripter.IronPython
{
    /// <summary>
    /// Describes what to run: files, inline code, an expression or a project, plus references and
    /// search paths.
    /// </summary>
    public class ScriptSource : IScriptSource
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

        private IDictionary<string, DateTime> fileDates = new Dictionary<string, DateTime>();

        private IList<string> references = new List<string>();

        private IList<string> imports = new List<string>();

        public Framework ReferencedFrameworks { get; set; } = Framework.System;

        public ScriptSource(IScriptRun scriptRun)
        {
            this.scriptRun = scriptRun;
        }

        /// <summary>
        /// Clone constructor; the file list is copied before dates are taken, and only existing
        /// files get a date.
        /// </summary>
        internal ScriptSource(ScriptSource source)
        {
            scriptRun = source.ScriptRun;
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
            foreach (var f in files)
            {
                if (new FileInfo(f).Exists)
                    fileDates[f.ToLower()] = File.GetLastWriteTime(f);
            }
        }

        public string ProjectFileName
        {
            get { return projectFileName; }
        }

        public string ProjectName
        {
            get
            {
                return projectName;
            }

            set
            {
                projectName = value;
            }
        }

        public string StartupFile
        {
            get;
            set;
        }

        public IList<string> Files
        {
            get { return files; }
        }

        public string FrameworkPath
        {
            // Falls back to the latest reference assemblies whenever no explicit path is set.
            get => !string.IsNullOrEmpty(frameworkPath)
                ? frameworkPath
                : AssemblyReferenceResolver
                    .GetPathToDotNetFrameworkReferenceAssemblies(TargetNETFrameworkVersion.Latest);
            set => frameworkPath = value;
        }

        public IList<string> ReferencesSearchPaths
        {
            get { return referencesSearchPaths; }
        }

        public IList<string> ModulesSearchPaths
        {
            get { return modulesSearchPaths; }
        }

        public IList<string> References
        {
            get { return references; }
        }

        public IList<string> Imports
        {
            get { return imports; }
        }

        /// <summary>
        /// The first file is the one used as the script file, which may be an inserted designer
        /// file.
        /// </summary>
        public string ScriptFile
        {
            get
            {
                if (files.Count > 0)
                    return files[0];
                return string.Empty;
            }
        }

        public string ScriptCode
        {
            get
            {
                return scriptCode;
            }
        }

        public string Expression
        {
            get
            {
                return expression;
            }
        }

        public bool HasProject
        {
            get
            {
                // A project counts only with a file name, a name and at least one file.
                return !string.IsNullOrEmpty(projectFileName) && !string.IsNullOrEmpty(projectName) && files.Count > 0;
            }
        }

        public bool HasScriptFile
        {
            get
            {
                return !string.IsNullOrEmpty(ScriptFile);
            }
        }

        public bool HasScriptCode
        {
            get
            {
                return !string.IsNullOrEmpty(scriptCode);
            }
        }

        public bool HasExpression
        {
            get
            {
                return !string.IsNullOrEmpty(expression);
            }
        }

        public bool Changed
        {
            get;
            set;
        }

        protected IScriptRun ScriptRun
        {
            get { return scriptRun; }
        }

        /// <summary>
        /// References, imports and reference search paths are kept; Changed is not cleared.
        /// </summary>
        public virtual void Reset()
        {
            files.Clear();
            modulesSearchPaths.Clear();
            projectName = string.Empty;
            StartupFile = null;
            expression = string.Empty;
            scriptCode = string.Empty;
            projectFileName = string.Empty;
        }

        public virtual IScriptSource FromScriptProject(string projectFileName)
        {
            // Checks come before ResetProject so a bad name leaves the current source untouched.
            if (string.IsNullOrEmpty(projectFileName))
                throw new ArgumentNullException("projectFileName");

            if (!File.Exists(projectFileName))
                throw new FileNotFoundException();

            ResetProject();

            this.projectFileName = projectFileName;

            new ProjectLoader(this).Load(projectFileName);

            return this;
        }

        public virtual IScriptSource FromScriptFile(string fileName)
        {
            Reset();

            if (!string.IsNullOrEmpty(fileName))
            {
                files.Add(fileName);
                // Designer file and module path only apply to rooted paths; relative names are
                // added as given.
                if (Path.IsPathRooted(fileName))
                {
                    var script = Path.Combine(
                        Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName) +
                        "_Designer" + Path.GetExtension(fileName));

                    // A companion like "a_Designer.py" beside "a.py" is run first so the main file
                    // can use its names.
                    if (new FileInfo(script).Exists)
                    {
                        files.Insert(0, script);
                    }

                    ModulesSearchPaths.Add(Path.GetDirectoryName(fileName));
                }
            }

            return this;
        }

        public virtual IScriptSource FromScriptCode(string scriptCode)
        {
            Reset();
            this.scriptCode = scriptCode;
            return this;
        }

        public virtual IScriptSource FromScriptCode(string scriptCode, string fileName)
        {
            Reset();
            this.scriptCode = scriptCode;

            if (!string.IsNullOrEmpty(fileName))
            {
                files.Add(fileName);

                if (Path.IsPathRooted(fileName))
                {
                    ModulesSearchPaths.Add(Path.GetDirectoryName(fileName));
                }
            }

            return this;
        }

        public virtual IScriptSource FromExpression(string expression)
        {
            Reset();
            this.expression = expression;
            return this;
        }

        public DateTime GetLastModifiedDate(string fileName)
        {
            DateTime result;
            // Unknown files give DateTime.MinValue, which counts as modified against any existing
            // file's write time.
            if (!fileDates.TryGetValue(fileName.ToLower(), out result))
                result = DateTime.MinValue;
            return result;
        }

        /// <summary>
        /// True when contents differ or an existing file's write time differs from the other's
        /// recorded date.
        /// </summary>
        public bool HasBeenModified(IScriptSource other)
        {
            if (!Equals(other))
                return true;

            foreach (string file in files)
            {
                var fi = new FileInfo(file);
                if (fi.Exists && File.GetLastWriteTime(file) != other.GetLastModifiedDate(file))
                    return true;
            }

            return false;
        }

        protected virtual void ResetProject()
        {
            Reset();
        }

        public bool Equals(IScriptSource other)
        {
            // Script code and expression compare case-sensitively; names and paths ignore case.
            bool ignoreCase = false;
            // Frameworks, references and imports are not compared, so changing only those does not
            // count as a change.
            return other.Files.EqualsTo(Files, true) &&
                other.ReferencesSearchPaths.EqualsTo(ReferencesSearchPaths, true) &&
                other.ModulesSearchPaths.EqualsTo(ModulesSearchPaths, true) &&
                (string.Compare(other.ScriptCode, ScriptCode, ignoreCase) == 0) &&
                (string.Compare(other.Expression, expression, ignoreCase) == 0) &&
                (string.Compare(other.ProjectName, ProjectName, ignoreCase: true) == 0) &&
                (string.Compare(other.StartupFile, StartupFile, ignoreCase: true) == 0) &&
                (string.Compare(other.ProjectFileName, ProjectFileName, ignoreCase: true) == 0);
        }

        /// <summary>
        /// Copies lists into new ones and records the current file dates.
        /// </summary>
        public object Clone()
        {
            return new ScriptSource(this);
        }
    }
}

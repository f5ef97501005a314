/*
 * A designer component that a caller configures and runs Python scripts through. Its ScriptSource
 * holds what to run. The lazily created ScriptHost, by default a PythonScriptHost built with this
 * object, does the compiling and running, and the Run, Evaluate and Compile methods forward to it.
 * The On... methods raise the matching events and update the executed flag. LoadScript and
 * OnResolveReference let event handlers supply script text and assembly locations before the
 * defaults apply.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Drawing;
using Veldevik.Common;
using Veldevik.Common.License;
using Veldevik.Common.Python;
using Veldevik.Scripter.Python.License;
using Python.Runtime;

namespace Veldevik.Scripter.Python
{
    [ToolboxBitmap(typeof(ScriptRun), "Images.ScriptRun.Python.Icon.bmp")]
    [ToolboxItem(true)]
    [DesignerCategory("Code")]
    [LicenseProvider(typeof(ScripterLicenseProvider))]
    public class ScriptRun : Component, IScriptRun
    {
        /// <summary>
        /// Created on the first ScriptHost read, so Compiled, Reset and Dispose can find it null
        /// until then.
        /// </summary>
        private IScriptHost scriptHost;

        private IScriptSource scriptSource;

        /// <summary>
        /// Set by OnScriptExecuted and cleared again by OnScriptCompiled.
        /// </summary>
        private bool executed;

        private ICodeEnvironment codeEnvironment;

        public ScriptRun(IContainer container)
            : this()
        {
            // Registers with the designer container so that the container disposes this component.
            container.Add(this);
        }

        /// <summary>
        /// GlobalItems hands out this same list, so callers add and remove items on it directly.
        /// </summary>
        private IList<IScriptGlobalItem> globalItems = new List<IScriptGlobalItem>();

        public ScriptRun()
        {
            // The license is checked first, ahead of creating the source.
            ComponentLicenseManager.ValidateLicense(typeof(ScriptRun), this);

            // Goes through the virtual factory so derived classes can supply their own
            // IScriptSource.
            scriptSource = CreateScriptSource();

            LoadUserTypeDefinitions = true;
            AutoGenerateTypeDefinitions = true;
        }

        [Description("Occurs when the script engine running successfully.")]
        public event EventHandler ScriptCompiled;

        [Description("Occurs when the script engine running is failed.")]
        public event EventHandler<ScriptErrorEventArgs> ScriptError;

        [Description("Occurs when the script engine script engine is reset.")]
        public event EventHandler ScriptReset;

        [Description("Occurs when script engine executes the script.")]
        public event EventHandler ScriptExecuted;

        [Description("Occurs when assembly reference needs to be resolved.")]
        public event EventHandler<ResolveReferenceEventArgs> ReferenceResolve;

        [Description("Occurs when script code is loaded from file.")]
        public event EventHandler<FileLoadEventArgs> FileLoad;

        [Description("Occurs when script engine tries to running script.")]
        public event EventHandler ScriptRunning;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual IScriptHost ScriptHost
        {
            get
            {
                // The host is created lazily through the virtual CreateScriptHost; the setter
                // replaces the host without disposing the old one.
                if (scriptHost == null)
                    scriptHost = CreateScriptHost();
                return scriptHost;
            }

            set
            {
                scriptHost = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IScriptSource ScriptSource
        {
            get { return scriptSource; }
        }

        IScriptSourceBase IScriptRunBase.ScriptSource => ScriptSource;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool CaseSensitive
        {
            // Always true, because Python names are case-sensitive.
            get { return true; }
        }

        /// <summary>
        /// False until a host exists, even when a source has been set.
        /// </summary>
        [Browsable(false)]
        public virtual bool Compiled => scriptHost != null && scriptHost.Compiled;

        [Browsable(false)]
        public IList<IScriptGlobalItem> GlobalItems
        {
            get { return globalItems; }
        }

        [Browsable(false)]
        public virtual bool Executed
        {
            get { return executed; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IEnumerable<string> TypeDefinitionsSearchPaths
        {
            get;
            set;
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool LoadUserTypeDefinitions
        {
            get;
            set;
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool AutoGenerateTypeDefinitions
        {
            get;
            set;
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ProjectDirectory
        {
            get;
            set;
        }

        [Browsable(false)]
        public ICodeEnvironment CodeEnvironment
        {
            get
            {
                // Created once on first access and bound to this component.
                if (codeEnvironment == null)
                    codeEnvironment = new ScriptCodeEnvironment(this);
                return codeEnvironment;
            }
        }

        public virtual void OnScriptCompiled()
        {
            // A new compilation invalidates any earlier execution.
            executed = false;
            ScriptCompiled?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnScriptRunning()
        {
            ScriptRunning?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnScriptExecuted()
        {
            executed = true;
            ScriptExecuted?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnScriptError(ScriptErrorEventArgs e)
        {
            ScriptError?.Invoke(this, e);
        }

        public virtual void OnScriptReset()
        {
            ScriptReset?.Invoke(this, EventArgs.Empty);
        }

        public virtual string OnFileLoad(string fileName)
        {
            // Returns text only when a handler sets Handled. With no handler, or with Handled left
            // false, null tells LoadScript to read the disk.
            if (FileLoad != null)
            {
                var args = new FileLoadEventArgs(fileName);
                FileLoad(this, args);
                if (args.Handled)
                    return args.Text;
            }

            return null;
        }

        public virtual object Run()
        {
            // The host's own result is not passed on; callers always get null.
            ScriptHost.Run();
            return null;
        }

        public virtual int RunProcess(string[] args = null, bool wait = true)
        {
            return ScriptHost.RunProcess(args, wait);
        }

        public virtual Task RunAsync(CancellationToken cancellationToken = default)
        {
            return ScriptHost.RunAsync(cancellationToken);
        }

        public virtual object RunFunction(string function, object[] args = null)
        {
            return ScriptHost.RunFunction(function, args);
        }

        public Task<object> RunFunctionAsync(
            string function,
            object[] args = null,
            CancellationToken cancellationToken = default)
        {
            return ScriptHost.RunFunctionAsync(function, args, cancellationToken);
        }

        public object EvaluateExpression(string expression)
        {
            return ScriptHost.EvaluateExpression(expression);
        }

        public Task<object> EvaluateExpressionAsync(
            string expression,
            CancellationToken cancellationToken = default)
        {
            return ScriptHost.EvaluateExpressionAsync(expression, cancellationToken);
        }

        public virtual string LoadScript(string fileName)
        {
            // The order is: FileLoad handler text, then the file on disk, then an empty string. A
            // missing file or an empty name gives empty text rather than an error.
            if (!string.IsNullOrEmpty(fileName))
            {
                var result = OnFileLoad(fileName);
                if (result != null)
                    return result;
                if (new System.IO.FileInfo(fileName).Exists)
                    return System.IO.File.ReadAllText(fileName);
            }

            return string.Empty;
        }

        public virtual bool Compile()
        {
            return ScriptHost.Compile();
        }

        public virtual void Reset()
        {
            // ScriptReset fires even when no host was ever created.
            if (scriptHost != null)
                scriptHost.Reset();
            OnScriptReset();
        }

        public virtual IScriptHost CreateScriptHost()
        {
            return new PythonScriptHost(this);
        }

        public virtual bool OnResolveReference(string reference, out string assemblyLocation)
        {
            assemblyLocation = null;
            if (ReferenceResolve != null)
            {
                var args = new ResolveReferenceEventArgs(reference);
                ReferenceResolve(this, args);
                // Handled alone decides success; AssemblyLocation is passed through as the handler
                // left it, possibly null.
                if (args.Handled)
                {
                    assemblyLocation = args.AssemblyLocation;
                    return true;
                }
            }

            return false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (scriptHost != null)
                    scriptHost.Dispose();
                // The field is nulled, so a later ScriptHost read would build a new host.
                scriptHost = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Called from the constructor, before derived constructors run.
        /// </summary>
        protected virtual IScriptSource CreateScriptSource()
        {
            return new ScriptSource(this);
        }
    }
}

/*
 * A component that holds one script source and lazily builds a script host, then passes every
 * compile, run and evaluate call on to that host. The host reports back through the public On*
 * methods, which raise the matching events and track whether the script has run since the last
 * compile. File loading and reference resolution ask event handlers first and use a default only
 * when no handler marks the request handled. The host is built on first access to ScriptHost, can
 * be replaced through its setter, and is disposed and dropped in Dispose.
 */
using Veldevik.Common;
using Veldevik.Common.License;
using Veldevik.Common.Python;
using Veldevik.Scripter.IronPython.License;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Veldevik.Scripter.IronPython
{
    /// <summary>
    /// Represents the component which can load and run IronPython script code,
    /// reference and use assemblies in the script code.
    /// </summary>
    [ToolboxItem(true)]
    [DesignerCategory("Code")]
    [LicenseProvider(typeof(ScripterLicenseProvider))]
    public class ScriptRun : Component, IScriptRun, IScriptRunBase
    {
        /// <summary>
        /// Null until first read through ScriptHost, and again after Dispose or after null is
        /// assigned, so the next read builds a fresh host.
        /// </summary>
        private IScriptHost? scriptHost;
        /// <summary>
        /// Created once in the constructor and never replaced, so callers that hold it see every
        /// later change to the source.
        /// </summary>
        private readonly IScriptSource scriptSource;
        /// <summary>
        /// Cleared by OnScriptCompiled and set by OnScriptExecuted.
        /// </summary>
        private bool executed;
        private ICodeEnvironment? codeEnvironment;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptRun"/> class.
        /// </summary>
        /// <param name="container"> The container. </param>
        public ScriptRun(IContainer container)
            : this()
        {
            // The chained parameterless constructor has already run the license check and built
            // the source before the component joins the container.
            container.Add(this);
        }

        /// <summary>
        /// Exposed directly through GlobalItems, so callers add and remove items on this same list.
        /// </summary>
        private IList<IScriptGlobalItem> globalItems
            = new List<IScriptGlobalItem>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptRun"/> class.
        /// </summary>
        public ScriptRun()
        {
            // This runs before the source is created, so if the check throws, the constructor
            // fails and no instance is returned.
            ComponentLicenseManager.ValidateLicense(typeof(ScriptRun), this);
            scriptSource = CreateScriptSource();
        }

        /// <inheritdoc />
        [Description("Occurs when the script engine running successfully.")]
        public event EventHandler? ScriptCompiled;

        /// <inheritdoc />
        [Description("Occurs when the script engine running is failed.")]
        public event EventHandler<ScriptErrorEventArgs>? ScriptError;

        /// <inheritdoc />
        [Description("Occurs when the script engine script engine is reset.")]
        public event EventHandler? ScriptReset;

        /// <inheritdoc />
        [Description("Occurs when script engine executes the script.")]
        public event EventHandler? ScriptExecuted;

        /// <inheritdoc />
        [Description("Occurs when assembly reference needs to be resolved.")]
        public event EventHandler<ResolveReferenceEventArgs>? ReferenceResolve;

        /// <inheritdoc />
        [Description("Occurs when script code is loaded from file.")]
        public event EventHandler<FileLoadEventArgs>? FileLoad;

        /// <inheritdoc />
        [Description("Occurs when script engine tries to running script.")]
        public event EventHandler? ScriptRunning;

        /// <inheritdoc />
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual IScriptHost ScriptHost
        {
            get
            {
                // Building the host here lets a derived class choose the host type through
                // CreateScriptHost.
                scriptHost ??= CreateScriptHost();
                return scriptHost;
            }

            set
            {
                // Assigning null does not keep the host away; the next read builds a new one.
                scriptHost = value;
            }
        }

        /// <inheritdoc />
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IScriptSource ScriptSource => scriptSource;

        /// <summary>
        /// Returns the same object as the public property, typed as the base interface.
        /// </summary>
        IScriptSourceBase IScriptRunBase.ScriptSource => ScriptSource;

        /// <inheritdoc />
        [Browsable(false)]
        public virtual bool Compiled => scriptHost?.Compiled == true;

        /// <inheritdoc />
        [Browsable(false)]
        public IList<IScriptGlobalItem> GlobalItems => globalItems;

        /// <inheritdoc />
        [Browsable(false)]
        public virtual bool Executed => executed;

        /// <inheritdoc />
        [Browsable(false)]
        public ICodeEnvironment CodeEnvironment
        {
            get
            {
                // Built on first access and kept for the lifetime of the component.
                codeEnvironment ??= new ScriptCodeEnvironment(this);
                return codeEnvironment;
            }
        }

        /// <inheritdoc />
        public virtual void OnScriptCompiled()
        {
            // A new compile means the earlier run no longer counts, so Executed reads false until
            // the next OnScriptExecuted.
            executed = false;
            ScriptCompiled?.Invoke(this, EventArgs.Empty);
        }

        /// <inheritdoc />
        public virtual void OnScriptRunning()
        {
            ScriptRunning?.Invoke(this, EventArgs.Empty);
        }

        /// <inheritdoc />
        public virtual void OnScriptExecuted()
        {
            executed = true;
            ScriptExecuted?.Invoke(this, EventArgs.Empty);
        }

        /// <inheritdoc />
        public virtual void OnScriptError(ScriptErrorEventArgs e)
        {
            ScriptError?.Invoke(this, e);
        }

        /// <inheritdoc />
        public virtual void OnScriptReset()
        {
            ScriptReset?.Invoke(this, EventArgs.Empty);
        }

        /// <inheritdoc />
        public virtual string? OnFileLoad(string fileName)
        {
            if (FileLoad is not null)
            {
                var args = new FileLoadEventArgs(fileName);
                FileLoad(this, args);
                // A handler must set Handled for its text to be used; otherwise null tells
                // LoadScript to read the file itself.
                return args.Handled ? args.Text : null;
            }

            // Null also when no handler is attached.
            return null;
        }

        /// <inheritdoc />
        public virtual object? Run()
        {
            // Calling through the property builds the host if it is missing; the host call is made
            // only for its effect, and this method always returns null.
            ScriptHost.Run();
            return null;
        }

        /// <inheritdoc />
        public virtual int RunProcess(string[]? args = null, bool wait = true)
        {
            return ScriptHost.RunProcess(args, wait);
        }

        /// <inheritdoc />
        public virtual Task RunAsync(CancellationToken cancellationToken = default)
        {
            return ScriptHost.RunAsync(cancellationToken);
        }

        /// <inheritdoc />
        public virtual object? RunFunction(string function, object[]? args = null)
        {
            return ScriptHost.RunFunction(function, args);
        }

        /// <inheritdoc />
        public Task<object?> RunFunctionAsync(
            string function,
            object[]? args = null,
            CancellationToken cancellationToken = default)
        {
            return ScriptHost.RunFunctionAsync(function, args, cancellationToken);
        }

        /// <inheritdoc />
        public object? EvaluateExpression(string expression)
        {
            return ScriptHost.EvaluateExpression(expression);
        }

        /// <inheritdoc />
        public Task<object?> EvaluateExpressionAsync(
            string expression,
            CancellationToken cancellationToken = default)
        {
            return ScriptHost.EvaluateExpressionAsync(expression, cancellationToken);
        }

        /// <inheritdoc />
        public virtual string LoadScript(string? fileName)
        {
            // Null or empty names skip both the event and the disk and yield an empty string.
            if (!string.IsNullOrEmpty(fileName))
            {
                // Handled text from FileLoad wins even if a file exists at that path, so a handler
                // can serve text from memory.
                var text = OnFileLoad(fileName);
                if (text is not null)
                    return text;
                // A missing file is not an error: for example, a name that no handler serves and
                // that does not exist on disk returns an empty string.
                if (new FileInfo(fileName).Exists)
                    return File.ReadAllText(fileName);
            }

            return string.Empty;
        }

        /// <inheritdoc />
        public virtual bool Compile()
        {
            return ScriptHost.Compile();
        }

        /// <inheritdoc />
        public virtual void Reset()
        {
            // Uses the field, so resetting before any host exists builds none, yet ScriptReset is
            // still raised.
            scriptHost?.Reset();
            OnScriptReset();
        }

        /// <summary>
        /// Creates the script host.
        /// </summary>
        public virtual IScriptHost CreateScriptHost()
        {
            // Passes this component so the host can reach the source and the On* callbacks.
            return new IronPythonScriptHost(this);
        }

        /// <inheritdoc />
        public virtual bool OnResolveReference(string reference,
            out string? assemblyLocation)
        {
            // Assigned first so that every return path leaves the out value set.
            assemblyLocation = null;
            if (ReferenceResolve is not null)
            {
                var args = new ResolveReferenceEventArgs(reference);
                ReferenceResolve(this, args);
                // Only a handled request returns true, with whatever location the handler
                // supplied; an unhandled one gives false and null.
                if (args.Handled == true)
                {
                    assemblyLocation = args.AssemblyLocation;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Releases the resources used by this <see cref="ScriptRun"/> class instance.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged
        /// resources; False to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                scriptHost?.Dispose();
                // Clearing the field means a later ScriptHost read builds a new host instead of
                // returning the disposed one.
                scriptHost = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the script source.
        /// </summary>
        protected virtual IScriptSource CreateScriptSource()
        {
            // Virtual, so a derived component can supply its own source type; it is called from
            // the constructor, before any derived constructor body runs.
            return new ScriptSource(this);
        }
    }
}

/*
 * A component that can be placed in a designer and fronts a script run. It owns the script source,
 * creates the script host on first use (a DapScriptHost unless CreateScriptHost is overridden) and
 * delegates compile, run and evaluate calls to it. The host calls back into the On methods, which
 * track whether the script has executed and raise the matching events. Hooks for loading script
 * text and resolving references let handlers supply results before the file system is used.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Scripter;

namespace Veldevik.Scripter.Debugger.Dap
{
    [ToolboxBitmap(typeof(ScriptRun), "Images.ScriptRun.Python.Icon.bmp")]
    [ToolboxItem(true)]
    [DesignerCategory("Code")]
    public class ScriptRun : Component, IScriptRun
    {
        /// <summary>
        /// Null until ScriptHost is first read; Dispose sets it back to null.
        /// </summary>
        private IScriptHost? scriptHost;
        private IScriptSource scriptSource;
        /// <summary>
        /// Cleared by OnScriptCompiled and set by OnScriptExecuted, so Executed is true only after
        /// an execution that followed the latest compile.
        /// </summary>
        private bool executed;

        /// <summary>
        /// Adding to the container lets it dispose this component, which in turn disposes the host.
        /// </summary>
        public ScriptRun(System.ComponentModel.IContainer container)
            : this() => container.Add(this);

        private IList<IScriptGlobalItem> globalItems = new List<IScriptGlobalItem>();

        public ScriptRun()
        {
            // Created once and never replaced, so ScriptSource returns the same instance for the
            // run's whole life.
            this.scriptSource = CreateScriptSource();
            LoadUserTypeDefinitions = true;
            AutoGenerateTypeDefinitions = true;
        }

        [Description("Occurs when the script engine running successfully.")]
        public event EventHandler? ScriptCompiled;

        [Description("Occurs when the script engine running is failed.")]
        public event EventHandler<ScriptErrorEventArgs>? ScriptError;

        [Description("Occurs when the script engine script engine is reset.")]
        public event EventHandler? ScriptReset;

        [Description("Occurs when script engine executes the script.")]
        public event EventHandler? ScriptExecuted;

        [Description("Occurs when assembly reference needs to be resolved.")]
        public event EventHandler<ResolveReferenceEventArgs>? ReferenceResolve;

        [Description("Occurs when script code is loaded from file.")]
        public event EventHandler<FileLoadEventArgs>? FileLoad;

        [Description("Occurs when script engine tries to running script.")]
        public event EventHandler? ScriptRunning;

        /// <inheritdoc />
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual IScriptHost ScriptHost
        {
            get
            {
                // Reading this property always yields a host; assigning null makes the next read
                // create a fresh one.
                if (scriptHost == null)
                {
                    scriptHost = CreateScriptHost();
                }

                return scriptHost;
            }

            set => scriptHost = value;
        }

        /// <inheritdoc />
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IScriptSource ScriptSource => scriptSource;

        IScriptSourceBase IScriptRunBase.ScriptSource => ScriptSource;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool CaseSensitive { get; } = true;

        /// <inheritdoc />
        [Browsable(false)]
        public virtual bool Compiled => scriptHost != null && scriptHost.Compiled;

        /// <inheritdoc />
        [Browsable(false)]
        public IList<IScriptGlobalItem> GlobalItems => globalItems;

        [Browsable(false)]
        public virtual bool Executed => executed;

        /// <summary>
        /// Gets or sets a value indicating where to search referenced files.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IEnumerable<string> TypeDefinitionsSearchPaths { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to load predefined user type definitions.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool LoadUserTypeDefinitions { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to generate type definitions.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool AutoGenerateTypeDefinitions { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string? ProjectDirectory { get; set; }

        /// <inheritdoc />
        public virtual void OnScriptCompiled()
        {
            // A fresh compile means the new code has not run yet.
            executed = false;

            if (ScriptCompiled != null)
            {
                ScriptCompiled(this, EventArgs.Empty);
            }
        }

        /// <inheritdoc />
        public virtual void OnScriptRunning()
        {
            if (ScriptRunning != null)
            {
                ScriptRunning(this, EventArgs.Empty);
            }
        }

        /// <inheritdoc />
        public virtual void OnScriptExecuted()
        {
            executed = true;

            if (ScriptExecuted != null)
            {
                ScriptExecuted(this, EventArgs.Empty);
            }
        }

        /// <inheritdoc />
        public virtual void OnScriptError(ScriptErrorEventArgs e)
        {
            if (ScriptError != null)
            {
                ScriptError(this, e);
            }
        }

        /// <inheritdoc />
        public virtual void OnScriptReset()
        {
            if (ScriptReset != null)
            {
                ScriptReset(this, EventArgs.Empty);
            }
        }

        /// <inheritdoc />
        public virtual string? OnFileLoad(string fileName)
        {
            // Without handlers, or when none sets Handled, null tells LoadScript to read the file
            // itself; a handler that sets Handled but leaves Text null is treated the same way.
            if (FileLoad != null)
            {
                var e = new FileLoadEventArgs(fileName);
                FileLoad(this, e);

                if (e.Handled)
                {
                    return e.Text;
                }
            }

            return null;
        }

        /// <inheritdoc />
        public virtual object? Run()
        {
            // The host's Run returns nothing, so this always yields null.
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
        public virtual object RunFunction(string function, object?[]? args = null)
        {
            return ScriptHost.RunFunction(function, args);
        }

        /// <inheritdoc />
        public Task<object> RunFunctionAsync(string function, object[]? args = null, CancellationToken cancellationToken = default)
        {
            return ScriptHost.RunFunctionAsync(function, args, cancellationToken);
        }

        /// <inheritdoc />
        public object EvaluateExpression(string expression)
        {
            return ScriptHost.EvaluateExpression(expression);
        }

        /// <inheritdoc />
        public Task<object> EvaluateExpressionAsync(string expression, CancellationToken cancellationToken = default)
        {
            return ScriptHost.EvaluateExpressionAsync(expression, cancellationToken);
        }

        /// <inheritdoc />
        public virtual string LoadScript(string fileName)
        {
            // Null or empty names and missing files give an empty string instead of an exception;
            // text from a FileLoad handler wins over the file's content.
            if (!string.IsNullOrEmpty(fileName))
            {
                string? res = OnFileLoad(fileName);
                if (res != null)
                {
                    return res;
                }

                var f = new FileInfo(fileName);

                if (f.Exists)
                {
                    return File.ReadAllText(fileName);
                }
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
            // Only an existing host is reset, so Reset never creates one, and ScriptReset fires
            // either way.
            if (scriptHost != null)
            {
                scriptHost.Reset();
            }

            OnScriptReset();
        }

        /// <summary>
        /// The ScriptHost getter calls this whenever its field is null; override to supply another
        /// IScriptHost.
        /// </summary>
        public virtual IScriptHost CreateScriptHost() => new DapScriptHost(this);

        /// <inheritdoc />
        public virtual bool OnResolveReference(string reference, out string? assemblyLocation)
        {
            // Only a handler that sets Handled makes this return true, and its AssemblyLocation is
            // passed out then even if null.
            assemblyLocation = null;

            if (ReferenceResolve != null)
            {
                var e = new ResolveReferenceEventArgs(reference);
                ReferenceResolve(this, e);

                if (e.Handled)
                {
                    assemblyLocation = e.AssemblyLocation;
                    return true;
                }
            }

            return false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // After this the field is null, so reading ScriptHost again creates a new host.
                if (scriptHost != null)
                {
                    scriptHost.Dispose();
                }

                scriptHost = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates script source.
        /// </summary>
        /// <remarks>
        /// Provides an ability for derived classes to create specialized engine source.
        /// </remarks>
        protected virtual IScriptSource CreateScriptSource() => new ScriptSource(this);
    }
}

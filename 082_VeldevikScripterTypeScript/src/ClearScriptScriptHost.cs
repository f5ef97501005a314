using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Veldevik.Common;
using Veldevik.Common.TypeScript;
using Microsoft.ClearScript;
using Microsoft.ClearScript.V8;

namespace Veldevik.Scripter.TypeScript
{
    /// <summary>
    /// The default script host: compiles the source to JavaScript (with source maps) and runs the
    /// compiled files in a V8 engine (ClearScript) that holds the host items. When the script run
    /// waits for a debugger on start, the engine listens for a V8 inspector (Chrome DevTools
    /// Protocol) client on the loopback port <see cref="DebugPort"/> and pauses before the first line
    /// (for a debugger attached before the run, at a <c>debugger</c> statement run first).
    /// </summary>
    public class ClearScriptScriptHost : ScriptHost
    {
        /// <summary>
        /// The port of the V8 inspector when the script waits for a debugger (the TypeScript debugger attaches there).
        /// </summary>
        public const int DebugPort = 4545;

        private const string DebuggerStartDocumentName = "VeldevikDebuggerStart.js";

        private readonly ClearScriptHostItemsService hostItemsService = new ClearScriptHostItemsService();
        private readonly DynamicMethodInvoker methodInvoker = new DynamicMethodInvoker();
        private TypeScriptCompilationService compilationService;
        private FileRunnableScript runnableScript;
        private V8ScriptEngine engine;
        /// <summary>
        /// True once the compiled files ran in the current engine; a new engine runs them again.
        /// </summary>
        private bool scriptExecuted;

        /// <summary>
        /// Initializes a new instance of the <see cref="ClearScriptScriptHost"/> class.
        /// </summary>
        /// <param name="scriptRun">The script run this host works for.</param>
        public ClearScriptScriptHost(IScriptRun scriptRun)
            : base(scriptRun)
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether the engine has to be created anew (its debugging
        /// settings changed) before the script runs again; until then the script counts as not compiled.
        /// </summary>
        public bool NeedToRecreateEngine { get; set; }

        /// <summary>
        /// Gets the compiled files of the last successful compile.
        /// </summary>
        public override RunnableScript RunnableScript => runnableScript;

        /// <inheritdoc/>
        public override bool Compiled => base.Compiled && !NeedToRecreateEngine;

        /// <summary>
        /// Compiles the source (TypeScript or JavaScript) into the output folder and, on success,
        /// creates the engine that runs it.
        /// </summary>
        public override bool Compile()
        {
            if (compilationService == null)
                compilationService = new TypeScriptCompilationService(ScriptRun, ScriptRun);

            var result = compilationService.Compile(ScriptRun.ScriptSource, HostItemsConfiguration,
                SystemSupportCodeService.GetSystemSupportCode(), Path.Combine(OutputPath, OutputFileName), false);
            CompilerErrors = result.Diagnostics.ToArray();
            CompileFailed = !result.IsSuccessOrUpToDate;
            if (!CompileFailed)
            {
                runnableScript = result.Script;
                // Created now, so a debugger can attach to it before the script runs.
                RecreateEngine();
            }

            return base.Compile();
        }

        /// <summary>
        /// Stops the running script (it ends with a ScriptInterruptedException).
        /// </summary>
        public void Interrupt()
        {
            engine?.Interrupt();
        }

        /// <inheritdoc/>
        public override void Reset()
        {
            base.Reset();
            Utilities.Dispose(ref engine);
            scriptExecuted = false;
        }

        /// <summary>
        /// Runs the compiled files; a second run starts from a new engine.
        /// </summary>
        protected override void RunImpl()
        {
            if (scriptExecuted || engine == null || NeedToRecreateEngine)
                RecreateEngine();

            ExecuteScript();
        }

        protected override Task RunAsyncImpl(CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                using (cancellationToken.Register(Interrupt))
                    RunImpl();
            }, cancellationToken);
        }

        /// <summary>
        /// Calls a function of the script, running the compiled files first if this engine has not.
        /// </summary>
        protected override object RunFunctionImpl(string function, object[] args)
        {
            EnsureScriptExecuted();
            return methodInvoker.Invoke(engine.Script, function, args);
        }

        protected override Task<object> RunFunctionAsyncImpl(string functionName, object[] args, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                using (cancellationToken.Register(Interrupt))
                    return RunFunctionImpl(functionName, args);
            }, cancellationToken);
        }

        protected override object EvaluateImpl(string code)
        {
            EnsureScriptExecuted();
            return engine.Evaluate(code);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Utilities.Dispose(ref engine);
                Utilities.Dispose(ref compilationService);
            }

            base.Dispose(disposing);
        }

        private void EnsureScriptExecuted()
        {
            if (engine == null || NeedToRecreateEngine)
                RecreateEngine();
            if (!scriptExecuted)
                ExecuteScript();
        }

        /// <summary>
        /// Runs the compiled files in order (the support code first) under their .js file names,
        /// the names the debugger sets its breakpoints by.
        /// </summary>
        private void ExecuteScript()
        {
            scriptExecuted = true;
            // The engine pauses on start by itself only for a debugger that connects while it waits;
            // an attached debugger gets its start pause from this statement.
            if (ScriptRun.WaitForDebuggerOnStart)
                engine.Execute(new DocumentInfo(DebuggerStartDocumentName), "debugger;");

            foreach (var file in runnableScript.Files)
            {
                engine.Execute(new DocumentInfo(Path.GetFileName(file.OutputFilePath)), File.ReadAllText(file.OutputFilePath));
            }

            ScriptRun.OnScriptExecuted();
        }

        private void RecreateEngine()
        {
            Utilities.Dispose(ref engine);
            var flags = V8ScriptEngineFlags.None;
            // Without EnableRemoteDebugging the inspector listens on the loopback address only.
            if (ScriptRun.WaitForDebuggerOnStart)
                flags |= V8ScriptEngineFlags.EnableDebugging | V8ScriptEngineFlags.AwaitDebuggerAndPauseOnStart;

            engine = new V8ScriptEngine(flags, DebugPort);
            var scriptContext = new ScriptContext(ScriptRun.ScriptSource.Files)
            {
                CurrentCulture = CultureInfo.CurrentUICulture
            };
            hostItemsService.AddHostItems(engine, HostItemsConfiguration, scriptContext);
            NeedToRecreateEngine = false;
            scriptExecuted = false;
        }
    }
}

/*
 * The script run the tests drive the Python host through (also compiled into the Python debugger
 * tests): what ScriptRun does for the host (source, global items, host, notifications), without
 * ScriptRun's licence check, which the refusal tests show.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Common.Python;
using Py = Veldevik.Scripter.Python;

namespace Veldevik.Scripter.Python.Tests
{
    internal sealed class PythonRun : Py.IScriptRun
    {
        private Py.IScriptHost host;

        public PythonRun() => ScriptSource = new Py.ScriptSource(this);

        public event EventHandler ScriptCompiled;
        public event EventHandler<ScriptErrorEventArgs> ScriptError;
        public event EventHandler<Py.ResolveReferenceEventArgs> ReferenceResolve;

        public Py.IScriptHost ScriptHost { get => host ??= CreateScriptHost(); set => host = value; }
        public Py.IScriptSource ScriptSource { get; }
        IScriptSourceBase IScriptRunBase.ScriptSource => ScriptSource;
        public IList<IScriptGlobalItem> GlobalItems { get; } = new List<IScriptGlobalItem>();
        public List<ScriptCompilationDiagnostic> Errors { get; } = new List<ScriptCompilationDiagnostic>();
        public bool Compiled => ScriptHost.Compiled;

        public void OnScriptCompiled() => ScriptCompiled?.Invoke(this, EventArgs.Empty);
        public void OnScriptRunning() { }
        public void OnScriptExecuted() { }
        public void OnScriptError(ScriptErrorEventArgs e)
        {
            Errors.AddRange(e.Errors);
            ScriptError?.Invoke(this, e);
        }
        public string LoadScript(string fileName) => File.ReadAllText(fileName);
        public bool OnResolveReference(string reference, out string assemblyLocation) { assemblyLocation = null; return false; }
        public object Run() { ScriptHost.Run(); return null; }
        public bool Compile() => ScriptHost.Compile();
        public int RunProcess(string[] args = null, bool wait = true) => ScriptHost.RunProcess(args, wait);
        public Task RunAsync(CancellationToken cancellationToken = default) => ScriptHost.RunAsync(cancellationToken);
        public object RunFunction(string function, object[] args = null) => ScriptHost.RunFunction(function, args);
        public Task<object> RunFunctionAsync(string function, object[] args = null, CancellationToken cancellationToken = default) => ScriptHost.RunFunctionAsync(function, args, cancellationToken);
        public object EvaluateExpression(string expression) => ScriptHost.EvaluateExpression(expression);
        public Task<object> EvaluateExpressionAsync(string expression, CancellationToken cancellationToken = default) => ScriptHost.EvaluateExpressionAsync(expression, cancellationToken);
        public Py.IScriptHost CreateScriptHost() => new Py.PythonScriptHost(this);
    }
}

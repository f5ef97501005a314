/*
 * The script run the tests drive the IronPython host through (also compiled into the IronPython debugger
 * tests): what ScriptRun does for the host (source, global items, host, notifications), without
 * ScriptRun's licence check, which the refusal tests show.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Common.Python;
using Ipy = Veldevik.Scripter.IronPython;

namespace Veldevik.Scripter.Python.Tests
{
    internal sealed class IronPythonRun : Ipy.IScriptRun
    {
        private Ipy.IScriptHost host;

        public IronPythonRun() => ScriptSource = new Ipy.ScriptSource(this);

        public event EventHandler ScriptCompiled;
        public event EventHandler<ScriptErrorEventArgs> ScriptError;
        public event EventHandler<Ipy.ResolveReferenceEventArgs> ReferenceResolve;

        public Ipy.IScriptHost ScriptHost { get => host ??= CreateScriptHost(); set => host = value; }
        public Ipy.IScriptSource ScriptSource { get; }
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
        public Ipy.IScriptHost CreateScriptHost() => new Ipy.IronPythonScriptHost(this);
    }
}

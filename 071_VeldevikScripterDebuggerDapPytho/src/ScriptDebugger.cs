/*
 * Debugs Python scripts through debugpy's Debug Adapter Protocol server. A start launches the
 * adapter as a Python child process on ServerPortNumber and connects a socket to it. It then wraps
 * that socket in an OmniSharp DAP client and registers handlers before creating the client. After
 * initialize, the adapter's initialized event makes OnInitAsync send the launch request.
 * Breakpoints, exception breakpoints and configurationDone follow, and then the debugger counts as
 * running. The adapter asks the client to start the script through runInTerminal. Stdout and
 * stderr output events become log messages, and the terminated event kills the adapter process.
 */
using System;
using System.Collections.Generic;
using System.IO.Pipelines;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using OmniSharp.Extensions.DebugAdapter.Client;
using OmniSharp.Extensions.DebugAdapter.Protocol.Client;
using OmniSharp.Extensions.DebugAdapter.Protocol.Events;
using OmniSharp.Extensions.DebugAdapter.Protocol.Models;
using OmniSharp.Extensions.DebugAdapter.Protocol.Requests;
using Microsoft.Extensions.Logging;
using Veldevik.Common;
using System.IO;

namespace Veldevik.Scripter.Debugger.Dap.Python
{
    public class ScriptDebugger : Veldevik.Scripter.Debugger.Dap.ScriptDebugger, IScriptDebugger
    {
        /// <summary>
        /// The debugpy adapter process. StartDebuggingCoreAsync starts it, OnTerminated kills and
        /// clears it, and Initialize resets it.
        /// </summary>
        private System.Diagnostics.Process serverProcess;

        public override DebuggerCapabilities Capabilities => DebuggerCapabilities.ExceptionHandling;

        public bool RedirectConsoleOutput { get; set; }

        public string ServerLogDirectory { get; set; }

        /// <summary>
        /// Explicit interface implementation that exposes the base class's ScriptRun through
        /// IScriptDebuggerBase.
        /// </summary>
        IScriptRunBase IScriptDebuggerBase.ScriptRun => base.ScriptRun;

        /// <summary>
        /// A start needs at least one script file and a successful compile.
        /// </summary>
        protected override bool CanStartDebugging => ScriptFiles.Any() && !CompileFailed;

        protected virtual IEnumerable<string> ScriptFiles => ((IScriptRun)ScriptRun).ScriptSource.Files;

        protected virtual bool CompileFailed => ((IScriptRun)ScriptRun).ScriptHost.CompileFailed;

        protected override System.Diagnostics.ProcessStartInfo ProcessStartInfo
        {
            get
            {
                string pythonPath = Veldevik.Common.Python.CodeEnvironment.PythonPath;
                // Throws InvalidOperationException before any arguments are built if Python or
                // debugpy is unusable, so startup stops at this getter.
                ValidatePythonInstallation(pythonPath);

                StringBuilder sb = new StringBuilder();
                // The interpreter runs the debugpy adapter module wherever its installation keeps it.
                sb.Append("-m debugpy.adapter");
                // With port 5678 and ServerLogDirectory set to C:\logs, the arguments become -m
                // debugpy.adapter --port 5678 --log-dir "C:\logs", and the quotes keep paths with
                // spaces intact.
                sb.Append(" --port " + ServerPortNumber.ToString());
                if (ServerLogDirectory != null)
                {
                    sb.Append(" --log-dir \"" + ServerLogDirectory + "\"");
                }

                return new System.Diagnostics.ProcessStartInfo
                {
                    FileName = System.IO.Path.Combine(pythonPath, Veldevik.Common.Python.CodeEnvironment.PythonNameAndExt),
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    Arguments = sb.ToString(),
                };
            }
        }

        protected override void OnTerminated(TerminatedEvent obj)
        {
            base.OnTerminated(obj);
            serverProcess.Kill();
            serverProcess = null;
        }

        protected override void Initialize()
        {
            base.Initialize();
            serverProcess = null;
        }

        protected override async Task StartDebuggingCoreAsync(StartDebuggingOptions options)
        {
            Initialize();
            State = DebuggerState.Startup;

            // The adapter process is started before the socket connection to it is attempted.
            serverProcess = System.Diagnostics.Process.Start(ProcessStartInfo);

            clientSocket = await ConnectToAdapterAsync();

            connection = Dap.Connections.SocketConnection.Create(clientSocket);

            // PathFormat.Path sends file system paths rather than URIs.
            // SupportsRunInTerminalRequest lets the adapter ask this client to start the debuggee,
            // which OnRunInTerminal handles.
            var clientOptions = new DebugAdapterClientOptions
            {
                Input = connection.Input,
                Output = connection.Output,
                ClientId = "MyTest1Id",
                ClientName = "MyTest1Name",
                AdapterId = "MyTest1AdapterId",
                PathFormat = PathFormat.Path,
                LoggerFactory = new LoggerFactory(),
                SupportsRunInTerminalRequest = true,
            };

            clientOptions.LoggerFactory.AddProvider(new ScriptDebuggerLoggerProvider());

            // Handlers must be attached to the options before DebugAdapterClient.Create, since the
            // client is built from them.
            clientOptions.OnInitialized(OnInitAsync);
            clientOptions.OnStopped(OnStopped);
            clientOptions.OnTerminated(OnTerminated);
            clientOptions.OnRunInTerminal(OnRunInTerminal);
            clientOptions.OnOutput(OnOutput);
            client = DebugAdapterClient.Create(clientOptions);

            var cancellationTokenSource = new CancellationTokenSource();
            try
            {
                // If initialize fails, the error is raised as DebuggerErrorOccured and startup
                // returns before any breakpoints or configurationDone are sent.
                await client.Initialize(cancellationTokenSource.Token);
            }
            catch (Exception e)
            {
                RaiseDebuggerErrorOccured(new DebuggerErrorOccuredEventArgs { Exception = e });
                return;
            }

            // Breakpoints and exception breakpoints go between initialize and configurationDone,
            // the window DAP gives for configuration.
            await ReadBreakpointsAsync();
            await SetExceptionBreakpointsAsync();

            // 'configurationDone': The client of the debug protocol MUST send this request at the end of the sequence of configuration requests(which was started by the 'initialized' event).
            await client.RequestConfigurationDone(new ConfigurationDoneArguments());

            // Debugging is marked in progress and Running only after configurationDone has been
            // sent.
            debuggingInProgress = true;
            RaiseDebuggingStarted(new DebuggingStartedEventArgs());

            State = DebuggerState.Running;
            await OnDebuggingStartedAsync();
        }

        /// <summary>
        /// Extension point for subclasses, called last in startup; here it does nothing.
        /// </summary>
        protected virtual async Task OnDebuggingStartedAsync()
        {
        }

        /// <summary>
        /// Builds the launch arguments shared by every start. They use the strings "True" and
        /// "False", so BreakOnStart set to true gives stopOnEntry "True". Console
        /// "integratedTerminal" pairs with the runInTerminal support declared on the client.
        /// </summary>
        protected System.Collections.Generic.IDictionary<string, object> GetCommonStartParameters()
        {
            return new System.Collections.Generic.Dictionary<string, object>
            {
                { "console", @"integratedTerminal" },
                { "stopOnEntry", options.BreakOnStart ? @"True" : @"False" },
                { "redirectOutput", @"True" }
            };
        }


        protected override async Task OnInitAsync(IDebugAdapterClient client, InitializeRequestArguments request, InitializeResponse response, CancellationToken cancellationToken)
        {
            // The last of the script files is the one launched as the program.
            string scriptFile = ScriptFiles.Last();

            // Copies the common parameters into a new dictionary and adds "program".
            var startParameters = new Dictionary<string, object>(GetCommonStartParameters());
            startParameters.Add("program", scriptFile);

            client.Launch(new LaunchRequestArguments { ExtensionData = startParameters });
        }

        /// <summary>
        /// Collects variable names only from scopes whose presentation hint is "locals". It skips
        /// grouping entries and module or CLR metatype values, and uses a set so a name repeated
        /// across scopes appears once. A scope with x and an imported os module yields just ["x"].
        /// </summary>
        protected override async Task<VariablesRetrievalResult> GetVariablesInScopeCore(ScopesResponse scopes)
        {
            HashSet<string> names = new HashSet<string>();
            foreach (Scope scope in scopes.Scopes)
            {
                if (scope.PresentationHint != "locals")
                {
                    continue;
                }

                var variables = await client.RequestVariables(new VariablesArguments { VariablesReference = scope.VariablesReference });

                foreach (Variable variable in variables.Variables)
                {
                    if (IsGroupingVariable(variable))
                    {
                        continue;
                    }

                    if (variable.Type == "module" || variable.Type == "ModuleObject" || variable.Type == "CLR Metatype")
                    {
                        continue;
                    }

                    names.Add(variable.Name);
                }
            }

            return new VariablesRetrievalResult
            {
                VariableNames = names.ToArray(),
            };
        }

        private static void ValidatePythonInstallation(string pythonPath)
        {
            var pythonPrerequisitesService = new PythonPrerequisitesService(pythonPath);
            pythonPrerequisitesService.CheckPythonInstallation().OnFailure(x => throw new InvalidOperationException(x.ErrorMessage));
            pythonPrerequisitesService.CheckRequiredModules().OnFailure(x => throw new InvalidOperationException(x.ErrorMessage));
        }

        private void OnOutput(OutputEvent e)
        {
            if (e.Category == "stdout" || e.Category == "stderr")
            {
                string s = e.Output;
                if(s == "\n")
                {
                    s = "\r\n"; // To avoid double empty lines
                }
                RaiseLogMessageReceived(new LogMessageReceivedEventArgs { Message = s });
            }
        }

        /// <summary>
        /// Starts the debuggee locally for the adapter's runInTerminal request and returns its
        /// process id. The first argument becomes the executable, and the rest are joined with
        /// single spaces without quoting.
        /// </summary>
        private async Task<RunInTerminalResponse> OnRunInTerminal(RunInTerminalArguments arg)
        {
            string[] args = arg.Args.ToArray();

            // Only the argument right after "--" is wrapped in quotes, so a script path with
            // spaces stays one argument after the join; other arguments are passed as they are.
            int index = Array.IndexOf(args, "--");
            if (index != -1 && args.Length > index + 1)
            {
                args[index + 1] = $"\"{args[index + 1]}\"";
            }

            var processStartInfo = new System.Diagnostics.ProcessStartInfo
            {
                FileName = args.First(),
                Arguments = string.Join(" ", args.Skip(1)),
                WorkingDirectory = arg.Cwd,
            };

            // The debuggee runs without a window of its own only when RedirectConsoleOutput is
            // set.
            if (RedirectConsoleOutput)
            {
                processStartInfo.UseShellExecute = false; // needed for console redirection
                processStartInfo.CreateNoWindow = true;
            }

            return new RunInTerminalResponse
            {
                ProcessId = System.Diagnostics.Process.Start(processStartInfo).Id,
            };
        }
    }
}

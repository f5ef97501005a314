/*
 * Debugs C++ executables by starting the codelldb adapter as a child process and talking to it
 * over a socket with the Debug Adapter Protocol. StartDebuggingCoreAsync resets state, starts the
 * adapter, connects, builds a DAP client with its event handlers, and then sends breakpoints,
 * exception breakpoints and configurationDone in that order. The launch request names the compiled
 * executable, and a runInTerminal request is served by starting that command locally. Output
 * events keep the latest message, which supplies the exception text at a stop. A terminated event
 * ends the adapter process.
 */
namespace Veldevik.Scripter.Debugger.Dap.Cpp.Lldb
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.Extensions.Logging;
    using Microsoft.Extensions.Logging.Abstractions;
    using OmniSharp.Extensions.DebugAdapter.Client;
    using OmniSharp.Extensions.DebugAdapter.Protocol.Client;
    using OmniSharp.Extensions.DebugAdapter.Protocol.Events;
    using OmniSharp.Extensions.DebugAdapter.Protocol.Models;
    using OmniSharp.Extensions.DebugAdapter.Protocol.Requests;
    using Dap;
    using Dap.Connections;

    /// <summary>
    /// Script debugger providing C++ code debugging capabilities using VSCode lldb debugger.
    /// </summary>
    public class ScriptDebugger : Dap.ScriptDebugger, IScriptDebugger
    {
        /// <summary>
        /// Adapter process for the current session; Initialize clears it, and it is cleared again
        /// after termination.
        /// </summary>
        private Process serverProcess;
        /// <summary>
        /// Text of the most recent output event, read when the fallback exception description is
        /// built.
        /// </summary>
        private string lastOutputMessage;

        /// <summary>
        /// Gets or sets path of deployed vscode-lldb DAP server and
        /// path to vscode debugger protocol server adapter.
        /// </summary>
        public string ServerBundlePath { get; set; }

        public override DebuggerCapabilities Capabilities => DebuggerCapabilities.None;

        protected override ProcessStartInfo ProcessStartInfo
        {
            get
            {
                // Throws before anything starts if the bundle path is unset or has no adapter
                // executable.
                var bundlePath = GetServerBundlePath();
                var liblldbPath = Path.Combine(bundlePath, "lldb", "bin", "liblldb.dll");
                StringBuilder sb = new StringBuilder();
                // Example: port 4711 and bundle C:\b give --port 4711 --liblldb
                // C:\b\lldb\bin\liblldb.dll, followed by adapter settings as JSON with its quotes
                // escaped for the command line.
                sb.Append("--port " + ServerPortNumber.ToString());
                sb.Append(" --liblldb " + liblldbPath);
                sb.Append(" --params \"{\\\"evaluateForHovers\\\":true,\\\"verboseLogging\\\":true,\\\"commandCompletions\\\":true}\"");

                return new ProcessStartInfo
                {
                    FileName = Path.Combine(bundlePath, "adapter", "codelldb.exe"),
                    Arguments = sb.ToString(),
                    CreateNoWindow = true,
                    UseShellExecute = false,
                };
            }
        }

        /// <summary>
        /// Debugging can start only once the build output exists at the host's executable path.
        /// </summary>
        protected override bool CanStartDebugging => File.Exists(ScriptHost.ExecutableModulePath);

        private ScriptHost ScriptHost => (ScriptHost)((IScriptRun)ScriptRun).ScriptHost;

        /// <summary>
        /// Runs the compiled program without the debugger and waits for it to exit. Any exception
        /// is raised as a debugger error instead of propagating.
        /// </summary>
        public override void RunScript(string[] args = null)
        {
            if (ScriptRun != null)
            {
                try
                {
                    ((ScriptRun)ScriptRun).RunProcess(args, true);
                }
                catch (Exception e)
                {
                    RaiseDebuggerErrorOccured(new DebuggerErrorOccuredEventArgs { Exception = e });
                }
            }
        }

        /// <summary>
        /// Same as RunScript, except it does not wait for the process to exit.
        /// </summary>
        public override void RunScriptAsync(string[] args = null)
        {
            if (ScriptRun != null)
            {
                try
                {
                    ((ScriptRun)ScriptRun).RunProcess(args, false);
                }
                catch (Exception e)
                {
                    RaiseDebuggerErrorOccured(new DebuggerErrorOccuredEventArgs { Exception = e });
                }
            }
        }

        protected virtual string GetServerBundlePath()
        {
            if (ServerBundlePath == null)
            {
                throw new InvalidOperationException(
                    $"Set {nameof(ServerBundlePath)} to a path of a deployed vscode-lldb DAP server.");
            }

            if (CheckServerBundlePathContainsServer())
            {
                return ServerBundlePath;
            }

            throw new FileNotFoundException(
                $"{nameof(ServerBundlePath)} doesnt contain a vscode-lldb server.");
        }

        /// <summary>
        /// Checks only for adapter\codelldb.exe; the liblldb.dll path is not checked here.
        /// </summary>
        protected bool CheckServerBundlePathContainsServer() =>
            File.Exists(Path.Combine(ServerBundlePath, "adapter", "codelldb.exe"));

        /// <summary>
        /// Lets the base handler process the event first, then ends this session's adapter process.
        /// </summary>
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
            lastOutputMessage = null;
        }

        protected override async Task StartDebuggingCoreAsync(StartDebuggingOptions options)
        {
            // Clears the previous session's adapter process and last output before a new adapter
            // is started.
            Initialize();

            serverProcess = Process.Start(ProcessStartInfo);
            // The adapter process is started before the connection attempt. The socket's streams
            // then become the DAP client's input and output.
            clientSocket = await ConnectToAdapterAsync();

            connection = SocketConnection.Create(clientSocket);

            var loggerFactory = new LoggerFactory();

            var dapClientOptions = new DebugAdapterClientOptions
            {
                ClientId = @"veldevikstudio",
                ClientName = @"VeldeVik Studio",
                AdapterId = "lldb",
                PathFormat = @"path",
                SupportsRunInTerminalRequest = false,
                Input = connection.Input,
                Output = connection.Output,
                LoggerFactory = loggerFactory,
            };

            // Adds the script debugger's own log provider to the factory created just above.
            dapClientOptions.LoggerFactory.AddProvider(new ScriptDebuggerLoggerProvider());

            // OnInitAsync sends the launch request once initialization has completed.
            dapClientOptions.OnInitialized(OnInitAsync);

            dapClientOptions.OnStopped(OnStopped);
            dapClientOptions.OnTerminated(OnTerminated);
            dapClientOptions.OnRunInTerminal(OnRunInTerminal);
            dapClientOptions.OnOutput(OnOutput);

            client = DebugAdapterClient.Create(dapClientOptions);

            CancellationTokenSource tokenSource = new CancellationTokenSource();

            // configurationDone ends the DAP configuration phase, so breakpoints and exception
            // filters are sent before it.
            await client.Initialize(tokenSource.Token);

            await ReadBreakpointsAsync();

            await SetExceptionBreakpointsAsync();

            await client.RequestConfigurationDone(new ConfigurationDoneArguments());

            debuggingInProgress = true;

            RaiseDebuggingStarted(new DebuggingStartedEventArgs());

            // The session is marked in progress and reported as started before State becomes
            // Break.
            State = DebuggerState.Break;
        }

        protected override ExceptionDescription GetFallbackExceptionDescription()
        {
            var result = base.GetFallbackExceptionDescription();

            // Example: a last output of "Stop reason: breakpoint 1.1\n" gives the message
            // "breakpoint 1.1". Any other last output leaves the base description unchanged.
            if (lastOutputMessage != null && lastOutputMessage.StartsWith("Stop reason: "))
            {
                result.Message = lastOutputMessage.Substring("Stop reason: ".Length).TrimEnd();
            }

            return result;
        }

        protected override async Task<VariablesRetrievalResult> GetVariablesInScopeCore(
            ScopesResponse scopes)
        {
            HashSet<string> names = new HashSet<string>();

            // Only scopes named exactly Local are expanded. Names go into a set, so a name
            // repeated across scopes appears once.
            foreach (var scope in scopes.Scopes)
               if (scope.Name == "Local")
               {
                   var variables = await client.RequestVariables(new VariablesArguments
                   { VariablesReference = scope.VariablesReference }, default);

                   foreach (var variable in variables.Variables)
                       names.Add(variable.Name);
               }

            return new VariablesRetrievalResult
            {
                VariableNames = names.ToArray(),
            };
        }

        protected override async Task OnInitAsync(
            IDebugAdapterClient client,
            InitializeRequestArguments request,
            InitializeResponse response,
            CancellationToken cancellationToken)
        {
            // The launch arguments carry the compiled executable's path and request an external
            // terminal, both passed as extension data.
            client.Launch(new LaunchRequestArguments
            {
                ExtensionData =
                {
                    { "program", ScriptHost.ExecutableModulePath},
                    { "terminal", "external"},
                },
            });
        }

        private async Task<RunInTerminalResponse> OnRunInTerminal(RunInTerminalArguments arg)
        {
            // The first argument is the program and the rest are joined with spaces as its command
            // line, run in the requested working directory. The new process id is returned to the
            // adapter.
            var process = Process.Start(new ProcessStartInfo
            {
                FileName = arg.Args.First(),
                Arguments = string.Join(" ", arg.Args.Skip(1)),
                WorkingDirectory = arg.Cwd
            });

            return new RunInTerminalResponse
            {
                ProcessId = process.Id,
            };
        }

        /// <summary>
        /// Each output event overwrites the previous text, so only the last message is kept.
        /// </summary>
        private void OnOutput(OutputEvent e) => lastOutputMessage = e.Output;
    }
}

// Stand-in for OmniSharp's DebugAdapter client (OmniSharp.Extensions.DebugAdapter.Client),
// which NuGet does not serve: the options a client is created from.
namespace OmniSharp.Extensions.DebugAdapter.Client
{
    using System;
    using System.Collections.Generic;
    using System.IO.Pipelines;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.Extensions.Logging;
    using OmniSharp.Extensions.DebugAdapter.Protocol.Client;
    using OmniSharp.Extensions.DebugAdapter.Protocol.Events;
    using OmniSharp.Extensions.DebugAdapter.Protocol.Models;
    using OmniSharp.Extensions.DebugAdapter.Protocol.Requests;

    /// <summary>
    /// Called once the adapter has answered the initialize request, before the client waits for the
    /// adapter's initialized event (this is where launch or attach is sent).
    /// </summary>
    public delegate Task OnDebugAdapterClientInitializedDelegate(
        IDebugAdapterClient client,
        InitializeRequestArguments request,
        InitializeResponse response,
        CancellationToken cancellationToken);

    public class DebugAdapterClientOptions
    {
        internal readonly List<OnDebugAdapterClientInitializedDelegate> InitializedHandlers = new List<OnDebugAdapterClientInitializedDelegate>();
        internal readonly List<Action<StoppedEvent>> StoppedHandlers = new List<Action<StoppedEvent>>();
        internal readonly List<Action<TerminatedEvent>> TerminatedHandlers = new List<Action<TerminatedEvent>>();
        internal readonly List<Action<OutputEvent>> OutputHandlers = new List<Action<OutputEvent>>();
        internal Func<RunInTerminalArguments, Task<RunInTerminalResponse>> RunInTerminalHandler;

        /// <summary>
        /// Gets or sets the pipe the adapter's messages are read from.
        /// </summary>
        public PipeReader Input { get; set; }

        /// <summary>
        /// Gets or sets the pipe the client's messages are written to.
        /// </summary>
        public PipeWriter Output { get; set; }

        public string ClientId { get; set; }

        public string ClientName { get; set; }

        public string AdapterId { get; set; }

        public PathFormat PathFormat { get; set; }

        public bool SupportsRunInTerminalRequest { get; set; }

        public ILoggerFactory LoggerFactory { get; set; }

        public DebugAdapterClientOptions OnInitialized(OnDebugAdapterClientInitializedDelegate handler)
        {
            InitializedHandlers.Add(handler);
            return this;
        }

        public DebugAdapterClientOptions OnStopped(Action<StoppedEvent> handler)
        {
            StoppedHandlers.Add(handler);
            return this;
        }

        public DebugAdapterClientOptions OnTerminated(Action<TerminatedEvent> handler)
        {
            TerminatedHandlers.Add(handler);
            return this;
        }

        public DebugAdapterClientOptions OnOutput(Action<OutputEvent> handler)
        {
            OutputHandlers.Add(handler);
            return this;
        }

        public DebugAdapterClientOptions OnRunInTerminal(Func<RunInTerminalArguments, Task<RunInTerminalResponse>> handler)
        {
            RunInTerminalHandler = handler;
            return this;
        }
    }
}

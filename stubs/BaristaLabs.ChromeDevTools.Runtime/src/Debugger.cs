/*
 * Stand-in for BaristaLabs.ChromeDevTools.Runtime's Debugger domain (not served by NuGet): the
 * Debugger commands and the paused/resumed/scriptParsed events the TypeScript debugger (076) uses.
 * waitForDebugger makes a call return only once the target answered.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BaristaLabs.ChromeDevTools.Runtime.Runtime;

namespace BaristaLabs.ChromeDevTools.Runtime.Debugger
{
    /// <summary>
    /// A position in a script (zero-based line and column).
    /// </summary>
    public class Location
    {
        public string ScriptId { get; set; }

        public long LineNumber { get; set; }

        public long? ColumnNumber { get; set; }
    }

    public class CallFrame
    {
        public string CallFrameId { get; set; }

        public string FunctionName { get; set; }

        public Location Location { get; set; }
    }

    public class PausedEvent
    {
        public CallFrame[] CallFrames { get; set; }

        public string Reason { get; set; }

        public object Data { get; set; }

        public string[] HitBreakpoints { get; set; } = new string[0];
    }

    public class ResumedEvent
    {
    }

    public class ScriptParsedEvent
    {
        public string ScriptId { get; set; }

        public string Url { get; set; }
    }

    public class StepIntoCommand
    {
    }

    public class EvaluateOnCallFrameCommand
    {
        public string CallFrameId { get; set; }

        public string Expression { get; set; }
    }

    public class EvaluateOnCallFrameCommandResponse
    {
        public RemoteObject Result { get; set; }

        public ExceptionDetails ExceptionDetails { get; set; }
    }

    public class SetBreakpointByUrlCommand
    {
        public long LineNumber { get; set; }

        public string Url { get; set; }

        public long? ColumnNumber { get; set; }
    }

    public class SetBreakpointByUrlCommandResponse
    {
        public string BreakpointId { get; set; }
    }

    public class RemoveBreakpointCommand
    {
        public string BreakpointId { get; set; }
    }

    public class SetPauseOnExceptionsCommand
    {
        /// <summary>
        /// none, uncaught or all.
        /// </summary>
        public string State { get; set; }
    }

    public class SetBreakpointsActiveCommand
    {
        public bool Active { get; set; }
    }

    public class DebuggerAdapter
    {
        private readonly ChromeSession session;

        public DebuggerAdapter(ChromeSession session)
        {
            this.session = session;
        }

        public Task Enable(CancellationToken cancellationToken = default, bool waitForDebugger = false)
            => session.SendCommand<object>("Debugger.enable", null, cancellationToken, waitForDebugger);

        public Task Disable(CancellationToken cancellationToken = default, bool waitForDebugger = false)
            => session.SendCommand<object>("Debugger.disable", null, cancellationToken, waitForDebugger);

        public Task Pause(CancellationToken cancellationToken = default, bool waitForDebugger = false)
            => session.SendCommand<object>("Debugger.pause", null, cancellationToken, waitForDebugger);

        public Task Resume(CancellationToken cancellationToken = default, bool waitForDebugger = false)
            => session.SendCommand<object>("Debugger.resume", null, cancellationToken, waitForDebugger);

        public Task StepInto(StepIntoCommand command = null, CancellationToken cancellationToken = default, bool waitForDebugger = false)
            => session.SendCommand<object>("Debugger.stepInto", command, cancellationToken, waitForDebugger);

        public Task StepOver(CancellationToken cancellationToken = default, bool waitForDebugger = false)
            => session.SendCommand<object>("Debugger.stepOver", null, cancellationToken, waitForDebugger);

        public Task StepOut(CancellationToken cancellationToken = default, bool waitForDebugger = false)
            => session.SendCommand<object>("Debugger.stepOut", null, cancellationToken, waitForDebugger);

        public Task<EvaluateOnCallFrameCommandResponse> EvaluateOnCallFrame(EvaluateOnCallFrameCommand command, CancellationToken cancellationToken = default, bool waitForDebugger = false)
            => session.SendCommand<EvaluateOnCallFrameCommandResponse>("Debugger.evaluateOnCallFrame", command, cancellationToken, waitForDebugger);

        public Task<SetBreakpointByUrlCommandResponse> SetBreakpointByUrl(SetBreakpointByUrlCommand command, CancellationToken cancellationToken = default, bool waitForDebugger = false)
            => session.SendCommand<SetBreakpointByUrlCommandResponse>("Debugger.setBreakpointByUrl", command, cancellationToken, waitForDebugger);

        public Task RemoveBreakpoint(RemoveBreakpointCommand command, CancellationToken cancellationToken = default, bool waitForDebugger = false)
            => session.SendCommand<object>("Debugger.removeBreakpoint", command, cancellationToken, waitForDebugger);

        public Task SetPauseOnExceptions(SetPauseOnExceptionsCommand command, CancellationToken cancellationToken = default, bool waitForDebugger = false)
            => session.SendCommand<object>("Debugger.setPauseOnExceptions", command, cancellationToken, waitForDebugger);

        public Task SetBreakpointsActive(SetBreakpointsActiveCommand command, CancellationToken cancellationToken = default, bool waitForDebugger = false)
            => session.SendCommand<object>("Debugger.setBreakpointsActive", command, cancellationToken, waitForDebugger);

        public void SubscribeToPausedEvent(Action<PausedEvent> handler) => session.Subscribe("Debugger.paused", handler);

        public void SubscribeToResumedEvent(Action<ResumedEvent> handler) => session.Subscribe("Debugger.resumed", handler);

        public void SubscribeToScriptParsedEvent(Action<ScriptParsedEvent> handler) => session.Subscribe("Debugger.scriptParsed", handler);
    }
}

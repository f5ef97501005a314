// Stand-in for OmniSharp's DebugAdapter client (OmniSharp.Extensions.DebugAdapter.Protocol.Requests),
// which NuGet does not serve: the arguments and response bodies of the DAP requests the Veldevik
// DAP debuggers send, and of the runInTerminal reverse request.
namespace OmniSharp.Extensions.DebugAdapter.Protocol.Requests
{
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using OmniSharp.Extensions.DebugAdapter.Protocol.Models;

    public class InitializeRequestArguments
    {
        [JsonProperty("clientID")]
        public string ClientId { get; set; }

        public string ClientName { get; set; }

        [JsonProperty("adapterID")]
        public string AdapterId { get; set; }

        public bool LinesStartAt1 { get; set; } = true;

        public bool ColumnsStartAt1 { get; set; } = true;

        public PathFormat PathFormat { get; set; }

        public bool SupportsVariableType { get; set; } = true;

        public bool SupportsRunInTerminalRequest { get; set; }
    }

    public class InitializeResponse
    {
        public bool SupportsExceptionInfoRequest { get; set; }
    }

    public class LaunchRequestArguments
    {
        [JsonExtensionData]
        public IDictionary<string, object> ExtensionData { get; set; } = new Dictionary<string, object>();
    }

    public class LaunchResponse
    {
    }

    public class AttachRequestArguments
    {
        [JsonExtensionData]
        public IDictionary<string, object> ExtensionData { get; set; } = new Dictionary<string, object>();
    }

    public class AttachResponse
    {
    }

    public class ConfigurationDoneArguments
    {
    }

    public class ConfigurationDoneResponse
    {
    }

    public class SetBreakpointsArguments
    {
        public Source Source { get; set; }

        public Container<SourceBreakpoint> Breakpoints { get; set; }
    }

    public class SetBreakpointsResponse
    {
    }

    public class SetExceptionBreakpointsArguments
    {
        public Container<string> Filters { get; set; }
    }

    public class SetExceptionBreakpointsResponse
    {
    }

    public class PauseArguments
    {
        public long ThreadId { get; set; }
    }

    public class PauseResponse
    {
    }

    public class ContinueArguments
    {
        public long ThreadId { get; set; }
    }

    public class ContinueResponse
    {
    }

    public class NextArguments
    {
        public long ThreadId { get; set; }
    }

    public class NextResponse
    {
    }

    public class StepInArguments
    {
        public long ThreadId { get; set; }
    }

    public class StepInResponse
    {
    }

    public class StepOutArguments
    {
        public long ThreadId { get; set; }
    }

    public class StepOutResponse
    {
    }

    public class StackTraceArguments
    {
        public long ThreadId { get; set; }

        public long? StartFrame { get; set; }
    }

    public class StackTraceResponse
    {
        public Container<StackFrame> StackFrames { get; set; } = new Container<StackFrame>();
    }

    public class ScopesArguments
    {
        public long FrameId { get; set; }
    }

    public class ScopesResponse
    {
        public Container<Scope> Scopes { get; set; } = new Container<Scope>();
    }

    [JsonConverter(typeof(StringEnumConverter), true)]
    public enum VariablesArgumentsFilter
    {
        Named,
    }

    public class VariablesArguments
    {
        public long VariablesReference { get; set; }

        public VariablesArgumentsFilter? Filter { get; set; }

        public ValueFormat Format { get; set; }
    }

    public class VariablesResponse
    {
        public Container<Variable> Variables { get; set; } = new Container<Variable>();
    }

    [JsonConverter(typeof(StringValueConverter))]
    public sealed class EvaluateArgumentsContext : StringValue<EvaluateArgumentsContext>
    {
        public static readonly EvaluateArgumentsContext Watch = new EvaluateArgumentsContext("watch");

        public EvaluateArgumentsContext(string value)
            : base(value)
        {
        }

        public static implicit operator EvaluateArgumentsContext(string value) => new EvaluateArgumentsContext(value);
    }

    public class EvaluateArguments
    {
        public string Expression { get; set; }

        public long? FrameId { get; set; }

        public EvaluateArgumentsContext Context { get; set; }

        public ValueFormat Format { get; set; }
    }

    public class EvaluateResponse
    {
        public string Result { get; set; }

        public string Type { get; set; }

        public VariablePresentationHint PresentationHint { get; set; }

        public long VariablesReference { get; set; }
    }

    public class GotoTargetsArguments
    {
        public Source Source { get; set; }

        public long Line { get; set; }
    }

    public class GotoTargetsResponse
    {
        public Container<GotoTarget> Targets { get; set; } = new Container<GotoTarget>();
    }

    public class GotoArguments
    {
        public long ThreadId { get; set; }

        public long TargetId { get; set; }
    }

    public class GotoResponse
    {
    }

    public class ExceptionInfoArguments
    {
        public long ThreadId { get; set; }
    }

    public class ExceptionInfoResponse
    {
        public ExceptionDetails Details { get; set; }
    }

    public class DisconnectArguments
    {
        public bool? TerminateDebuggee { get; set; }
    }

    public class DisconnectResponse
    {
    }

    public class RunInTerminalArguments
    {
        public string Cwd { get; set; }

        public Container<string> Args { get; set; }
    }

    public class RunInTerminalResponse
    {
        public long? ProcessId { get; set; }
    }
}

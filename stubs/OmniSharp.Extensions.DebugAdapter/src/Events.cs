// Stand-in for OmniSharp's DebugAdapter client (OmniSharp.Extensions.DebugAdapter.Protocol.Events),
// which NuGet does not serve: the bodies of the DAP events the Veldevik DAP debuggers handle.
namespace OmniSharp.Extensions.DebugAdapter.Protocol.Events
{
    using Newtonsoft.Json;
    using OmniSharp.Extensions.DebugAdapter.Protocol.Models;

    [JsonConverter(typeof(StringValueConverter))]
    public sealed class StoppedEventReason : StringValue<StoppedEventReason>
    {
        public static readonly StoppedEventReason Step = new StoppedEventReason("step");
        public static readonly StoppedEventReason Breakpoint = new StoppedEventReason("breakpoint");
        public static readonly StoppedEventReason Exception = new StoppedEventReason("exception");
        public static readonly StoppedEventReason Pause = new StoppedEventReason("pause");
        public static readonly StoppedEventReason Goto = new StoppedEventReason("goto");

        public StoppedEventReason(string value)
            : base(value)
        {
        }

        public static implicit operator StoppedEventReason(string value) => new StoppedEventReason(value);
    }

    public class StoppedEvent
    {
        public StoppedEventReason Reason { get; set; }

        public long? ThreadId { get; set; }
    }

    public class TerminatedEvent
    {
    }

    public class OutputEvent
    {
        public string Category { get; set; }

        public string Output { get; set; }
    }
}

/*
 * Stand-in for BaristaLabs.ChromeDevTools.Runtime's Runtime domain (not served by NuGet): the
 * Runtime.getProperties command and the types it returns, as the TypeScript debugger (076) calls them.
 */
using System.Threading;
using System.Threading.Tasks;

namespace BaristaLabs.ChromeDevTools.Runtime.Runtime
{
    /// <summary>
    /// A mirror of a JavaScript value: primitives carry Value, objects an ObjectId.
    /// </summary>
    public class RemoteObject
    {
        public string Type { get; set; }

        public object Value { get; set; }

        public string Description { get; set; }

        public string ObjectId { get; set; }
    }

    public class ExceptionDetails
    {
        public string Text { get; set; }
    }

    public class PropertyDescriptor
    {
        public string Name { get; set; }

        public RemoteObject Value { get; set; }
    }

    public class GetPropertiesCommand
    {
        public string ObjectId { get; set; }

        public bool? OwnProperties { get; set; }

        public bool? AccessorPropertiesOnly { get; set; }
    }

    public class GetPropertiesCommandResponse
    {
        public PropertyDescriptor[] Result { get; set; }
    }

    public class RuntimeAdapter
    {
        private readonly ChromeSession session;

        public RuntimeAdapter(ChromeSession session)
        {
            this.session = session;
        }

        public Task<GetPropertiesCommandResponse> GetProperties(GetPropertiesCommand command, CancellationToken cancellationToken = default, bool waitForDebugger = false)
        {
            return session.SendCommand<GetPropertiesCommandResponse>("Runtime.getProperties", command, cancellationToken, waitForDebugger);
        }
    }
}

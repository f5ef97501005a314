// Stand-in for OmniSharp's DebugAdapter client (OmniSharp.Extensions.DebugAdapter.Protocol.Client),
// which NuGet does not serve: the client as the initialized handlers see it.
namespace OmniSharp.Extensions.DebugAdapter.Protocol.Client
{
    using System.Threading;
    using System.Threading.Tasks;
    using OmniSharp.Extensions.DebugAdapter.Protocol.Requests;

    public interface IDebugAdapterClient
    {
        /// <summary>
        /// Gets the capabilities the debug adapter answered to the initialize request.
        /// </summary>
        InitializeResponse ServerSettings { get; }

        Task<LaunchResponse> Launch(LaunchRequestArguments request, CancellationToken cancellationToken = default);

        Task<AttachResponse> Attach(AttachRequestArguments request, CancellationToken cancellationToken = default);
    }
}

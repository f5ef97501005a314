namespace Veldevik.Scripter.Debugger.Dap
{
    using System.Net;
    using System.Net.Sockets;
    using System.Threading.Tasks;

    public abstract partial class ScriptDebugger
    {
        /// <summary>
        /// Connects to the debug adapter on the IPv4 loopback address and <see cref="ServerPortNumber"/>.
        /// The adapter process has just been started and may not listen yet, so a refused connection
        /// is tried again for up to ten seconds, each time with a new socket (Linux refuses at once
        /// where Windows waits, and a socket whose connect failed is not used again).
        /// </summary>
        protected async Task<Socket> ConnectToAdapterAsync()
        {
            for (int attempt = 0; ; attempt++)
            {
                var socket = new Socket(IPAddress.Loopback.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    await socket.ConnectAsync(IPAddress.Loopback, ServerPortNumber).ConfigureAwait(true);
                    return socket;
                }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionRefused && attempt < 100)
                {
                    socket.Dispose();
                    await Task.Delay(100).ConfigureAwait(true);
                }
            }
        }
    }
}

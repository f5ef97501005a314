/*
 * Duplex pipe that also reports running totals of bytes sent and received.
 */
using System.IO.Pipelines;

namespace Veldevik.Scripter.Debugger.Dap.Connections;

public interface IMeasuredDuplexPipe : IDuplexPipe
{
    long TotalBytesSent { get; }
    long TotalBytesReceived { get; }
}

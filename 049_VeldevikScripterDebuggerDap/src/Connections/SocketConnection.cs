using System;
using System.IO;
using System.IO.Pipelines;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Veldevik.Scripter.Debugger.Dap.Connections;

/// <summary>
/// Duplex pipe over a connected socket: bytes received from the socket are written to
/// <see cref="Input"/>, and bytes written to <see cref="Output"/> are sent to the socket.
/// </summary>
public sealed class SocketConnection : IMeasuredDuplexPipe, IDisposable
{
    private readonly Pipe receivePipe;
    private readonly Pipe sendPipe;
    private readonly NetworkStream stream;
    private long totalBytesSent;
    private long totalBytesReceived;

    private SocketConnection(Socket socket, PipeOptions pipeOptions, SocketConnectionOptions socketConnectionOptions, string name)
    {
        Socket = socket;
        Name = name ?? GetType().Name;
        SocketConnectionOptions = socketConnectionOptions;
        pipeOptions ??= PipeOptions.Default;

        // Inline reads hand received data to the reader on the receiving thread, inline writes
        // send on the writer's thread.
        receivePipe = new Pipe(new PipeOptions(
            pipeOptions.Pool,
            (socketConnectionOptions & SocketConnectionOptions.InlineReads) != 0 ? PipeScheduler.Inline : pipeOptions.ReaderScheduler,
            pipeOptions.WriterScheduler,
            pipeOptions.PauseWriterThreshold,
            pipeOptions.ResumeWriterThreshold,
            pipeOptions.MinimumSegmentSize,
            pipeOptions.UseSynchronizationContext));
        sendPipe = new Pipe(new PipeOptions(
            pipeOptions.Pool,
            pipeOptions.ReaderScheduler,
            (socketConnectionOptions & SocketConnectionOptions.InlineWrites) != 0 ? PipeScheduler.Inline : pipeOptions.WriterScheduler,
            pipeOptions.PauseWriterThreshold,
            pipeOptions.ResumeWriterThreshold,
            pipeOptions.MinimumSegmentSize,
            pipeOptions.UseSynchronizationContext));
        stream = new NetworkStream(socket, false);

        _ = Task.Run(ReceiveLoopAsync);
        _ = Task.Run(SendLoopAsync);
    }

    public Socket Socket { get; }

    public string Name { get; }

    public SocketConnectionOptions SocketConnectionOptions { get; }

    public PipeReader Input => receivePipe.Reader;

    public PipeWriter Output => sendPipe.Writer;

    public long TotalBytesSent => Interlocked.Read(ref totalBytesSent);

    public long TotalBytesReceived => Interlocked.Read(ref totalBytesReceived);

    public static SocketConnection Create(Socket socket, PipeOptions pipeOptions = null, SocketConnectionOptions socketConnectionOptions = SocketConnectionOptions.None, string name = null)
    {
        return new SocketConnection(socket, pipeOptions, socketConnectionOptions, name);
    }

    public void Dispose()
    {
        try
        {
            Socket.Shutdown(SocketShutdown.Both);
        }
        catch
        {
        }

        Socket.Dispose();
        stream.Dispose();
    }

    private async Task ReceiveLoopAsync()
    {
        PipeWriter writer = receivePipe.Writer;
        Exception error = null;
        try
        {
            while (true)
            {
                Memory<byte> memory = writer.GetMemory(4096);
                byte[] buffer = new byte[memory.Length];
                int read = await stream.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false);
                if (read == 0)
                    break;

                buffer.AsMemory(0, read).CopyTo(memory);
                writer.Advance(read);
                Interlocked.Add(ref totalBytesReceived, read);
                FlushResult result = await writer.FlushAsync().ConfigureAwait(false);
                if (result.IsCompleted || result.IsCanceled)
                    break;
            }
        }
        catch (Exception e)
        {
            error = TranslateError(e);
        }

        await writer.CompleteAsync(error).ConfigureAwait(false);
    }

    private async Task SendLoopAsync()
    {
        PipeReader reader = sendPipe.Reader;
        Exception error = null;
        try
        {
            while (true)
            {
                ReadResult result = await reader.ReadAsync().ConfigureAwait(false);
                foreach (ReadOnlyMemory<byte> segment in result.Buffer)
                {
                    byte[] bytes = segment.ToArray();
                    await stream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
                    Interlocked.Add(ref totalBytesSent, bytes.Length);
                }

                reader.AdvanceTo(result.Buffer.End);
                if (result.IsCompleted || result.IsCanceled)
                    break;
            }
        }
        catch (Exception e)
        {
            error = TranslateError(e);
        }

        await reader.CompleteAsync(error).ConfigureAwait(false);
    }

    /// <summary>
    /// A reset by the peer surfaces as <see cref="ConnectionResetException"/>, a socket closed here as
    /// <see cref="ConnectionAbortedException"/>.
    /// </summary>
    private static Exception TranslateError(Exception e)
    {
        var socketError = e as SocketException ?? e.InnerException as SocketException;
        if (socketError?.SocketErrorCode == SocketError.ConnectionReset)
            return new ConnectionResetException(socketError.Message, e);

        if (e is ObjectDisposedException || socketError?.SocketErrorCode == SocketError.OperationAborted)
            return new ConnectionAbortedException();

        return e;
    }
}

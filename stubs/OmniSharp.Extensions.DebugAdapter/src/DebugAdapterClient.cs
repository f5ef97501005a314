// Stand-in for OmniSharp's DebugAdapter client (OmniSharp.Extensions.DebugAdapter.Client),
// which NuGet does not serve: a small Debug Adapter Protocol client speaking Content-Length
// framed JSON (Newtonsoft.Json) over the pipes given in DebugAdapterClientOptions.
namespace OmniSharp.Extensions.DebugAdapter.Client
{
    using System;
    using System.Buffers;
    using System.Collections.Concurrent;
    using System.IO;
    using System.IO.Pipelines;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.Extensions.Logging;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Newtonsoft.Json.Serialization;
    using OmniSharp.Extensions.DebugAdapter.Protocol.Client;
    using OmniSharp.Extensions.DebugAdapter.Protocol.Events;
    using OmniSharp.Extensions.DebugAdapter.Protocol.Requests;

    public class DebugAdapterClient : IDebugAdapterClient
    {
        private static readonly byte[] HeaderEnd = { 13, 10, 13, 10 };

        private readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() },
            NullValueHandling = NullValueHandling.Ignore,
        });

        private readonly ConcurrentDictionary<long, TaskCompletionSource<JToken>> pendingRequests =
            new ConcurrentDictionary<long, TaskCompletionSource<JToken>>();

        private readonly TaskCompletionSource<bool> initializedEvent =
            new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        private readonly SemaphoreSlim writeLock = new SemaphoreSlim(1, 1);
        private readonly DebugAdapterClientOptions options;
        private readonly ILogger logger;
        private long nextSeq;

        private DebugAdapterClient(DebugAdapterClientOptions options)
        {
            this.options = options;
            logger = options.LoggerFactory?.CreateLogger(typeof(DebugAdapterClient).FullName);
        }

        public InitializeResponse ServerSettings { get; private set; }

        public static DebugAdapterClient Create(DebugAdapterClientOptions options)
        {
            return new DebugAdapterClient(options);
        }

        /// <summary>
        /// Starts reading the adapter's messages, sends initialize, runs the initialized handlers
        /// (which send launch or attach) and waits for the adapter's initialized event.
        /// </summary>
        public async Task Initialize(CancellationToken cancellationToken)
        {
            _ = Task.Run(ReadLoopAsync);

            var request = new InitializeRequestArguments
            {
                ClientId = options.ClientId,
                ClientName = options.ClientName,
                AdapterId = options.AdapterId,
                PathFormat = options.PathFormat,
                SupportsRunInTerminalRequest = options.SupportsRunInTerminalRequest,
            };
            ServerSettings = await Request<InitializeResponse>("initialize", request, cancellationToken).ConfigureAwait(false);

            foreach (var handler in options.InitializedHandlers)
                await handler(this, request, ServerSettings, cancellationToken).ConfigureAwait(false);

            using (cancellationToken.Register(() => initializedEvent.TrySetCanceled()))
                await initializedEvent.Task.ConfigureAwait(false);
        }

        public Task<LaunchResponse> Launch(LaunchRequestArguments request, CancellationToken cancellationToken = default)
            => StartSession<LaunchResponse>("launch", request, cancellationToken);

        public Task<AttachResponse> Attach(AttachRequestArguments request, CancellationToken cancellationToken = default)
            => StartSession<AttachResponse>("attach", request, cancellationToken);

        public Task<SetBreakpointsResponse> SetBreakpoints(SetBreakpointsArguments request, CancellationToken cancellationToken = default)
            => Request<SetBreakpointsResponse>("setBreakpoints", request, cancellationToken);

        public Task<SetExceptionBreakpointsResponse> SetExceptionBreakpoints(SetExceptionBreakpointsArguments request, CancellationToken cancellationToken = default)
            => Request<SetExceptionBreakpointsResponse>("setExceptionBreakpoints", request, cancellationToken);

        public Task<ConfigurationDoneResponse> RequestConfigurationDone(ConfigurationDoneArguments request, CancellationToken cancellationToken = default)
            => Request<ConfigurationDoneResponse>("configurationDone", request, cancellationToken);

        public Task<PauseResponse> RequestPause(PauseArguments request, CancellationToken cancellationToken = default)
            => Request<PauseResponse>("pause", request, cancellationToken);

        public Task<ContinueResponse> RequestContinue(ContinueArguments request, CancellationToken cancellationToken = default)
            => Request<ContinueResponse>("continue", request, cancellationToken);

        public Task<NextResponse> RequestNext(NextArguments request, CancellationToken cancellationToken = default)
            => Request<NextResponse>("next", request, cancellationToken);

        public Task<StepInResponse> RequestStepIn(StepInArguments request, CancellationToken cancellationToken = default)
            => Request<StepInResponse>("stepIn", request, cancellationToken);

        public Task<StepOutResponse> RequestStepOut(StepOutArguments request, CancellationToken cancellationToken = default)
            => Request<StepOutResponse>("stepOut", request, cancellationToken);

        public Task<StackTraceResponse> RequestStackTrace(StackTraceArguments request, CancellationToken cancellationToken = default)
            => Request<StackTraceResponse>("stackTrace", request, cancellationToken);

        public Task<ScopesResponse> RequestScopes(ScopesArguments request, CancellationToken cancellationToken = default)
            => Request<ScopesResponse>("scopes", request, cancellationToken);

        public Task<VariablesResponse> RequestVariables(VariablesArguments request, CancellationToken cancellationToken = default)
            => Request<VariablesResponse>("variables", request, cancellationToken);

        public Task<EvaluateResponse> RequestEvaluate(EvaluateArguments request, CancellationToken cancellationToken = default)
            => Request<EvaluateResponse>("evaluate", request, cancellationToken);

        public Task<GotoTargetsResponse> RequestGotoTargets(GotoTargetsArguments request, CancellationToken cancellationToken = default)
            => Request<GotoTargetsResponse>("gotoTargets", request, cancellationToken);

        public Task<GotoResponse> RequestGoto(GotoArguments request, CancellationToken cancellationToken = default)
            => Request<GotoResponse>("goto", request, cancellationToken);

        public Task<ExceptionInfoResponse> RequestExceptionInfo(ExceptionInfoArguments request, CancellationToken cancellationToken = default)
            => Request<ExceptionInfoResponse>("exceptionInfo", request, cancellationToken);

        public Task<DisconnectResponse> RequestDisconnect(DisconnectArguments request, CancellationToken cancellationToken = default)
            => Request<DisconnectResponse>("disconnect", request, cancellationToken);

        /// <summary>
        /// A failed launch or attach also fails the wait for the initialized event in <see cref="Initialize"/>.
        /// </summary>
        private async Task<T> StartSession<T>(string command, object arguments, CancellationToken cancellationToken)
            where T : new()
        {
            try
            {
                return await Request<T>(command, arguments, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                initializedEvent.TrySetException(e);
                throw;
            }
        }

        private async Task<T> Request<T>(string command, object arguments, CancellationToken cancellationToken)
            where T : new()
        {
            long seq = Interlocked.Increment(ref nextSeq);
            var completion = new TaskCompletionSource<JToken>(TaskCreationOptions.RunContinuationsAsynchronously);
            pendingRequests[seq] = completion;

            var message = new JObject
            {
                ["seq"] = seq,
                ["type"] = "request",
                ["command"] = command,
            };
            if (arguments != null)
                message["arguments"] = JObject.FromObject(arguments, serializer);

            await WriteAsync(message).ConfigureAwait(false);

            JToken body;
            using (cancellationToken.Register(() => completion.TrySetCanceled()))
                body = await completion.Task.ConfigureAwait(false);

            return body == null || body.Type == JTokenType.Null ? new T() : body.ToObject<T>(serializer);
        }

        private async Task WriteAsync(JObject message)
        {
            byte[] content = Encoding.UTF8.GetBytes(message.ToString(Formatting.None));
            byte[] header = Encoding.ASCII.GetBytes("Content-Length: " + content.Length + "\r\n\r\n");
            logger?.LogDebug("--> {0}", message.ToString(Formatting.None));

            await writeLock.WaitAsync().ConfigureAwait(false);
            try
            {
                await options.Output.WriteAsync(header).ConfigureAwait(false);
                await options.Output.WriteAsync(content).ConfigureAwait(false);
            }
            finally
            {
                writeLock.Release();
            }
        }

        private async Task ReadLoopAsync()
        {
            Exception error = null;
            try
            {
                while (true)
                {
                    ReadResult result = await options.Input.ReadAsync().ConfigureAwait(false);
                    ReadOnlySequence<byte> buffer = result.Buffer;
                    while (TryReadMessage(ref buffer, out string json))
                        Dispatch(json);

                    options.Input.AdvanceTo(buffer.Start, buffer.End);
                    if (result.IsCompleted)
                        break;
                }
            }
            catch (Exception e)
            {
                error = e;
            }

            var closed = new IOException("The debug adapter closed the connection.", error);
            initializedEvent.TrySetException(closed);
            foreach (var pending in pendingRequests.Values)
                pending.TrySetException(closed);
        }

        /// <summary>
        /// Takes one "Content-Length: N\r\n\r\n" framed message off the front of the buffer when it is complete.
        /// </summary>
        private static bool TryReadMessage(ref ReadOnlySequence<byte> buffer, out string json)
        {
            json = null;
            byte[] bytes = buffer.ToArray();
            int headerEnd = IndexOf(bytes, HeaderEnd);
            if (headerEnd < 0)
                return false;

            int length = -1;
            foreach (string line in Encoding.ASCII.GetString(bytes, 0, headerEnd).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');
                if (colon > 0 && line.Substring(0, colon).Trim().Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                    length = int.Parse(line.Substring(colon + 1).Trim());
            }

            if (length < 0)
                throw new InvalidDataException("Message header without Content-Length.");

            int start = headerEnd + HeaderEnd.Length;
            if (bytes.Length < start + length)
                return false;

            json = Encoding.UTF8.GetString(bytes, start, length);
            buffer = buffer.Slice(start + length);
            return true;
        }

        private static int IndexOf(byte[] bytes, byte[] pattern)
        {
            for (int i = 0; i + pattern.Length <= bytes.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && bytes[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                    return i;
            }

            return -1;
        }

        private void Dispatch(string json)
        {
            logger?.LogDebug("<-- {0}", json);
            var message = JObject.Parse(json);
            switch ((string)message["type"])
            {
                case "response":
                    if (pendingRequests.TryRemove((long)message["request_seq"], out var completion))
                    {
                        if ((bool?)message["success"] == true)
                            completion.TrySetResult(message["body"]);
                        else
                            completion.TrySetException(new InvalidOperationException(
                                (string)message["body"]?["error"]?["format"] ?? (string)message["message"] ?? (string)message["command"] + " failed"));
                    }

                    break;
                case "event":
                    DispatchEvent((string)message["event"], message["body"]);
                    break;
                case "request":
                    _ = Task.Run(() => AnswerReverseRequestAsync(message));
                    break;
            }
        }

        /// <summary>
        /// Handlers run on the reading thread, in the order the adapter sent the events.
        /// </summary>
        private void DispatchEvent(string name, JToken body)
        {
            try
            {
                switch (name)
                {
                    case "initialized":
                        initializedEvent.TrySetResult(true);
                        break;
                    case "stopped":
                        var stopped = body.ToObject<StoppedEvent>(serializer);
                        foreach (var handler in options.StoppedHandlers)
                            handler(stopped);
                        break;
                    case "terminated":
                        var terminated = body?.ToObject<TerminatedEvent>(serializer) ?? new TerminatedEvent();
                        foreach (var handler in options.TerminatedHandlers)
                            handler(terminated);
                        break;
                    case "output":
                        var output = body.ToObject<OutputEvent>(serializer);
                        foreach (var handler in options.OutputHandlers)
                            handler(output);
                        break;
                }
            }
            catch (Exception e)
            {
                logger?.LogError(e, "Handler of the {0} event failed.", name);
            }
        }

        private async Task AnswerReverseRequestAsync(JObject request)
        {
            string command = (string)request["command"];
            var response = new JObject
            {
                ["seq"] = Interlocked.Increment(ref nextSeq),
                ["type"] = "response",
                ["request_seq"] = request["seq"],
                ["command"] = command,
            };
            try
            {
                if (command != "runInTerminal" || options.RunInTerminalHandler == null)
                    throw new NotSupportedException("Request " + command + " is not supported.");

                var result = await options.RunInTerminalHandler(request["arguments"].ToObject<RunInTerminalArguments>(serializer)).ConfigureAwait(false);
                response["success"] = true;
                response["body"] = JObject.FromObject(result, serializer);
            }
            catch (Exception e)
            {
                response["success"] = false;
                response["message"] = e.Message;
            }

            await WriteAsync(response).ConfigureAwait(false);
        }
    }
}

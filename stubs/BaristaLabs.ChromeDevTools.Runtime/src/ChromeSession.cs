/*
 * Stand-in for BaristaLabs.ChromeDevTools.Runtime's ChromeSession (not served by NuGet): a Chrome
 * DevTools Protocol session over a WebSocket (ClientWebSocket) with JSON messages (Newtonsoft.Json).
 * Commands are {id, method, params} and complete with the response of the same id; events are
 * {method, params} and reach their subscribers in order on one dispatch thread, so a subscriber may
 * wait for a command's response.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace BaristaLabs.ChromeDevTools.Runtime
{
    /// <summary>
    /// The error a command's response carries.
    /// </summary>
    public class CommandResponseException : Exception
    {
        public CommandResponseException(string message)
            : base(message)
        {
        }
    }

    public class ChromeSession : IDisposable
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore
        };

        private readonly ClientWebSocket socket = new ClientWebSocket();
        private readonly CancellationTokenSource closing = new CancellationTokenSource();
        private readonly ConcurrentDictionary<long, TaskCompletionSource<JToken>> pending = new ConcurrentDictionary<long, TaskCompletionSource<JToken>>();
        private readonly ConcurrentDictionary<string, List<Action<JToken>>> handlers = new ConcurrentDictionary<string, List<Action<JToken>>>();
        private readonly BlockingCollection<Action> events = new BlockingCollection<Action>();
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
        private long lastId;

        /// <summary>
        /// Connects to the WebSocket address of a debug target (its webSocketDebuggerUrl).
        /// </summary>
        public ChromeSession(string endpointAddress)
        {
            socket.ConnectAsync(new Uri(endpointAddress), CancellationToken.None).GetAwaiter().GetResult();
            Debugger = new Debugger.DebuggerAdapter(this);
            Runtime = new Runtime.RuntimeAdapter(this);
            Task.Run(ReceiveLoop);
            new Thread(() =>
            {
                foreach (var action in events.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception)
                    {
                        // A failing subscriber does not stop the events that follow.
                    }
                }
            }) { IsBackground = true, Name = "ChromeSession events" }.Start();
        }

        public Debugger.DebuggerAdapter Debugger { get; }

        public Runtime.RuntimeAdapter Runtime { get; }

        /// <summary>
        /// Sends a command and gives its result. With waitForResponse the call blocks until the
        /// response came (the task returned is complete).
        /// </summary>
        public Task<TResponse> SendCommand<TResponse>(string method, object command, CancellationToken cancellationToken = default, bool waitForResponse = false)
        {
            if (socket.State != WebSocketState.Open)
                throw new InvalidOperationException("The debugging session is not open.");

            var task = SendCommandAsync<TResponse>(method, command, cancellationToken);
            if (waitForResponse)
                task.GetAwaiter().GetResult();
            return task;
        }

        /// <summary>
        /// Calls the handler with the parameters of each event of the given method.
        /// </summary>
        public void Subscribe<TEvent>(string eventName, Action<TEvent> handler)
        {
            var list = handlers.GetOrAdd(eventName, _ => new List<Action<JToken>>());
            lock (list)
                list.Add(p => handler(p == null ? Activator.CreateInstance<TEvent>() : p.ToObject<TEvent>(JsonSerializer.Create(Settings))));
        }

        public void Dispose()
        {
            closing.Cancel();
            events.CompleteAdding();
            try
            {
                if (socket.State == WebSocketState.Open)
                    socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None).Wait(1000);
            }
            catch (Exception)
            {
                // The target may have gone already.
            }

            socket.Dispose();
            foreach (var p in pending.Values)
                p.TrySetCanceled();
        }

        private async Task<TResponse> SendCommandAsync<TResponse>(string method, object command, CancellationToken cancellationToken)
        {
            long id = Interlocked.Increment(ref lastId);
            var completion = new TaskCompletionSource<JToken>(TaskCreationOptions.RunContinuationsAsynchronously);
            pending[id] = completion;
            var message = new JObject
            {
                ["id"] = id,
                ["method"] = method,
                ["params"] = command == null ? new JObject() : JObject.FromObject(command, JsonSerializer.Create(Settings))
            };

            byte[] bytes = Encoding.UTF8.GetBytes(message.ToString(Formatting.None));
            await sendLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                await socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                sendLock.Release();
            }

            using (cancellationToken.Register(() => completion.TrySetCanceled()))
            {
                JToken result = await completion.Task.ConfigureAwait(false);
                return result == null ? default(TResponse) : result.ToObject<TResponse>(JsonSerializer.Create(Settings));
            }
        }

        private async Task ReceiveLoop()
        {
            var buffer = new byte[64 * 1024];
            try
            {
                while (!closing.IsCancellationRequested && socket.State == WebSocketState.Open)
                {
                    using (var stream = new MemoryStream())
                    {
                        WebSocketReceiveResult received;
                        do
                        {
                            received = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), closing.Token).ConfigureAwait(false);
                            stream.Write(buffer, 0, received.Count);
                        }
                        while (!received.EndOfMessage);

                        if (received.MessageType == WebSocketMessageType.Close)
                            break;

                        Dispatch(JObject.Parse(Encoding.UTF8.GetString(stream.ToArray())));
                    }
                }
            }
            catch (Exception)
            {
                // Closed or cancelled: the commands still waiting fail below.
            }

            foreach (var p in pending.Values)
                p.TrySetException(new InvalidOperationException("The debugging session was closed."));
        }

        private void Dispatch(JObject message)
        {
            var id = message["id"];
            if (id != null)
            {
                if (pending.TryRemove(id.Value<long>(), out var completion))
                {
                    var error = message["error"];
                    if (error != null)
                        completion.TrySetException(new CommandResponseException((string)error["message"]));
                    else
                        completion.TrySetResult(message["result"]);
                }

                return;
            }

            string method = (string)message["method"];
            if (method != null && handlers.TryGetValue(method, out var list))
            {
                Action<JToken>[] copy;
                lock (list)
                    copy = list.ToArray();
                var parameters = message["params"];
                try
                {
                    events.Add(() =>
                    {
                        foreach (var handler in copy)
                            handler(parameters);
                    });
                }
                catch (InvalidOperationException)
                {
                    // Disposed: the event comes too late.
                }
            }
        }
    }
}

/*
 * Stand-in for OmniSharp.Extensions.LanguageServer.Client.LanguageClient (package
 * OmniSharp.Extensions.LanguageClient, not served). A language client that talks LSP with a server
 * over the input and output streams of the served LanguageClientOptions (WithInput/WithOutput):
 * Initialize sends initialize/initialized with the options' capabilities, requests and
 * notifications go out through IResponseRouter (which the served request extensions such as
 * RequestCompletion or DidOpenTextDocument call), and the server's notifications and requests are
 * passed to the handlers registered on the options (OnPublishDiagnostics ...). Partial results
 * ($/progress) go to the served package's progress manager.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipelines;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using OmniSharp.Extensions.JsonRpc;
using OmniSharp.Extensions.JsonRpc.Server;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.WorkDone;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Progress;
using OmniSharp.Extensions.LanguageServer.Protocol.Serialization;

namespace OmniSharp.Extensions.LanguageServer.Client
{
    public class LanguageClient : ILanguageClient
    {
        private readonly LanguageClientOptions options;
        private readonly LspSerializer serializer;
        private readonly Stream input;
        private readonly Stream output;
        private readonly object writeLock = new object();
        private readonly ConcurrentDictionary<long, (string method, TaskCompletionSource<JToken> pendingTask)> requests =
            new ConcurrentDictionary<long, (string, TaskCompletionSource<JToken>)>();
        private readonly ConcurrentDictionary<string, IJsonRpcHandler> handlers = new ConcurrentDictionary<string, IJsonRpcHandler>();
        private readonly CancellationTokenSource disposed = new CancellationTokenSource();
        private readonly Facade facade;
        private long nextId;
        private Task readLoop;

        private LanguageClient(LanguageClientOptions options)
        {
            this.options = options;
            serializer = options.Serializer ?? LspSerializer.Instance;
            input = (options.Input ?? throw new InvalidOperationException("LanguageClientOptions.Input is not set.")).AsStream();
            output = (options.Output ?? throw new InvalidOperationException("LanguageClientOptions.Output is not set.")).AsStream();
            facade = new Facade(this);
            AddHandlers(options.Handlers);

            // The progress manager of the served protocol package is internal; it is created by its
            // public constructor and receives the $/progress notifications.
            var progressManagerType = typeof(IProgressManager).Assembly.GetType(
                "OmniSharp.Extensions.LanguageServer.Protocol.Progress.ProgressManager", true);
            var loggerType = typeof(ILogger<>).MakeGenericType(progressManagerType);
            var nullLogger = Activator.CreateInstance(typeof(NullLogger<>).MakeGenericType(progressManagerType));
            var lazyLogger = Activator.CreateInstance(
                typeof(Lazy<>).MakeGenericType(loggerType),
                Delegate.CreateDelegate(
                    typeof(Func<>).MakeGenericType(loggerType),
                    nullLogger,
                    typeof(LanguageClient).GetMethod(nameof(Identity), BindingFlags.NonPublic | BindingFlags.Static)
                        .MakeGenericMethod(loggerType)));
            ProgressManager = (IProgressManager)Activator.CreateInstance(
                progressManagerType,
                (IResponseRouter)this,
                (OmniSharp.Extensions.JsonRpc.ISerializer)serializer,
                TaskPoolScheduler.Default,
                lazyLogger);
            handlers["$/progress"] = (IJsonRpcHandler)ProgressManager;
        }

        public InitializeParams ClientSettings { get; private set; }

        public InitializeResult ServerSettings { get; private set; }

        public IProgressManager ProgressManager { get; }

        public ITextDocumentLanguageClient TextDocument => facade;

        public INotebookDocumentLanguageClient NotebookDocument => facade;

        public IClientLanguageClient Client => facade;

        public IGeneralLanguageClient General => facade;

        public IWindowLanguageClient Window => facade;

        public IWorkspaceLanguageClient Workspace => facade;

        public IServiceProvider Services => this;

        // Work-done progress, dynamic registration and workspace folders are not handled by the
        // stand-in: the server's requests for them are answered with an empty result.
        IClientWorkDoneManager ILanguageClient.WorkDoneManager => null;

        IRegistrationManager ILanguageClient.RegistrationManager => null;

        ILanguageClientWorkspaceFoldersManager ILanguageClient.WorkspaceFoldersManager => null;

        /// <summary>
        /// Creates a client over the streams and handlers the options hold; <see cref="Initialize"/>
        /// starts the conversation.
        /// </summary>
        public static LanguageClient Create(Action<LanguageClientOptions> optionsAction)
        {
            var options = new LanguageClientOptions();
            optionsAction(options);
            return new LanguageClient(options);
        }

        /// <summary>
        /// Starts reading the server's messages, sends initialize with the client's capabilities,
        /// keeps the server's answer in <see cref="ServerSettings"/> and sends initialized.
        /// </summary>
        public async Task Initialize(CancellationToken token)
        {
            if (readLoop == null)
                readLoop = Task.Run(ReadLoopAsync);

            var capabilities = options.ClientCapabilities;
            if (capabilities.Window != null && options.ProgressTokens)
                capabilities.Window.WorkDoneProgress = true;

            ClientSettings = new InitializeParams
            {
                ProcessId = Process.GetCurrentProcess().Id,
                ClientInfo = options.ClientInfo,
                RootUri = options.RootUri,
                RootPath = options.RootUri?.GetFileSystemPath(),
                Capabilities = capabilities,
                Trace = options.Trace,
                InitializationOptions = options.InitializationOptions,
                WorkspaceFolders = options.RootUri == null
                    ? null
                    : new Container<WorkspaceFolder>(new WorkspaceFolder { Uri = options.RootUri, Name = "root" }),
            };

            ServerSettings = await SendRequest("initialize", ClientSettings)
                .Returning<InitializeResult>(token).ConfigureAwait(false);
            SendNotification("initialized", new InitializedParams());
        }

        /// <summary>
        /// Asks the server to shut down and then to exit.
        /// </summary>
        public async Task Shutdown()
        {
            try
            {
                using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5)))
                    await SendRequest("shutdown").ReturningVoid(timeout.Token).ConfigureAwait(false);
            }
            catch (Exception e) when (e is OperationCanceledException || e is IOException || e is ObjectDisposedException || e is RequestException)
            {
            }

            try
            {
                SendNotification("exit");
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
        }

        public void Dispose()
        {
            if (disposed.IsCancellationRequested)
                return;
            disposed.Cancel();
            foreach (var pending in requests.Values)
                pending.pendingTask.TrySetCanceled();
            input.Dispose();
            output.Dispose();
        }

        public IDisposable Register(Action<ILanguageClientRegistry> registryAction)
        {
            var registry = new LanguageClientOptions();
            registryAction(registry);
            var added = AddHandlers(registry.Handlers);
            return new Unregister(() =>
            {
                foreach (var method in added)
                    handlers.TryRemove(method, out _);
            });
        }

        public object GetService(Type serviceType)
        {
            return serviceType.IsInstanceOfType(this) ? this : null;
        }

        public void SendNotification(string method)
        {
            Send(new JObject { ["jsonrpc"] = "2.0", ["method"] = method });
        }

        public void SendNotification<T>(string method, T @params)
        {
            Send(new JObject { ["jsonrpc"] = "2.0", ["method"] = method, ["params"] = ToToken(@params) });
        }

        public void SendNotification(IRequest @params)
        {
            SendNotification(GetMethodName(@params.GetType()), (object)@params);
        }

        public IResponseRouterReturns SendRequest<T>(string method, T @params)
        {
            return new Returns(this, method, @params);
        }

        public IResponseRouterReturns SendRequest(string method)
        {
            return new Returns(this, method, null);
        }

        public Task<TResponse> SendRequest<TResponse>(IRequest<TResponse> @params, CancellationToken cancellationToken)
        {
            return SendRequest(GetMethodName(@params.GetType()), (object)@params).Returning<TResponse>(cancellationToken);
        }

        public bool TryGetRequest(long id, out string method, out TaskCompletionSource<JToken> pendingTask)
        {
            bool result = requests.TryGetValue(id, out var value);
            (method, pendingTask) = value;
            return result;
        }

        private static T Identity<T>(T value) => value;

        private static string GetMethodName(Type type)
        {
            return type.GetCustomAttribute<MethodAttribute>(true)?.Method
                ?? throw new NotSupportedException("Unable to infer method name for type " + type.FullName);
        }

        private static Exception ToException(string method, JToken id, JObject error)
        {
            int code = error.Value<int?>("code") ?? 0;
            object requestId = id?.ToString();
            string message = error.Value<string>("message");
            string data = error["data"]?.ToString() ?? string.Empty;
            switch (code)
            {
                case -32002: return new ServerNotInitializedException(requestId);
                case -32601: return new MethodNotSupportedException(requestId, method ?? "UNKNOWN");
                case -32600: return new InvalidRequestException(requestId);
                case -32602: return new InvalidParametersException(requestId);
                case -32603: return new InternalErrorException(requestId, data);
                case -32700: return new ParseErrorException(requestId);
                case -32800: return new RequestCancelledException(requestId);
                case -32801: return new ContentModifiedException(requestId);
                default: return new JsonRpcException(code, requestId, message, data);
            }
        }

        private JToken ToToken(object value)
        {
            return value == null ? JValue.CreateNull() : JToken.FromObject(value, serializer.JsonSerializer);
        }

        private List<string> AddHandlers(IEnumerable<JsonRpcHandlerDescription> descriptions)
        {
            var added = new List<string>();
            foreach (var description in descriptions)
            {
                string method;
                IJsonRpcHandler handler;
                if (description is JsonRpcHandlerInstanceDescription instance)
                {
                    method = instance.Method;
                    handler = instance.HandlerInstance;
                }
                else if (description is JsonRpcHandlerFactoryDescription factory)
                {
                    method = factory.Method;
                    handler = factory.HandlerFactory(this);
                }
                else
                    continue;

                method = method ?? handler.GetType().GetInterfaces()
                    .Select(x => x.GetCustomAttribute<MethodAttribute>(true)?.Method)
                    .FirstOrDefault(x => x != null);
                if (method == null)
                    continue;
                handlers[method] = handler;
                added.Add(method);
            }

            return added;
        }

        private void Send(JObject message)
        {
            byte[] body = System.Text.Encoding.UTF8.GetBytes(message.ToString(Newtonsoft.Json.Formatting.None));
            byte[] header = System.Text.Encoding.ASCII.GetBytes("Content-Length: " + body.Length + "\r\n\r\n");
            lock (writeLock)
            {
                output.Write(header, 0, header.Length);
                output.Write(body, 0, body.Length);
                output.Flush();
            }
        }

        private async Task<TResponse> RequestAsync<TResponse>(string method, object @params, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            long id = Interlocked.Increment(ref nextId);
            var tcs = new TaskCompletionSource<JToken>(TaskCreationOptions.RunContinuationsAsynchronously);
            requests[id] = (method, tcs);
            try
            {
                var message = new JObject { ["jsonrpc"] = "2.0", ["id"] = id, ["method"] = method };
                if (@params != null)
                    message["params"] = ToToken(@params);
                Send(message);
                using (cancellationToken.Register(() =>
                {
                    if (tcs.TrySetCanceled())
                        SendNotification("$/cancelRequest", new JObject { ["id"] = id });
                }))
                {
                    JToken result = await tcs.Task.ConfigureAwait(false);
                    if (typeof(TResponse) == typeof(Unit))
                        return (TResponse)(object)Unit.Value;
                    if (result == null || result.Type == JTokenType.Null)
                        return default;
                    return result.ToObject<TResponse>(serializer.JsonSerializer);
                }
            }
            finally
            {
                requests.TryRemove(id, out _);
            }
        }

        private async Task ReadLoopAsync()
        {
            try
            {
                while (!disposed.IsCancellationRequested)
                {
                    JObject message = await ReadMessageAsync().ConfigureAwait(false);
                    if (message == null)
                        break;
                    await DispatchAsync(message).ConfigureAwait(false);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is OperationCanceledException)
            {
            }

            // The server has gone: requests still waiting for an answer are cancelled.
            foreach (var pending in requests.Values)
                pending.pendingTask.TrySetCanceled();
        }

        private async Task<JObject> ReadMessageAsync()
        {
            int contentLength = -1;
            while (true)
            {
                string line = await ReadHeaderLineAsync().ConfigureAwait(false);
                if (line == null)
                    return null;
                if (line.Length == 0)
                {
                    if (contentLength >= 0)
                        break;
                    continue;
                }

                int colon = line.IndexOf(':');
                if (colon > 0 && string.Equals(line.Substring(0, colon).Trim(), "Content-Length", StringComparison.OrdinalIgnoreCase))
                    contentLength = int.Parse(line.Substring(colon + 1).Trim());
            }

            byte[] body = new byte[contentLength];
            int read = 0;
            while (read < contentLength)
            {
                int n = await input.ReadAsync(body, read, contentLength - read, disposed.Token).ConfigureAwait(false);
                if (n == 0)
                    return null;
                read += n;
            }

            return JObject.Parse(System.Text.Encoding.UTF8.GetString(body));
        }

        private async Task<string> ReadHeaderLineAsync()
        {
            var bytes = new List<byte>();
            var one = new byte[1];
            while (true)
            {
                int n = await input.ReadAsync(one, 0, 1, disposed.Token).ConfigureAwait(false);
                if (n == 0)
                    return null;
                if (one[0] == (byte)'\n')
                    return System.Text.Encoding.ASCII.GetString(bytes.ToArray()).TrimEnd('\r');
                bytes.Add(one[0]);
            }
        }

        private async Task DispatchAsync(JObject message)
        {
            JToken id = message["id"];
            string method = message.Value<string>("method");

            if (method == null)
            {
                // A response to one of our requests.
                if (id == null || !long.TryParse(id.ToString(), out long requestId)
                    || !requests.TryGetValue(requestId, out var pending))
                    return;
                if (message["error"] is JObject error)
                    pending.pendingTask.TrySetException(ToException(pending.method, id, error));
                else
                    pending.pendingTask.TrySetResult(message["result"]);
                return;
            }

            if (id == null)
            {
                // Notifications run in arrival order.
                if (handlers.TryGetValue(method, out var handler))
                {
                    try
                    {
                        await InvokeAsync(handler, message["params"]).ConfigureAwait(false);
                    }
                    catch (Exception)
                    {
                    }
                }

                return;
            }

            _ = Task.Run(async () =>
            {
                JObject response = new JObject { ["jsonrpc"] = "2.0", ["id"] = id };
                try
                {
                    if (handlers.TryGetValue(method, out var handler))
                        response["result"] = ToToken(await InvokeAsync(handler, message["params"]).ConfigureAwait(false));
                    else
                        response["result"] = DefaultResult(method, message["params"]) ?? throw new MethodNotSupportedException(id.ToString(), method);
                }
                catch (MethodNotSupportedException)
                {
                    response["error"] = new JObject { ["code"] = -32601, ["message"] = "Method not found: " + method };
                }
                catch (Exception e)
                {
                    response["error"] = new JObject { ["code"] = -32603, ["message"] = e.Message };
                }

                try
                {
                    Send(response);
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                }
            });
        }

        /// <summary>
        /// Answers the server's requests that no handler takes: progress creation and capability
        /// registration are accepted, configuration items get null values.
        /// </summary>
        private static JToken DefaultResult(string method, JToken @params)
        {
            switch (method)
            {
                case "window/workDoneProgress/create":
                case "client/registerCapability":
                case "client/unregisterCapability":
                case "window/showMessageRequest":
                case "workspace/workspaceFolders":
                    return JValue.CreateNull();
                case "workspace/configuration":
                    return new JArray((@params?["items"] as JArray ?? new JArray()).Select(_ => JValue.CreateNull()));
                default:
                    return null;
            }
        }

        /// <summary>
        /// Calls the MediatR Handle method of a registered handler with the message's parameters.
        /// </summary>
        private async Task<object> InvokeAsync(IJsonRpcHandler handler, JToken @params)
        {
            Type handlerInterface = handler.GetType().GetInterfaces()
                .FirstOrDefault(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IRequestHandler<,>));
            if (handlerInterface == null)
                return null;

            Type requestType = handlerInterface.GetGenericArguments()[0];
            object request = @params == null || @params.Type == JTokenType.Null
                ? Activator.CreateInstance(requestType)
                : @params.ToObject(requestType, serializer.JsonSerializer);
            var task = (Task)handlerInterface.GetMethod("Handle").Invoke(handler, new[] { request, disposed.Token });
            await task.ConfigureAwait(false);
            object result = task.GetType().GetProperty("Result")?.GetValue(task);
            return result is Unit ? null : result;
        }

        private sealed class Returns : IResponseRouterReturns
        {
            private readonly LanguageClient client;
            private readonly string method;
            private readonly object @params;

            public Returns(LanguageClient client, string method, object @params)
            {
                this.client = client;
                this.method = method;
                this.@params = @params;
            }

            public Task<TResponse> Returning<TResponse>(CancellationToken cancellationToken)
                => client.RequestAsync<TResponse>(method, @params, cancellationToken);

            public Task ReturningVoid(CancellationToken cancellationToken)
                => client.RequestAsync<Unit>(method, @params, cancellationToken);
        }

        private sealed class Unregister : IDisposable
        {
            private Action action;

            public Unregister(Action action) => this.action = action;

            public void Dispose()
            {
                Interlocked.Exchange(ref action, null)?.Invoke();
            }
        }

        /// <summary>
        /// The client's TextDocument, Workspace, Window ... views: each forwards to the client.
        /// </summary>
        private sealed class Facade : ITextDocumentLanguageClient, INotebookDocumentLanguageClient, IClientLanguageClient,
            IGeneralLanguageClient, IWindowLanguageClient, IWorkspaceLanguageClient
        {
            private readonly LanguageClient client;

            public Facade(LanguageClient client) => this.client = client;

            public IProgressManager ProgressManager => client.ProgressManager;

            public InitializeParams ClientSettings => client.ClientSettings;

            public InitializeResult ServerSettings => client.ServerSettings;

            public void SendNotification(string method) => client.SendNotification(method);

            public void SendNotification<T>(string method, T @params) => client.SendNotification(method, @params);

            public void SendNotification(IRequest request) => client.SendNotification(request);

            public IResponseRouterReturns SendRequest<T>(string method, T @params) => client.SendRequest(method, @params);

            public IResponseRouterReturns SendRequest(string method) => client.SendRequest(method);

            public Task<TResponse> SendRequest<TResponse>(IRequest<TResponse> request, CancellationToken cancellationToken)
                => client.SendRequest(request, cancellationToken);

            public bool TryGetRequest(long id, out string method, out TaskCompletionSource<JToken> pendingTask)
                => client.TryGetRequest(id, out method, out pendingTask);

            public object GetService(Type serviceType) => client.GetService(serviceType);
        }
    }
}

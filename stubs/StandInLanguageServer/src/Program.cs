/*
 * Stand-in language server for the servers that can't be had on this machine (Eclipse jdtls,
 * Eclipse lemminx, lua-language-server, PowerShell Editor Services). It speaks LSP over stdio, or
 * over a named pipe with --pipe NAME (then --session-file PATH receives the PowerShell Editor
 * Services style session details). Each locator starts it through the layout and command it builds.
 * The work on the documents is in Documents.cs.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace StandInLanguageServer
{
    public static class Program
    {
        private static readonly object WriteLock = new object();
        private static Stream output;

        public static int Main(string[] args)
        {
            string pipeName = GetOption(args, "--pipe");
            string sessionFile = GetOption(args, "--session-file");
            Stream input;
            if (pipeName != null)
            {
                var pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                if (sessionFile != null)
                {
                    File.WriteAllText(sessionFile, new JObject
                    {
                        ["status"] = "started",
                        ["languageServicePipeName"] = pipeName,
                        ["languageServiceTransport"] = "NamedPipe",
                    }.ToString());
                }

                pipe.WaitForConnection();
                input = output = pipe;
            }
            else
            {
                input = Console.OpenStandardInput();
                output = Console.OpenStandardOutput();
            }

            var server = new Documents(Notify);
            while (true)
            {
                JObject message = ReadMessage(input);
                if (message == null)
                    return 0;

                string method = message.Value<string>("method");
                JToken id = message["id"];
                if (method == "exit")
                    return 0;
                if (method == null)
                    continue;

                JToken result;
                try
                {
                    result = server.Handle(method, message["params"] as JObject);
                }
                catch (Exception e)
                {
                    if (id != null)
                        Write(new JObject { ["jsonrpc"] = "2.0", ["id"] = id, ["error"] = new JObject { ["code"] = -32603, ["message"] = e.Message } });
                    continue;
                }

                if (id == null)
                    continue;
                if (result == null)
                    Write(new JObject { ["jsonrpc"] = "2.0", ["id"] = id, ["error"] = new JObject { ["code"] = -32601, ["message"] = "Method not found: " + method } });
                else
                    Write(new JObject { ["jsonrpc"] = "2.0", ["id"] = id, ["result"] = result });
            }
        }

        private static string GetOption(string[] args, string name)
        {
            int i = Array.IndexOf(args, name);
            return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
        }

        private static void Notify(string method, JObject @params)
        {
            Write(new JObject { ["jsonrpc"] = "2.0", ["method"] = method, ["params"] = @params });
        }

        private static void Write(JObject message)
        {
            byte[] body = Encoding.UTF8.GetBytes(message.ToString(Newtonsoft.Json.Formatting.None));
            byte[] header = Encoding.ASCII.GetBytes("Content-Length: " + body.Length + "\r\n\r\n");
            lock (WriteLock)
            {
                output.Write(header, 0, header.Length);
                output.Write(body, 0, body.Length);
                output.Flush();
            }
        }

        private static JObject ReadMessage(Stream input)
        {
            int length = -1;
            while (true)
            {
                var line = new StringBuilder();
                int b;
                while ((b = input.ReadByte()) >= 0 && b != '\n')
                    line.Append((char)b);
                if (b < 0)
                    return null;
                string text = line.ToString().TrimEnd('\r');
                if (text.Length == 0 && length >= 0)
                    break;
                if (text.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                    length = int.Parse(text.Substring("Content-Length:".Length).Trim());
            }

            byte[] body = new byte[length];
            int read = 0;
            while (read < length)
            {
                int n = input.Read(body, read, length - read);
                if (n <= 0)
                    return null;
                read += n;
            }

            return JObject.Parse(Encoding.UTF8.GetString(body));
        }
    }
}

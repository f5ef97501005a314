using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Syntax.CodeCompletion;
using Xunit;

namespace Veldevik.Syntax.Parsers.Lsp.Tests
{
    internal static class LspTestHelpers
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Writes the text to a new temporary folder and gives it to the parser as the editor does.
        /// </summary>
        public static T Open<T>(T parser, string name, string text)
            where T : LspParser
        {
            string directory = Path.Combine(Path.GetTempPath(), "veldevik-lsp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            string fileName = Path.Combine(directory, name);
            File.WriteAllText(fileName, text);
            // The parser posts diagnostics to the context current when Strings is first set; a
            // plain context stands for the editor's (xunit's own waits for the never-ending post
            // operation).
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            try
            {
                parser.FileName = fileName;
                parser.Strings = new StringList(StringList.SplitLines(text));
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }

            return parser;
        }

        public static void Close(LspParser parser)
        {
            string fileName = parser.FileName;
            parser.Dispose();
            if (fileName != null)
                Directory.Delete(Path.GetDirectoryName(fileName), true);
        }

        public static IList<ISyntaxError> Errors(LspParser parser)
        {
            var errors = new List<ISyntaxError>();
            parser.GetSyntaxErrors(errors);
            return errors;
        }

        public static ISyntaxError WaitForError(LspParser parser, Func<ISyntaxError, bool> match)
        {
            var stop = DateTime.UtcNow + Timeout;
            while (true)
            {
                var error = Errors(parser).FirstOrDefault(match);
                if (error != null)
                    return error;
                Assert.True(DateTime.UtcNow < stop, "No such diagnostic: " + string.Join("; ", Errors(parser).Select(x => x.Description)));
                Thread.Sleep(100);
            }
        }

        public static T WaitForNotification<T>(LspParser parser, Action action)
            where T : EventArgs
        {
            var received = new TaskCompletionSource<T>();
            EventHandler<EventArgs> handler = (s, e) =>
            {
                if (e is T value)
                    received.TrySetResult(value);
            };
            parser.Notification += handler;
            try
            {
                action();
                Assert.True(received.Task.Wait(Timeout), typeof(T).Name + " was not raised.");
                return received.Task.Result;
            }
            finally
            {
                parser.Notification -= handler;
            }
        }

        public static async Task<CodeCompletionArgs> Complete(LspParser parser, CodeCompletionType type, Point position)
        {
            var e = new CodeCompletionArgs { CompletionType = type, StartPosition = position };
            using (var cancellation = new CancellationTokenSource(Timeout))
                await parser.DoCodeCompletionAsync(position, e, cancellation.Token, false);
            Assert.NotNull(e.Provider);
            return e;
        }
    }
}

/*
 * Formats log entries for one category and hands them to the owning provider, which sets the level
 * filter and writes the text.
 */
using System;

namespace Veldevik.Scripter.Debugger.Dap
{
    public class ScriptDebuggerLogger : Microsoft.Extensions.Logging.ILogger
    {
        private readonly string categoryName;

        private readonly ScriptDebuggerLoggerProvider provider;

        public ScriptDebuggerLogger(ScriptDebuggerLoggerProvider provider, string categoryName)
        {
            this.categoryName = categoryName;
            this.provider = provider;
        }

        public IDisposable BeginScope<TState>(TState state) => new ScriptDebuggerLoggerScope(state);

        public bool IsEnabled(Microsoft.Extensions.Logging.LogLevel logLevel)
        {
            // The level is read from the provider on every call, so changing provider.LogLevel
            // affects existing loggers at once, and a provider level of None disables all output.
            return logLevel != Microsoft.Extensions.Logging.LogLevel.None && logLevel >= provider.LogLevel;
        }

        public void Log<TState>(Microsoft.Extensions.Logging.LogLevel logLevel, Microsoft.Extensions.Logging.EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (!IsEnabled(logLevel))
            {
                return;
            }

            string logEvent;

            if (formatter != null)
            {
                logEvent = formatter(state, exception);
            }
            else
            {
                logEvent = $"{state} {exception}";
            }

            // EventId.ToString gives the event's name if set, else its number; category "Dap" with
            // id 3 and no name gives "Category Dap, Event3 - text".
            logEvent = $"Category {categoryName}, Event{eventId.ToString()} - {logEvent}";

            provider.WriteLine(logEvent);
        }
    }
}

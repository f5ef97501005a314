/*
 * Provides loggers that share one output. With no log file set, lines go to
 * System.Diagnostics.Trace; otherwise the file is opened on the first write, each line is flushed
 * at once, and changing the path or disposing closes it. File access is serialized by locking on
 * the provider instance.
 */
using System.IO;
using Microsoft.Extensions.Logging;

namespace Veldevik.Scripter.Debugger.Dap
{
    public class ScriptDebuggerLoggerProvider : Microsoft.Extensions.Logging.ILoggerProvider
    {
        private string logFile;

        private FileStream logStream;

        private StreamWriter logWriter;

        public ScriptDebuggerLoggerProvider(string logFile, LogLevel logLevel)
        {
            LogFile = logFile;
            LogLevel = logLevel;
        }

        public ScriptDebuggerLoggerProvider()
            : this(DefaultLogFile, DefaultLogLevel)
        {
        }

        /// <summary>
        /// Read only by the parameterless constructor, so set these statics before creating such a
        /// provider; a null file sends output to Trace.
        /// </summary>
        public static string DefaultLogFile { get; set; } = null;

        public static LogLevel DefaultLogLevel { get; set; } = LogLevel.Debug;

        public LogLevel LogLevel { get; set; }

        public string LogFile
        {
            get
            {
                return logFile;
            }

            set
            {
                lock (this)
                {
                    // Only a different path closes the open file; the next WriteLine reopens it
                    // under the new name.
                    if (logFile != value)
                    {
                        CloseLogFile();
                        logFile = value;
                    }
                }
            }
        }

        public Microsoft.Extensions.Logging.ILogger CreateLogger(string categoryName)
        {
            return new ScriptDebuggerLogger(this, categoryName);
        }

        public void Dispose()
        {
            lock (this)
            {
                CloseLogFile();
            }
        }

        public void WriteLine(string logEvent)
        {
            // The name is read before taking the lock and decides per line between Trace and the
            // file; an empty name also means Trace.
            string fileName = LogFile;

            if (string.IsNullOrEmpty(fileName))
            {
                System.Diagnostics.Trace.WriteLine(logEvent);
            }
            else
            {
                lock (this)
                {
                    if (!OpenLogFile())
                    {
                        return;
                    }

                    logWriter.WriteLine(logEvent);

                    // Flushing every line keeps the file current even if the process ends without
                    // Dispose.
                    logWriter.Flush();
                }
            }
        }

        protected virtual bool OpenLogFile()
        {
            if (logStream != null)
            {
                return true;
            }

            var path = Path.GetDirectoryName(logFile);
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // FileMode.Create truncates an existing file, so each reopen, such as after switching
            // the path away and back, starts the file empty.
            logStream = new FileStream(Path.Combine(this.logFile), FileMode.Create);
            logWriter = new StreamWriter(logStream);

            return true;
        }

        protected virtual void CloseLogFile()
        {
            if (logWriter != null)
            {
                logWriter.Dispose();
                logWriter = null;
            }

            if (logStream != null)
            {
                logStream.Dispose();
                logStream = null;
            }
        }
    }
}

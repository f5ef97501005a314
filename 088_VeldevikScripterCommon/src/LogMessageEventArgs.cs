using System;

namespace Veldevik.Scripter.Common
{
    /// <summary>
    /// A log line and its kind.
    /// </summary>
    public class LogMessageEventArgs : EventArgs
    {
        public LogMessageEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }

        public LogItemKind Kind { get; set; }
    }
}

namespace Veldevik.ExtensibilityStudio.ProjectConverter.Upgrade.Log
{
    /// <summary>
    /// One entry an ILogger records during an upgrade.
    /// </summary>
    internal class LogRecord
    {
        public LogRecord(string message)
        {
            Message = message;
        }

        public string Message { get; }

        public override string ToString() => Message;
    }
}

namespace Veldevik.Scripter.Debugger.TypeScript
{
    /// <summary>
    /// Class that supports writing debug messages to log file.
    /// </summary>
    internal class ScriptDebuggerLog
    {
        /// <summary>
        /// Logs the message to the log file.
        /// </summary>
        /// <param name="message">The message.</param>
        public void Log(string message)
        {
        }
    }
}

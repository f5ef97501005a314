namespace Veldevik.Scripter.Common
{
    /// <summary>
    /// Kind of a log line: a running process's standard output is Info, its error output Error.
    /// </summary>
    public enum LogItemKind
    {
        Info,
        Warning,
        Error,
    }
}

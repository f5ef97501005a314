namespace Veldevik.Scripter
{
    /// <summary>
    /// Severity of a script compilation diagnostic.
    /// </summary>
    public enum ScriptCompilationDiagnosticKind
    {
        Error,
        Warning,
        Message,
    }
}

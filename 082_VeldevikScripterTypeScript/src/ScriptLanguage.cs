namespace Veldevik.Scripter.TypeScript
{
    /// <summary>
    /// The language of a script (and of a project's files).
    /// </summary>
    public enum ScriptLanguage
    {
        TypeScript,
        JavaScript
    }
}

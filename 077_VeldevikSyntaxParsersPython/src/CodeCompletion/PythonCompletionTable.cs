namespace Veldevik.Syntax.Parsers.Python.CodeCompletion
{
    /// <summary>
    /// Kinds of completion entries; each value is the entry's member type, category and image index
    /// in the DotNetImages strip.
    /// </summary>
    public enum PythonCompletionTable
    {
        Namespaces = 0,
        Classes = 1,
        Methods = 2,
        Fields = 3,
        Locals = 4,
    }
}

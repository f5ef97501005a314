namespace Veldevik.FormDesigner.Python.Classes
{
    /// <summary>
    /// The kind of a diff operation: a deletion, an insertion or an equality.
    /// </summary>
    internal enum Operation
    {
        DELETE,
        INSERT,
        EQUAL
    }
}

namespace Veldevik.Syntax.Parsers.Advanced.Python
{
    /// <summary>
    /// A helper class that is needed for embedding icons into the binaries.
    /// </summary>
    internal class ToolboxImageHelper
    {
    }
}

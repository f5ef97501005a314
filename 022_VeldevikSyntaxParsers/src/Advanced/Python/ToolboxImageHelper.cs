/*
 * Declares an internal class with no fields or members beyond an empty constructor.
 */
namespace Veldevik.Syntax.Parsers.Advanced.Python
{
    using Veldevik.Common.Parsers.Python;
    using Veldevik.Syntax.Parsers.Python;

    internal class ToolboxImageHelper
    {
        public ToolboxImageHelper()
        {
        }
    }
}

using System.Collections.Generic;

namespace Veldevik.Syntax.Parsers.TypeScript
{
    /// <summary>
    /// A list of syntax errors.
    /// </summary>
    public interface ISyntaxErrors : IList<ISyntaxError>
    {
    }

    public class SyntaxErrors : List<ISyntaxError>, ISyntaxErrors
    {
    }
}

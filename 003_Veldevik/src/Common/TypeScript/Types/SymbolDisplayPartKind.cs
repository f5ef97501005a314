/*
 * Wraps a kind string in its own type through the StringWrapper base.
 */
using Veldevik.Common.TypeScript.Helpers;

namespace Veldevik.Common.TypeScript.Types
{
    public class SymbolDisplayPartKind : StringWrapper
    {
        public SymbolDisplayPartKind(string value)
            : base(value)
        {
        }
    }
}

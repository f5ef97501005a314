/*
 * Typed wrapper for a classification label string; adds nothing to StringWrapper.
 */
using Veldevik.Common.TypeScript.Helpers;

namespace Veldevik.Common.TypeScript.Types
{
    public class ClassifiedTypeName : StringWrapper
    {
        public ClassifiedTypeName(string value)
            : base(value)
        {
        }
    }
}

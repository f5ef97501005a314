/*
 * String-valued kind built on StringWrapper, with no added members.
 */
using Veldevik.Common.TypeScript.Helpers;

namespace Veldevik.Common.TypeScript.Types;

public class ScriptElementKind : StringWrapper
{
    public ScriptElementKind(string value)
    : base(value)
    {
    }
}

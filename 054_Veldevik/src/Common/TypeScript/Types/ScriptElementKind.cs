/*
 * Typed wrapper around a string that names a script element kind.
 */
using Veldevik.Common.TypeScript.Helpers;

namespace Veldevik.Common.TypeScript.Types {
    public class ScriptElementKind : StringWrapper {
        public ScriptElementKind(string value) : base(value) {
        }
    }
}

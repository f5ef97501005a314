/*
 * Carries the script file paths and the culture that resources are applied with when no culture is
 * given.
 */
using JetBrains.Annotations;
using System.Globalization;
using System.Linq;

namespace Veldevik.Scripter.TypeScript
{
    public class ScriptContext
    {
        public ScriptContext([NotNull] [ItemNotNull] System.Collections.Generic.IEnumerable<string> scriptFilePaths)
        {
            // Copies the sequence into an array so later changes to the source are not seen.
            this.ScriptFilePaths = scriptFilePaths.ToArray();
        }

        [NotNull]
        [ItemNotNull]
        public string[] ScriptFilePaths { get; private set; }

        [NotNull]
        public CultureInfo CurrentCulture { get; set; }
    }
}

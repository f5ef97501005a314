/*
 * Holds one script's settings as read-only properties fixed at construction, and is compared
 * through CodeEnvironmentComparer.
 */
using System.Collections.Generic;

namespace Veldevik.Common.Python
{
    public class CodeEnvironment : ICodeEnvironment
    {
        public CodeEnvironment(
            IEnumerable<IScriptGlobalItem> globalItems,
            IList<string> modulesSearchPaths,
            IList<string> imports = null,
            IList<string> references = null,
            TechnologyEnvironment technology = TechnologyEnvironment.System)
        {
            // A null argument becomes an empty array, so readers never see null for these four
            // properties. Those arrays are fixed-size, so calling Add on the resulting lists
            // throws NotSupportedException.
            GlobalItems = globalItems ?? new IScriptGlobalItem[] { };
            ModulesSearchPaths = modulesSearchPaths ?? new string[] { };
            Imports = imports ?? new string[] { };
            References = references ?? new string[] { };
            Technology = technology;
        }

        public IEnumerable<IScriptGlobalItem> GlobalItems { get; }

        public IList<string> ReferencedAssemblyPaths { get; } = new List<string>();

        public IList<string> ModulesSearchPaths { get; }

        public IList<string> Imports { get; }

        public IList<string> References { get; }

        public TechnologyEnvironment Technology { get; }
    }
}

/*
 * Describes the settings a script runs with. Module search paths are part of it, but
 * CodeEnvironmentComparer ignores them.
 */
using System.Collections.Generic;

namespace Veldevik.Common.Python
{
    public interface ICodeEnvironment
    {
        IEnumerable<IScriptGlobalItem> GlobalItems { get; }

        IList<string> ModulesSearchPaths { get; }

        IList<string> Imports { get; }

        IList<string> References { get; }

        TechnologyEnvironment Technology { get; }
    }
}

/*
 * Exposes a script run's global items, imports, module search paths and references through
 * ICodeEnvironment. It reads them from the run on every access and returns the run's own lists,
 * and it derives the technology from the referenced frameworks flags.
 */
using System.Collections.Generic;

using Veldevik.Common;
using Veldevik.Common.Python;

namespace Veldevik.Scripter.IronPython
{
    internal class ScriptCodeEnvironment : ICodeEnvironment
    {
        private readonly ScriptRun scriptRun;

        public ScriptCodeEnvironment(ScriptRun scriptRun)
        {
            this.scriptRun = scriptRun;
        }

        public IEnumerable<IScriptGlobalItem> GlobalItems => scriptRun.GlobalItems;

        public IList<string> Imports => scriptRun.ScriptSource.Imports;

        public IList<string> ModulesSearchPaths => scriptRun.ScriptSource.ModulesSearchPaths;

        public TechnologyEnvironment Technology
        {
            get
            {
                // The two flags map to a technology: both set gives CrossPlatform, only NetCore
                // gives DotNetCore, and only NetFramework gives NetFramework.
                var netFrameworkIsIncluded =
                    (scriptRun.ScriptSource.ReferencedFrameworks & Framework.NetFramework) != 0;
                var netCoreFrameworkIsIncluded =
                    (scriptRun.ScriptSource.ReferencedFrameworks & Framework.NetCore) != 0;

                if (netCoreFrameworkIsIncluded && netFrameworkIsIncluded)
                {
                    return TechnologyEnvironment.CrossPlatform;
                }

                if (netCoreFrameworkIsIncluded && !netFrameworkIsIncluded)
                {
                    return TechnologyEnvironment.DotNetCore;
                }

                if (!netCoreFrameworkIsIncluded && netFrameworkIsIncluded)
                {
                    return TechnologyEnvironment.NetFramework;
                }

                // Reached when neither the NetFramework nor the NetCore bit is set, for example
                // when ReferencedFrameworks is zero.
                return TechnologyEnvironment.Unknown;
            }
        }

        public IList<string> References => scriptRun.ScriptSource.References;
    }
}

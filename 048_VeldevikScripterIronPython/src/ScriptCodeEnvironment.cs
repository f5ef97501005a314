/*
 * Exposes a ScriptRun as an ICodeEnvironment by reading its global items and the script source's
 * imports, module paths, references and framework flags. Every property reads through on each
 * access, so changes to the run are seen at once.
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
            => this.scriptRun = scriptRun;

        public IEnumerable<IScriptGlobalItem> GlobalItems => scriptRun.GlobalItems;

        public IList<string> Imports => scriptRun.ScriptSource.Imports;

        public IList<string> ModulesSearchPaths => scriptRun.ScriptSource.ModulesSearchPaths;

        public TechnologyEnvironment Technology
        {
            get
            {
                // The mapping is the same as the host's GetDefaultAssemblies: both flags give
                // WpfAndWindowsForms, only one gives that environment, and neither gives System.
                bool hasWinFormsRef = (scriptRun.ScriptSource.ReferencedFrameworks & Veldevik.Common.Python.Framework.WindowsForms) != 0;
                bool hasWpfRef = (scriptRun.ScriptSource.ReferencedFrameworks & Veldevik.Common.Python.Framework.Wpf) != 0;

                if (hasWpfRef && hasWinFormsRef)
                {
                    return TechnologyEnvironment.WpfAndWindowsForms;
                }
                else if (hasWpfRef && !hasWinFormsRef)
                {
                    return TechnologyEnvironment.Wpf;
                }
                else if (!hasWpfRef && hasWinFormsRef)
                {
                    return TechnologyEnvironment.WindowsForms;
                }
                else
                {
                    return TechnologyEnvironment.System;
                }
            }
        }

        public IList<string> References => scriptRun.ScriptSource.References;
    }
}

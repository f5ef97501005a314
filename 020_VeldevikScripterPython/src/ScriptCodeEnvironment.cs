/*
 * Adapts a script run to ICodeEnvironment by forwarding its global items and its script source's
 * imports, module search paths and references. The framework flags are turned into a single
 * technology value each time the property is read, so nothing is cached.
 */
namespace Veldevik.Scripter.Python
{
    using System.Collections.Generic;

    using Veldevik.Common;
    using Veldevik.Common.Python;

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
                var frameworks = scriptRun.ScriptSource.ReferencedFrameworks;
                // The flags are tested by masking, so bits for other frameworks do not change the
                // result.
                bool isWinForms = (frameworks & Framework.WindowsForms) != 0;
                bool isWpf = (frameworks & Framework.Wpf) != 0;
                // Both flags set gives WpfAndWindowsForms, one flag gives that framework, and neither gives System.
                if(isWinForms && isWpf)
                    return TechnologyEnvironment.WpfAndWindowsForms;
                if(isWinForms && !isWpf)
                    return TechnologyEnvironment.WindowsForms;
                if(!isWinForms && isWpf)
                    return TechnologyEnvironment.Wpf;
                // Reached only when neither flag is set, including when ReferencedFrameworks has
                // no bits at all.
                return TechnologyEnvironment.System;
            }
        }

        public IList<string> References => scriptRun.ScriptSource.References;
    }
}

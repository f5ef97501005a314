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
                // The WinForms flag alone stands for both WinForms and WPF.
                bool isWinFormsOrWpf = (frameworks & ReferencedFramework.WinForms) != 0;
                bool isAvalonia = (frameworks & ReferencedFramework.Avalonia) != 0;
                // Both flags set gives Any, one flag gives that framework, and neither gives None.
                if(isWinFormsOrWpf && isAvalonia)
                    return TechnologyEnvironment.Any;
                if(isWinFormsOrWpf && !isAvalonia)
                    return TechnologyEnvironment.WinFormsOrWpf;
                if(!isWinFormsOrWpf && isAvalonia)
                    return TechnologyEnvironment.Avalonia;
                return TechnologyEnvironment.None;
            }
        }

        public IList<string> References => scriptRun.ScriptSource.References;
    }
}

namespace Veldevik.Scripter.Python
{
    #nullable enable

    /// <summary>
    /// Defines interface to a variable code environment.
    /// </summary>
    internal class ScriptCodeEnvironment : Common.Python.ICodeEnvironment
    {
        private readonly ScriptRun scriptRun;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptCodeEnvironment"/>
        /// class.
        /// </summary>
        /// <param name="scriptRun">Script run for this code.</param>
        public ScriptCodeEnvironment(ScriptRun scriptRun)
        {
            this.scriptRun = scriptRun;
        }

        /// <summary>
        /// Gets global items.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Common.Python.IScriptGlobalItem> GlobalItems =>
            scriptRun.GlobalItems;

        /// <summary>
        /// Gets list of imports statements for the script parser.
        /// </summary>
        public System.Collections.Generic.IList<string> Imports =>
            scriptRun.ScriptSource.Imports;

        /// <summary>
        /// Gets list of search paths for modules.
        /// </summary>
        public System.Collections.Generic.IList<string> ModulesSearchPaths =>
           scriptRun.ScriptSource.ModulesSearchPaths;

        /// <summary>
        /// Gets technology that should be used.
        /// </summary>
        public Common.TechnologyEnvironment Technology
        {
            get
            {
                // ReferencedFrameworks is a flag set, so both frameworks can be referenced at once
                // and are tested separately.
                var net70 = (scriptRun.ScriptSource.ReferencedFrameworks
                    & Common.Python.ReferencedPythonFrameworks.Net70) != 0;
                var net80 = (scriptRun.ScriptSource.ReferencedFrameworks
                    & Common.Python.ReferencedPythonFrameworks.Net80) != 0;

                // The four flag combinations each map to one technology value; any other bits
                // leave the result None.
                if (net80 && net70)
                {
                    return Common.TechnologyEnvironment.Net70AndNet80;
                }

                if (net80 && !net70)
                {
                    return Common.TechnologyEnvironment.Net80;
                }

                if (!net80 && net70)
                {
                    return Common.TechnologyEnvironment.Net70;
                }

                // Reached only when neither framework flag is set.
                return Common.TechnologyEnvironment.None;
            }
        }

        /// <summary>
        /// Gets list of file names/dlls to reference.
        /// </summary>
        public System.Collections.Generic.IList<string> References =>
             scriptRun.ScriptSource.References;
    }
}

/*
 * Start options for TypeScript debugging: the constructor turns breaking on exceptions on by
 * default, and RunSynchronously adds a flag that defaults to false.
 */
namespace Veldevik.Scripter.Debugger.TypeScript
{
    using Veldevik.Scripter;
    using Veldevik.Scripter.Debugger;

    // #GeneratedCode# #ScriptDebugger#
    public class TypeScriptStartDebuggingOptions : StartDebuggingOptions
    {
        public TypeScriptStartDebuggingOptions()
        {
            BreakOnExceptions = true;
        }

        public bool RunSynchronously { get; set; }
    }
}

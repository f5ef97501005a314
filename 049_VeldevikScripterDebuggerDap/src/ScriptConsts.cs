/*
 * Holds the folder name ScriptHost appends to the temp path.
 */
namespace Veldevik.Scripter.Debugger.Dap
{
    public class ScriptConsts
    {
        public static string DefaultModuleGeneratedDirectory = "Veldevik Scripter for IronPython Generated Modules";
    }
}

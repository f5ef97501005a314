/*
 * Holds a shared default directory name for generated modules in a public static field that is not
 * read-only.
 */
namespace Veldevik.Scripter.IronPython
{
    public class ScriptConsts
    {
        public static string DefaultModuleGeneratedDirectory = "Veldevik Scripter for IronPython Generated Modules";
    }
}

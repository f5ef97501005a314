/*
 * Holds a shared default name for the generated-modules directory.
 */
namespace Veldevik.Scripter.Python
{
    public class ScriptConsts
    {
        public static string DefaultModuleGeneratedDirectory =
            "Veldevik Scripter for Python Generated Modules";
    }
}

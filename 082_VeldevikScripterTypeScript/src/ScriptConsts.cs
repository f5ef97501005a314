/*
 * Shared names and defaults for generated modules, file extensions and expression evaluation.
 */
namespace Veldevik.Scripter.TypeScript
{
    public class ScriptConsts
    {
        /// <summary>
        /// A static field, not a const, so it can be reassigned while the program runs.
        /// </summary>
        public static string DefaultModuleGeneratedDirectory = "Veldevik Scripter for JS Generated Modules";
        public const string DefaultTypeScriptExtension = ".ts";
        public const string DefaultJavaScriptExtension = ".js";
        public const string EvaluateExpressionFunction = "Evaluate";
    }
}

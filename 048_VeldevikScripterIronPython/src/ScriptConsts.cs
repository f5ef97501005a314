namespace Veldevik.Scripter.IronPython
{
    public class ScriptConsts
    {
        /// <summary>
        /// This field is static and not readonly, so it can be reassigned.
        /// </summary>
        public static string DefaultModuleGeneratedDirectory = "Veldevik Scripter for IronPython Generated Modules";
    }
}

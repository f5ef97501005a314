/*
 * Supplies TypeScript support code read from a resource embedded in this assembly, paired with a
 * fixed document name. The text is loaded on the first call to GetSystemSupportCode and kept in a
 * static field. Later calls return that same instance without reading the resource again.
 */
namespace Veldevik.Common.TypeScript
{
    public class SystemSupportCode
    {
        public SystemSupportCode(string documentName, string code)
        {
            DocumentName = documentName;
            Code = code;
        }
        
        public string DocumentName { get; }
        
        public string Code { get; }
    }

    public static class SystemSupportCodeService
    {
        public const string SystemSupportCodeFileName = "VeldevikSystemSupport.ts";

        static SystemSupportCode systemSupportCode;

        public static SystemSupportCode GetSystemSupportCode()
        {
            return systemSupportCode ?? (systemSupportCode = new SystemSupportCode(SystemSupportCodeFileName, LoadSystemSupportCode()));
        }

        static string LoadSystemSupportCode()
        {
            return typeof(SystemSupportCodeService).Assembly.GetManifestResourceStream("Veldevik.Common.TypeScript.Resources.VeldevikSystemSupport.ts").GetAllText();
        }
    }
}

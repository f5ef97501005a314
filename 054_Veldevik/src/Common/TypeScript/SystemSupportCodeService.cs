/*
 * Provides the support code document, read once from a resource embedded in this assembly and then
 * cached in a static field.
 */
using System.IO;

namespace Veldevik.Common.TypeScript {
    /// <summary>
    /// Service for generating system support code.
    /// </summary>
    public static class SystemSupportCodeService
    {
        /// <summary>
        /// File name of system support code document. (Doesn't exist as file.)
        /// </summary>
        public const string SystemSupportCodeFileName = "VeldevikSystemSupport.ts";

        /// <summary>
        /// Null until the first call to GetSystemSupportCode; afterwards every call returns this
        /// same instance.
        /// </summary>
        private static SystemSupportCode systemSupportCode;

        /// <summary>
        /// Gets document with system support code.
        /// </summary>
        /// <returns></returns>
        public static SystemSupportCode GetSystemSupportCode()
        {
            return systemSupportCode ?? (systemSupportCode = new SystemSupportCode(SystemSupportCodeFileName, LoadSystemSupportCode()));
        }

        private static string LoadSystemSupportCode()
        {
            // The resource name is fixed, while the document is reported under
            // SystemSupportCodeFileName, which has no file on disk.
            var resourceStream = typeof(SystemSupportCodeService).Assembly.GetManifestResourceStream("Veldevik.Common.TypeScript.Resources.VeldevikSystemSupport.ts");
            return resourceStream.GetAllText();
        }
    }
}

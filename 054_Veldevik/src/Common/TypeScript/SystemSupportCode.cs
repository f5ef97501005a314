/*
 * Immutable pair of a document name and its source code, used to carry support code that other
 * documents are combined with.
 */
namespace Veldevik.Common.TypeScript {
    /// <summary>
    /// Represents document with system support code that should be added to other documents.
    /// </summary>
    public class SystemSupportCode
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SystemSupportCode"/> class
        /// with specified document name and code.
        /// </summary>
        /// <param name="documentName">Document name.</param>
        /// <param name="code">Source code.</param>
        public SystemSupportCode(string documentName, string code)
        {
            // Both values are set only here and exposed read-only; null is not rejected.
            DocumentName = documentName;
            Code = code;
        }
        /// <summary>
        /// Gets document name.
        /// </summary>
        public string DocumentName { get; }
        /// <summary>
        /// Gets source code.
        /// </summary>
        public string Code { get; }
    }
}

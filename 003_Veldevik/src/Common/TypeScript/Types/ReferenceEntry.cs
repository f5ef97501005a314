/*
 * Adds to a document span a write-access flag and a nullable in-string flag, both set once by the
 * constructor.
 */
namespace Veldevik.Common.TypeScript.Types
{
    public class ReferenceEntry : DocumentSpan
    {
		public ReferenceEntry(TextSpan textSpan, string fileName, bool isWriteAccess, bool? isInString)
			: base(textSpan, fileName)
		{
			IsWriteAccess = isWriteAccess;
			IsInString = isInString;
		}

		public bool IsWriteAccess { get; }

		public bool? IsInString { get; }
	}
}

/*
 * Immutable pair of a text span and the name of the file it lies in.
 */
namespace Veldevik.Common.TypeScript.Types
{
	public class DocumentSpan
	{
		public DocumentSpan(TextSpan textSpan, string fileName)
		{
			TextSpan = textSpan;
			FileName = fileName;
		}

		public TextSpan TextSpan { get; }

		public string FileName { get; }
	}
}

/*
 * Immutable file snapshot: name, full text and version number.
 */
namespace Veldevik.Common.TypeScript.Types
{
	public class Document
	{
		#region Constructors

		public Document(string fileName, string text, int version)
		{
			FileName = fileName;
			Text = text;
			Version = version;
		}

		#endregion

		#region Properties

		public string FileName { get; }

		public string Text { get; }

		public int Version { get; }

		#endregion

		#region Methods

		// ReSharper disable once UnusedMember.Global
		public static Document FromJs(dynamic obj)
		{
			// Members are read through dynamic binding, so a missing member or a wrong type fails
			// only at run time.
			return new Document(obj.fileName, obj.text, obj.version);
		}

		#endregion
	}
}

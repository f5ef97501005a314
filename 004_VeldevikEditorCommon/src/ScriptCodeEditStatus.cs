/*
 * Immutable snapshot of the editor's status texts: caret position, read-only or modified state,
 * and overwrite mode.
 */
namespace Veldevik.Editor.Common
{
	public class ScriptCodeEditStatus
	{
		public ScriptCodeEditStatus(string position, string modified, string overwrite)
		{
			Position = position;
			Modified = modified;
			Overwrite = overwrite;
		}

		public string Position { get; }

		public string Modified { get; }

		public string Overwrite { get; }
	}
}

namespace Veldevik.Common.TypeScript.Compiler
{
	/// <summary>
	/// Supplies the text of a script file (for example from an editor); null when it has none.
	/// </summary>
	public interface IScriptFileLoader
	{
		string LoadFile(string fileName);
	}
}

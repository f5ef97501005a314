namespace Veldevik.Common.TypeScript.Compiler
{
	/// <summary>
	/// Rewrites a source file's text before the compiler reads it.
	/// </summary>
	public interface ITsPreprocessor
	{
		bool CanPreprocess(string fileName);

		string Preprocess(string fileName, string text);
	}
}

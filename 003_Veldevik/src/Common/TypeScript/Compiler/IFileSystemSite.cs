namespace Veldevik.Common.TypeScript.Compiler
{
	/// <summary>
	/// File access the script side (veldevikTsParser) calls back; the member names are those the
	/// JavaScript code uses.
	/// </summary>
	public interface IFileSystemSite
	{
		void writeFile(string fileName, string data);

		bool fileExists(string fileName);

		string readAllTextFromFile(string fileName);

		string getCurrentDirectory();

		string[] readDirectory(string path, string[] extensions, string[] exclude, string[] include, int? depth);
	}
}

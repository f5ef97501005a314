using System.IO;

namespace Veldevik.Common.TypeScript.Compiler
{
	public static class FileSystemUtility
	{
		/// <summary>
		/// Creates the directory, with its missing parents, when it does not exist yet.
		/// </summary>
		public static void EnsureDirectoryExists(string directoryPath)
		{
			if (!Directory.Exists(directoryPath))
				Directory.CreateDirectory(directoryPath);
		}
	}
}

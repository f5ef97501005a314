/*
 * Finds Python module files on disk, parses them with PythonParser and caches the resulting module
 * symbols. LoadModule turns a module name into a path with ResolvePath and passes it to the
 * private LoadFile. LoadFile returns the cached symbol while the file's last write time matches
 * the recorded one, and re-parses the file otherwise. Both caches are static, shared by all
 * callers and keyed by the lower-cased path, so paths that differ only in case share one entry;
 * Clear empties both caches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Veldevik.Common;
using Veldevik.Common.Python;

namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
	/// <summary>
	/// Implements loading of Python modules.
	/// </summary>
	public static class PythonModuleLoader
	{
		/// <summary>
		/// Cached python modules symbols (lower case file name used as key).
		/// </summary>
		static IDictionary<string, IPythonModuleSymbol> importedModules =
			new Dictionary<string, IPythonModuleSymbol>();
		
		/// <summary>
		/// Cached file dates (lower case file name used as key).
		/// </summary>
		static IDictionary<string, DateTime> fileDates =
			new Dictionary<string, DateTime>();

		/// <summary>
		/// Clears cached modules and file dates.
		/// </summary>
		public static void Clear()
		{
			fileDates.Clear();
			importedModules.Clear();
		}

		/// <summary>
		/// Loads a python module from the file with a given module name
		/// using rules from <see cref="ICodeEnvironment"/> interface.
		/// </summary>
		/// <param name="codeEnvironment">A model of python code environment</param>
		/// <param name="moduleName">Module name without extension.
		/// </param>
		public static IPythonModuleSymbol LoadModule(
			ICodeEnvironment codeEnvironment, string moduleName)
		{
			// An empty path from ResolvePath means the module was not found, so null is returned.
			string fileName = ResolvePath(codeEnvironment, moduleName);
			if (!String.IsNullOrEmpty(fileName))
				return LoadFile(codeEnvironment, fileName);

			return null;
		}

		/// <summary>
		/// A static method to load Python text file to <see cref="IStringList"/>
		/// interface.
		/// </summary>
		/// <param name="fileName">Name of the python file</param>
		/// <returns>A string list object</returns>
		public static IStringList LoadFile(string fileName)
		{
			StringList lines = new StringList();
			FileInfo fileInfo = new FileInfo(fileName);
			// A missing file yields an empty list instead of an exception.
			if (fileInfo.Exists)
				lines.LoadFile(fileName);
			return lines;
		}

		// checks if cached python module is up-to date, using its modification date
		private static bool IsUpToDate(string fileName)
		{
			DateTime fileDate;
			// A file with no recorded date is compared against DateTime.MinValue, so it counts as
			// changed.
			if (!fileDates.TryGetValue(fileName.ToLower(), out fileDate))
				fileDate = DateTime.MinValue;
			DateTime actualFileDate = File.GetLastWriteTime(fileName);
			return actualFileDate == fileDate;
		}

		// creates new python parser for a loaded module
		// it is used to parse and get symbols from that module
		private static PythonParser CreateParser(
			ICodeEnvironment codeEnvironment, string fileName)
		{
			PythonParser parser = new PythonParser();

			parser.FileName = fileName;
			parser.Strings = LoadFile(fileName);
			parser.CodeEnvironment = codeEnvironment;
			parser.Model.IsGlobal = false;
			return parser;
		}

		// loads (and caches) python module with given file name
		// and gets its module symbol
		private static IPythonModuleSymbol LoadFile(
			ICodeEnvironment codeEnvironment, string fileName)
		{
			string fileKey = fileName.ToLower();
			IPythonModuleSymbol moduleSymbol;

			if (importedModules.TryGetValue(fileKey, out moduleSymbol))
			{
				// A null entry is returned at once. It is either a module still being parsed
				// further up the call stack, so a recursive import ends here, or a module whose
				// parse produced no symbol, which stays null until Clear runs.
				if (moduleSymbol == null || IsUpToDate(fileName))
					return moduleSymbol;
			}

			importedModules[fileKey] = null; // reserve module name, avoid recursive imports
			PythonParser parser = CreateParser(codeEnvironment, fileName);
			parser.ReparseText();
			moduleSymbol = parser.Model.ModuleSymbol;
			if (moduleSymbol != null)
			{
				importedModules[fileKey] = moduleSymbol;
				// The date is recorded only when parsing produced a symbol, and later calls
				// compare against it through IsUpToDate.
				fileDates[fileKey] = File.GetLastWriteTime(fileName);
			}

			return moduleSymbol;
		}

		// Searches module file which matches a given
		// module name using the python path specified in <see cref="ICodeEnvironment"/>.
		private static string ResolvePath(ICodeEnvironment codeEnvironment, string path)
		{
			// Names containing invalid path characters or wildcards are rejected with an empty
			// string before any file lookup.
			if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
				return String.Empty;

			if ((path.IndexOf('?') >= 0) || (path.IndexOf('*') >= 0))
				return String.Empty;

			path = path.Replace("/", "\\");
			path = Path.ChangeExtension(path, ".py");
			// A rooted path is used only if that exact file exists; the search paths are not
			// consulted for it.
			if (Path.IsPathRooted(path))
			{
				if (!File.Exists(path))
					return String.Empty;

				return path;
			}

			if (codeEnvironment != null && codeEnvironment.ModulesSearchPaths != null)
			{
				// Search paths are tried in order and the first existing file wins; empty or
				// whitespace entries are skipped.
				foreach (string codePath in codeEnvironment.ModulesSearchPaths)
				{
					if (!String.IsNullOrEmpty(codePath)
						&& !String.IsNullOrWhiteSpace(codePath))
					{
						string testPath = Path.Combine(codePath, path);
						FileInfo fileInfo = new FileInfo(testPath);
						if (fileInfo.Exists)
							return testPath;
					}
				}
			}

			return String.Empty;
		}
	}
}

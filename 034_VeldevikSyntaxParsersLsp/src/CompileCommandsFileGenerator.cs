/*
 * Builds the text of a compile_commands.json compilation database from a CProject, with one entry
 * per source file holding the file, its folder and a clang command line that carries every include
 * folder. CreateData maps the source files in list order to SourceFileData records, and Serialize
 * then writes the array as indented UTF-8 JSON. A project with no source files yields an empty
 * JSON array.
 */
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using Veldevik.Common;

namespace Veldevik.Syntax.Parsers.Lsp
{
	// https://clang.llvm.org/docs/JSONCompilationDatabase.html
	internal static class CompileCommandsFileGenerator
	{
		public static string Generate(CProject project)
		{
			return Serialize(CreateData(project));
		}

		private static string Serialize(SourceFileData[] data)
		{
			// The writer does not own the stream, so the stream stays open after the writer's
			// using block flushes and closes it. Output is indented with four spaces.
			using (var stream = new MemoryStream())
			{
				//https://docs.microsoft.com/en-us/dotnet/api/system.xml.xmldictionarywriter
				using (var writer = JsonReaderWriterFactory.CreateJsonWriter(
					stream,
					Encoding.UTF8,
					false,
					true,
					"    "))
				{
					var serializer = new DataContractJsonSerializer(typeof(SourceFileData[]));
					serializer.WriteObject(writer, data);
				}

				// The stream is rewound only after the writer is disposed, so all buffered JSON
				// has been written before it is read back.
				stream.Position = 0;
				return stream.GetAllText();
			}
		}

		private static SourceFileData[] CreateData(CProject project)
		{
			return project.SourceFiles.Select(x => GetSourceFileData(x, project)).ToArray();
		}

		private static SourceFileData GetSourceFileData(string sourceFile, CProject project)
		{
			return new SourceFileData
			{
				File = sourceFile,
				Directory = Path.GetDirectoryName(sourceFile),
				Command = GetSourceFileCommand(sourceFile, project)
			};
		}
		
		private static string GetSourceFileCommand(string sourceFile, CProject project)
		{
			// Every command starts with the same Microsoft-compatibility and C++17 flags. For
			// example, include folder C:\inc and file C:\src\a.cpp give '...-std=c++17 -I "C:\inc"
			// "C:\src\a.cpp"', with two spaces before the file because both the base text and each
			// include entry end in a space.
			var builder = new StringBuilder("clang-tool -fms-extensions -fms-compatibility -fms-compatibility-version=19 -std=c++17 ");

			foreach (var includeDirectory in project.IncludeDirectories)
			{
				builder.Append("-I \"" + includeDirectory + "\" ");
			}

			builder.Append(" \"" + sourceFile + "\"");

			return builder.ToString();
		}

		/// <summary>
		/// The DataMember names give the lowercase keys that the compilation database format reads.
		/// </summary>
		[DataContract]
		public class SourceFileData
		{
			[DataMember(Name = "directory")]
			public string Directory { get; set; }

			[DataMember(Name = "command")]
			public string Command { get; set; }

			[DataMember(Name = "file")]
			public string File { get; set; }
		}
	}
}

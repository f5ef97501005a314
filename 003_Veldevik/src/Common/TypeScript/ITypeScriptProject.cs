using System.Collections.Generic;
using Veldevik.Common.TypeScript.Compiler;
using Veldevik.Common.TypeScript.HostObjects;

namespace Veldevik.Common.TypeScript
{
	/// <summary>
	/// A TypeScript project: its documents live in one parser, its host items and type definition
	/// paths decide what the scripts see.
	/// </summary>
	public interface ITypeScriptProject : ITypeDefinitionsLocator
	{
		V8Parser Parser { get; }

		HostItemsConfiguration HostItemsConfiguration { get; set; }

		new IEnumerable<string> TypeDefinitionsSearchPaths { get; set; }

		new string ProjectDirectory { get; set; }

		void Reset();

		void RegisterDefaultAssemblies(TechnologyEnvironment technologyEnvironment);

		void RegisterCodeFiles(string[] files);

		void UnregisterCodeFiles(string[] files);

		void ReplaceCodeFile(string fileName, string text);
	}
}

using System.Collections.Generic;

namespace Veldevik.TsTypedefsGenerator.Core
{
	/// <summary>
	/// The declaration files generated for the assemblies, and the root file (clr.d.ts) that
	/// references them and declares the host variables.
	/// </summary>
	public class TsGeneratorOutput
	{
		public TsGeneratorOutput(IReadOnlyList<GeneratorOutputForAssembly> generatedTypedefsForAssemblies, string aggregatedReferencesCode)
		{
			GeneratedTypedefsForAssemblies = generatedTypedefsForAssemblies;
			AggregatedReferencesCode = aggregatedReferencesCode;
		}

		public IReadOnlyList<GeneratorOutputForAssembly> GeneratedTypedefsForAssemblies { get; }

		public string AggregatedReferencesCode { get; }
	}
}

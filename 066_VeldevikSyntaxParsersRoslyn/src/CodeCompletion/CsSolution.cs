/*
 * The C# solution: C# parse and compilation options; conditionals are preprocessor symbols,
 * imported namespaces become global usings (script usings for a script solution).
 */
using System;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;

namespace Veldevik.Syntax.Parsers.Roslyn.CodeCompletion
{
    /// <summary>
    /// Roslyn solution for C# code.
    /// </summary>
    public class CsSolution : RoslynSolution
    {
        private const string GlobalUsingsFile = "GlobalUsings.g.cs";
        private static readonly Lazy<CsSolution> defaultSolution = new Lazy<CsSolution>(() => new CsSolution(false));
        private static readonly Lazy<CsSolution> defaultScriptSolution = new Lazy<CsSolution>(() => new CsSolution(true));

        /// <summary>
        /// Initializes a new instance of the <see cref="CsSolution"/> class.
        /// </summary>
        /// <param name="isScript">True to parse code files as C# scripts.</param>
        public CsSolution(bool isScript = false)
            : base(LanguageNames.CSharp, isScript)
        {
        }

        /// <summary>Gets the solution C# parsers share.</summary>
        public static IRoslynSolution DefaultSolution => defaultSolution.Value;

        /// <summary>Gets the solution C# script parsers share.</summary>
        public static IRoslynSolution DefaultScriptSolution => defaultScriptSolution.Value;

        public override string DefaultExtension => IsScript ? ".csx" : ".cs";

        protected override CompilationOptions CreateCompilationOptions()
        {
            return new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary, allowUnsafe: true);
        }

        protected override ParseOptions CreateParseOptions()
        {
            return new CSharpParseOptions(LanguageVersion.Latest, DocumentationMode.Parse, IsScript ? SourceCodeKind.Script : SourceCodeKind.Regular);
        }

        protected override ParseOptions WithConditionals(ParseOptions options, string[] conditionals)
        {
            // C# symbols carry no value: "_MyType=WindowsForms" defines _MyType.
            return ((CSharpParseOptions)options).WithPreprocessorSymbols(conditionals.Select(x => x.Split('=')[0].Trim()).Where(x => x.Length > 0));
        }

        protected override ParseOptions WithLanguageVersion(ParseOptions options, string version)
        {
            return LanguageVersionFacts.TryParse(version, out LanguageVersion result) ? ((CSharpParseOptions)options).WithLanguageVersion(result) : options;
        }

        protected override Project WithNamespaces(Project project, string[] namespaces, string rootNamespace)
        {
            if (IsScript)
                return project.WithCompilationOptions(((CSharpCompilationOptions)project.CompilationOptions).WithUsings(namespaces));
            var text = SourceText.From(string.Concat(namespaces.Select(x => "global using global::" + x + ";\n")));
            var document = project.Documents.FirstOrDefault(x => x.Name == GlobalUsingsFile);
            return document != null ? document.WithText(text).Project : project.AddDocument(GlobalUsingsFile, text).Project;
        }
    }
}

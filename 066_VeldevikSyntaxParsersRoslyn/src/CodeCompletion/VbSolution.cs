/*
 * The Visual Basic solution: VB parse and compilation options; conditionals are preprocessor
 * constants ("_MyType=WindowsForms" gives _MyType the string value), imported namespaces are
 * project imports and the root namespace is the project's.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.VisualBasic;

namespace Veldevik.Syntax.Parsers.Roslyn.CodeCompletion
{
    /// <summary>
    /// Roslyn solution for Visual Basic code.
    /// </summary>
    public class VbSolution : RoslynSolution
    {
        private static readonly Lazy<VbSolution> defaultSolution = new Lazy<VbSolution>(() => new VbSolution(false));
        private static readonly Lazy<VbSolution> defaultScriptSolution = new Lazy<VbSolution>(() => new VbSolution(true));

        /// <summary>
        /// Initializes a new instance of the <see cref="VbSolution"/> class.
        /// </summary>
        /// <param name="isScript">True to parse code files as scripts.</param>
        public VbSolution(bool isScript = false)
            : base(LanguageNames.VisualBasic, isScript)
        {
        }

        /// <summary>Gets the solution Visual Basic parsers share.</summary>
        public static IRoslynSolution DefaultSolution => defaultSolution.Value;

        /// <summary>Gets the solution Visual Basic script parsers share.</summary>
        public static IRoslynSolution DefaultScriptSolution => defaultScriptSolution.Value;

        public override string DefaultExtension => IsScript ? ".vbx" : ".vb";

        protected override CompilationOptions CreateCompilationOptions()
        {
            return new VisualBasicCompilationOptions(OutputKind.DynamicallyLinkedLibrary);
        }

        protected override ParseOptions CreateParseOptions()
        {
            return new VisualBasicParseOptions(LanguageVersion.Latest, DocumentationMode.Parse, IsScript ? SourceCodeKind.Script : SourceCodeKind.Regular);
        }

        protected override ParseOptions WithConditionals(ParseOptions options, string[] conditionals)
        {
            var symbols = new List<KeyValuePair<string, object>>();
            foreach (var conditional in conditionals)
            {
                int index = conditional.IndexOf('=');
                if (index < 0)
                    symbols.Add(new KeyValuePair<string, object>(conditional.Trim(), true));
                else
                    symbols.Add(new KeyValuePair<string, object>(conditional.Substring(0, index).Trim(), conditional.Substring(index + 1).Trim().Trim('"')));
            }

            return ((VisualBasicParseOptions)options).WithPreprocessorSymbols(symbols);
        }

        protected override ParseOptions WithLanguageVersion(ParseOptions options, string version)
        {
            LanguageVersion result = LanguageVersion.Latest;
            return LanguageVersionFacts.TryParse(version, ref result) ? ((VisualBasicParseOptions)options).WithLanguageVersion(result) : options;
        }

        protected override Project WithNamespaces(Project project, string[] namespaces, string rootNamespace)
        {
            var options = ((VisualBasicCompilationOptions)project.CompilationOptions).WithGlobalImports(GlobalImport.Parse(namespaces));
            if (rootNamespace != null)
                options = options.WithRootNamespace(rootNamespace);
            return project.WithCompilationOptions(options);
        }
    }
}

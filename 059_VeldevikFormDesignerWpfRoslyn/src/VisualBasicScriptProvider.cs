/*
 * Supplies the Visual Basic parts of the Roslyn compile pipeline: parsing each source file,
 * building options and creating the compilation. The output kind follows the target string passed
 * to Compile, and through it so do the platform and the TARGET preprocessor symbol. These methods
 * therefore give meaningful results only during or after a call to Compile.
 */
namespace Veldevik.FormDesigner.Wpf.Roslyn
{
    using System.IO;
    using System.Text;
    using System.Collections.Generic;
    using Microsoft.CodeAnalysis;
    using Microsoft.CodeAnalysis.VisualBasic;

    public class VisualBasicScriptProvider : RoslynScriptProvider
    {
        protected override Compilation CreateCompilation(IList<SyntaxTree> trees, IList<MetadataReference> references)
        {
            // The assembly name drops the extension, so "Form1.dll" becomes "Form1".
            string name = Path.GetFileNameWithoutExtension(AssemblyFileName);

            var compilation =
                VisualBasicCompilation.Create(
                    name,
                    trees,
                    references,
                    GetCompilationOptions() as VisualBasicCompilationOptions);

            return compilation;
        }

        protected override void ParseCode(IList<SyntaxTree> trees, string code, string codePath)
        {
            // The path is attached to the tree so that diagnostics point at the source file. The
            // parse options carry the TARGET symbol.
            SyntaxTree tree = VisualBasicSyntaxTree.ParseText(code, GetParserOptions() as VisualBasicParseOptions, codePath, Encoding.UTF8);
            trees.Add(tree);
        }

        protected override CompilationOptions GetCompilationOptions()
        {
            // Option Strict is off, while Option Infer and Option Explicit are on, and code is
            // optimised for release.
            var result = new VisualBasicCompilationOptions(
                GetOutputKind(),
                AssemblyFileName, // moduleName
                null, // mainTypeName
                "Script", // scriptClassName
                null, // globalImports
                null, // rootNamespace
                OptionStrict.Off,
                true, // optionInfer
                true, // optionExplicit
                false, // optionCompareText
                GetParserOptions() as VisualBasicParseOptions,
                 false,
                OptimizationLevel.Release,
                 true,
                 null,
                 null,
                 default(System.Collections.Immutable.ImmutableArray<byte>),
                 null,
                 GetOutputKind() == OutputKind.ConsoleApplication || GetOutputKind() == OutputKind.WindowsApplication || GetOutputKind() == OutputKind.WindowsRuntimeApplication ? Platform.AnyCpu32BitPreferred : Platform.AnyCpu,
                 Microsoft.CodeAnalysis.ReportDiagnostic.Default,
                 null,
                 true,
                 false,
                 null,
                 null,
                 null,
                 null,
                 null,
                 false,
                 false,
                 MetadataImportOptions.Public);

            return result;
        }

        protected override ParseOptions GetParserOptions()
        {
            var result = VisualBasicParseOptions.Default.WithPreprocessorSymbols(this.GetPreprocessorSymbols());
            return result;
        }

        private IList<KeyValuePair<string, object>> GetPreprocessorSymbols()
        {
            IList<KeyValuePair<string, object>> list = new List<KeyValuePair<string, object>>();

            // For example, assemblyTarget "winexe" defines TARGET = "winexe", so #If TARGET =
            // "winexe" holds. A module gets no TARGET symbol at all.
            switch (this.GetOutputKind())
            {
                case Microsoft.CodeAnalysis.OutputKind.WindowsApplication:
                    list.Add(new KeyValuePair<string, object>("TARGET", "winexe"));
                    break;
                case Microsoft.CodeAnalysis.OutputKind.DynamicallyLinkedLibrary:
                    list.Add(new KeyValuePair<string, object>("TARGET", "library"));
                    break;
                case Microsoft.CodeAnalysis.OutputKind.ConsoleApplication:
                    list.Add(new KeyValuePair<string, object>("TARGET", "exe"));
                    break;
            }

            return list;
        }
    }
}

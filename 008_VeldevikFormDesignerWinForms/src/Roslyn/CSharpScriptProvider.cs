using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace Veldevik.FormDesigner.WinForms.Roslyn
{
    /// <summary>
    /// Supplies the C# parts of the Roslyn script provider: each source file is parsed with the latest language
    /// version into a UTF-8 tree, and the trees are compiled with release optimization.
    /// </summary>
    public class CSharpScriptProvider : RoslynScriptProvider
    {
        protected override Compilation CreateCompilation(IList<SyntaxTree> trees, IList<MetadataReference> references)
        {
            var assemblyName = Path.GetFileNameWithoutExtension(AssemblyFileName);
            return CSharpCompilation.Create(
                assemblyName,
                syntaxTrees: trees,
                references: references,
                options: GetCompilationOptions() as CSharpCompilationOptions);
        }

        protected override void ParseCode(IList<SyntaxTree> trees, string code, string codePath)
        {
            trees.Add(CSharpSyntaxTree.ParseText(code, GetParserOptions() as CSharpParseOptions, codePath, Encoding.UTF8));
        }

        protected override CompilationOptions GetCompilationOptions()
        {
            return new CSharpCompilationOptions(GetOutputKind(), moduleName: AssemblyFileName, optimizationLevel: OptimizationLevel.Release);
        }

        protected override ParseOptions GetParserOptions()
        {
            return new CSharpParseOptions(LanguageVersion.Latest);
        }
    }
}

/*
 * Supplies the Visual Basic parts of the Roslyn script provider. Each source file is parsed with
 * default VB options into a UTF-8 tree, and the trees are compiled with release optimization under
 * the root namespace Script, so compiled types live below that namespace.
 */
using System.Collections;
using System.IO;
using System.CodeDom.Compiler;
using Veldevik.Common;
using Veldevik.FormDesigner.WinForms;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Emit;
using Microsoft.CodeAnalysis.VisualBasic;
using System.Collections.Generic;
using System.Text;

namespace Veldevik.FormDesigner.WinForms.Roslyn
{
    /// <summary>
    /// Compiler for VB.NET code
    /// </summary>
    public class VisualBasicScriptProvider : RoslynScriptProvider
    {
        protected override Compilation CreateCompilation(IList<SyntaxTree> trees, IList<MetadataReference> references)
        {
            // The assembly name is the output file name without extension, e.g. Forms.dll gives
            // Forms.
            var assemblyName = Path.GetFileNameWithoutExtension(AssemblyFileName);
            return VisualBasicCompilation.Create(
                assemblyName,
                syntaxTrees: trees,
                references: references,
                options: GetCompilationOptions() as
                    VisualBasicCompilationOptions);
        }

        protected override void ParseCode(IList<SyntaxTree> trees, string code, string codePath)
        {
            trees.Add(VisualBasicSyntaxTree.ParseText(
                code, GetParserOptions() as VisualBasicParseOptions,
                codePath, Encoding.UTF8));
        }


        protected override CompilationOptions GetCompilationOptions()
        {
            // The output kind follows the target passed to Compile, and AssemblyFileName serves as
            // the module name.
            var options =  new VisualBasicCompilationOptions(this.GetOutputKind(),
                this.AssemblyFileName,
                rootNamespace: "Script",
                parseOptions: GetParserOptions() as VisualBasicParseOptions,
                optimizationLevel: OptimizationLevel.Release);
            return options;
        }

        protected override ParseOptions GetParserOptions()
        {
            return VisualBasicParseOptions.Default;
        }
    }
}

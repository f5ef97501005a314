using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace Veldevik.FormDesigner.Wpf.Roslyn
{
    /// <summary>
    /// C# script provider .
    /// </summary>
    public class CSharpScriptProvider : RoslynScriptProvider
    {
		/// <summary>
		/// Creates the new compilation with specified syntax trees and references.
		/// </summary>
		protected override Compilation CreateCompilation(
            IList<SyntaxTree> trees,
            IList<MetadataReference> references)
        {
            // The assembly name is the output file name without folder or extension; for example
            // "C:\out\Script.dll" gives "Script".
            return CSharpCompilation.Create(
                Path.GetFileNameWithoutExtension(AssemblyFileName),
                trees,
                references,
                GetCompilationOptions() as CSharpCompilationOptions);
        }

        /// <summary>
        /// Returns parser's options for current programming language 
        /// (C# or VB .NET).
        /// </summary>
        protected override ParseOptions GetParserOptions()
        {
            return CSharpParseOptions.Default;
        }

        /// <summary>
        /// Parses source code.
        /// </summary>
        protected override void ParseCode(IList<SyntaxTree> trees,
            string code, string codePath)
        {
            // The path is stored in the tree so diagnostics can name the source file, and the
            // encoding is recorded with the text for use in debug information.
            SyntaxTree tree = CSharpSyntaxTree.ParseText(code,
                GetParserOptions() as CSharpParseOptions, /* options */
                codePath, /* path */
                Encoding.UTF8, /* encoding */
                default(CancellationToken) /* token */);
            trees.Add(tree);
        }
        
		/// <summary>
		/// Returns compilation options for current programming language (C# or VB .NET).
		/// </summary>
		protected override CompilationOptions GetCompilationOptions()
        {
            // Arguments are positional, so their order must match the CSharpCompilationOptions
            // constructor; the inline comments name each slot. These options give Release
            // optimization, unchecked arithmetic, unsafe code allowed, warning level 4, and a
            // concurrent, non-deterministic build. SourceResolver handles source file references
            // made from the scripts.
            return new CSharpCompilationOptions(
                GetOutputKind() /* output kind */,
                false /* reportSuppressedDiagnostics */, default /* module name */,
                default /* main type */,
                default /* script class name */,
                default /* usings */,
                Microsoft.CodeAnalysis.OptimizationLevel.Release /* optimization level */,
                false /* checked overflow */,
                true /* allow unsafe */,
                default /* cryptographic key container name */,
                default /* cryptographic key file */,
                default /* cryptographic public key */,
                default /* delay sign */,
                default /* platform */,
                default /* general diagnostic option */,
                4 /* warning level */,
                default /* specific diagnostic options */,
                true /* concurrent build */,
                false /* deterministic */,
                default /* XML reference resolver */,
                SourceResolver /* source reference resolver */,
                default /* metadata reference resolver */,
                DesktopAssemblyIdentityComparer.Default /* assembly identity comparer */,
                default /* strong name provider */,
                false /* public sign */,
                default /* metadata import options */,
                default /* nullable context options */
                );
        }

		///<inheritdoc/>
        public CSharpScriptProvider() : base()
        {
        }
    }
}

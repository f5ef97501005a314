using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.CodeAnalysis;

using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.CodeDom;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// Provides abstract basic methods for parsing with Roslyn.
    /// </summary>
    internal abstract class RoslynParser : Parser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RoslynParser"/> class.
        /// </summary>
        /// <param name="referencedAssemblies">
        /// A list of assembly names for current project to be added
        /// to the parse context. The parse context is used to resolve assembly references
        /// when <c>ImportNamespace</c> and <c>ImportClass</c> are called, if the Type
        /// for a namespace or class cannot be resolved without additional information
        /// from a using (Imports) directive, you can the <c>referencedAssemblies</c>
        /// parameter to provide the Type resolver with the location of referenced assemblies.
        /// </param>
        /// <param name="assemblyResources">Resources are attached to multiple assemblies.</param>
        /// <param name="designedComponentAssembly">The main designer assembly that contains
        /// the source code of the form.</param>
        public RoslynParser(DesignerReferencedAssemblies referencedAssemblies, IEnumerable<DesignerAssemblyResources> assemblyResources, IDesignedComponentAssemblyProvider designedComponentAssembly)
            : base(referencedAssemblies, assemblyResources, designedComponentAssembly)
        {

        }

        protected static string[] DefaultImports => defaultImports;

        private static string[] defaultImports = new string[]
        {
            "System",
            "System.Collections.Generic",
            "System.Drawing",
            "System.IO",
            "System.Linq",
            "System.Data",
            "System.Windows.Forms"
        };

        protected abstract SyntaxTree GetSyntaxTree(string code, string filePath, DesignCodeType codeType);

        /// <summary>
        /// Gets the syntax tree of the designer code specified by <paramref name="designerCode"/>
        /// together with the syntax tree of the code specified by <paramref name="userCode"/>.
        /// </summary>
        /// <returns>A <see cref="SyntaxTree"/> of the designer code, or <c>null</c> if it cannot be obtained.</returns>
        public virtual SyntaxTree GetSyntaxTree(
            string userCode,
            string designerCode,
            string userCodeFilePath,
            string designerCodeFilePath,
            out SyntaxTree userCodeSyntaxTree,
            bool withSemantic)
        {
            // The out tree is always assigned, as the language requires, even when no designer
            // tree is produced.
            userCodeSyntaxTree = null;
            return null;
        }

        /// <summary>
        /// Parses the specified stream and loads a
        /// <see cref="CodeCompileUnit"/> model with the classes and class members contained
        /// in the stream. Returns the code compile unit that contains the members.
        /// </summary>
        /// <returns>A <see cref="CodeCompileUnit"/> with the members contained in the TextReader
        /// specified by <paramref name="userCode"/> and <paramref name="designerCode"/>.</returns>
        public override CodeCompileUnit ParseCode(
            string userCode,
            string designerCode,
            string userCodeFilePath,
            string designerCodeFilePath)
        {
            SyntaxTree userCodeSyntaxTree;
            // The designer tree drives the code model; the user code tree is passed only to
            // OnBeforeProcessSyntaxTree. Semantic information is always requested here.
            var designerSyntaxTree = GetSyntaxTree(userCode, designerCode, userCodeFilePath, designerCodeFilePath,
                out userCodeSyntaxTree, true);
            // A null designer tree yields a null compile unit rather than an empty one, so callers
            // must check for null. The base GetSyntaxTree overload always returns null.
            if (designerSyntaxTree == null)
                return null;
            OnBeforeProcessSyntaxTree(designerSyntaxTree, userCodeSyntaxTree);
            CompilationUnit = new CodeCompileUnit();

            // Blocks synchronously on the root; the tree is built from in-memory text, so the
            // result is already available and no awaiting is needed.
            SyntaxNode root = designerSyntaxTree.GetRootAsync().Result;
            ProcessNode(root);
            // Imports are finalized only after the whole tree has been walked, since nodes
            // anywhere in the tree may add to them.
            FinallizeImports();
            return CompilationUnit;
        }

        protected IEnumerable<PortableExecutableReference>
            GetDesignedComponentAssemblyReference()
        {
            // When no assembly bytes are available an empty sequence is returned instead of null,
            // so callers can concatenate references without checking.
            if (DesignedComponentAssembly.TryGetAssemblyBytes(out byte[] assemblyBytes))
            {
                var reference = MetadataReference.CreateFromImage(assemblyBytes);
                return new PortableExecutableReference[] { reference };
            }

            return Enumerable.Empty<PortableExecutableReference>();
        }

        protected virtual void OnBeforeProcessSyntaxTree(SyntaxTree designerSyntaxTree,
            SyntaxTree userCodeSyntaxTree)
        {
        }

        protected IEnumerable<SyntaxTree> GetAssemblyResourcesSyntaxTrees()
        {
            if (this.AssemblyResources != null)
            {
                // The selection is lazy: each file is read and parsed again every time the
                // sequence is enumerated, and an unreadable path throws only at that point.
                return this.AssemblyResources.Select(x =>
                {
                    var tree = GetSyntaxTree(File.ReadAllText(x.CodeFilePath), x.CodeFilePath,
                        DesignCodeType.Resources);
                    return PostprocessAssemblyResourcesSyntaxTree(tree, x);
                });
            }

            // A missing resource list gives an empty sequence, not null.
            return new SyntaxTree[0];
        }

        /// <summary>
        /// Postprocesses syntax tree of the code-behind source code of the dependent assembly resources file
        /// that contains correct and new embedded assembly file names.
        /// </summary>
        /// <param name="tree">Existing syntax tree.</param>
        /// <param name="resources">A parameter to get an embedded assembly file name.</param>
        /// <returns>Postprocesses syntax tree.</returns>
        protected virtual SyntaxTree PostprocessAssemblyResourcesSyntaxTree(
            SyntaxTree tree,
            DesignerAssemblyResources resources)
        {
            return tree;
        }

        /// <summary>
        /// The default walk visits every node depth first and does nothing with them; overrides
        /// decide which nodes contribute to the compile unit. Null input is ignored.
        /// </summary>
        protected virtual void ProcessNode(SyntaxNode node)
        {
            if (node == null)
                return;
            var childNodes = node.ChildNodes();
            foreach (var childNode in childNodes)
            {
                ProcessNode(childNode);
            }
        }
    }
}

/*
 * Builds a CodeDom compile unit from a form's user and designer source by having a subclass
 * produce Roslyn syntax trees and then walking the designer tree. ParseCode gets both trees
 * through the five-argument GetSyntaxTree and gives subclasses a hook to inspect them. It then
 * creates a fresh CompilationUnit, visits every node of the designer tree, and calls
 * FinallizeImports last. Helpers offer subclasses syntax trees for the resource files and a
 * metadata reference built from the designed component's bytes.
 */
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace Veldevik.FormDesigner.WinForms
{
    internal abstract class RoslynParser : Parser
    {
        protected abstract SyntaxTree GetSyntaxTree(string code, string filePath, DesignCodeType codeType);

        /// <summary>
        /// The base version produces no trees, so ParseCode returns null unless a subclass
        /// overrides this method.
        /// </summary>
        public virtual SyntaxTree GetSyntaxTree(
            string userCode,
            string designerCode,
            string userCodeFilePath,
            string designerCodeFilePath,
            out SyntaxTree userCodeSyntaxTree)
        {
            userCodeSyntaxTree = null;
            return null;
        }

        public RoslynParser(
            DesignerReferencedAssemblies referencedAssemblies,
            IEnumerable<DesignerAssemblyResources> assemblyResources,
            IDesignedComponentAssemblyProvider designedComponentAssembly)
            : base(referencedAssemblies, assemblyResources, designedComponentAssembly)
        {
        }

        public override CodeCompileUnit ParseCode(
            string userCode,
            string designerCode,
            string userCodeFilePath,
            string designerCodeFilePath)
        {
            SyntaxTree userCodeSytax;

            var designerSyntaxTree = GetSyntaxTree(userCode, designerCode, userCodeFilePath, designerCodeFilePath, out userCodeSytax);
            // Without a designer tree the parse returns null and leaves CompilationUnit as it was.
            if (designerSyntaxTree != null)
            {
                OnBeforeProcessSyntaxTree(designerSyntaxTree, userCodeSytax);

                // Each successful parse replaces the unit from any earlier parse before the walk
                // begins.
                CompilationUnit = new CodeCompileUnit();
                // Result blocks the caller until the root node is available.
                var root = designerSyntaxTree.GetRootAsync().Result;
                ProcessNode(root);
                FinallizeImports();

                return CompilationUnit;
            }
            else
                return null;
        }

        /// <summary>
        /// Returns a syntax tree for each of the assembly resources.
        /// </summary>
        protected IEnumerable<SyntaxTree> GetAssemblyResourcesSyntaxTrees()
        {
            if (AssemblyResources != null)
            {
                // The projection is lazy: each resource file is read from disk and parsed only
                // when the sequence is enumerated, and again on every enumeration.
                return AssemblyResources.Select(x =>
                {
                    var code = System.IO.File.ReadAllText(x.CodeFilePath);
                    var tree = GetSyntaxTree(code, x.CodeFilePath, DesignCodeType.AssemblyResource);
                    return PostprocessAssemblyResourcesSyntaxTree(tree, x);
                });
            }
            else
                return new SyntaxTree[0];
        }

        protected virtual void OnBeforeProcessSyntaxTree(
            SyntaxTree designerSyntaxTree,
            SyntaxTree userCodeSyntaxTree)
        {
        }

        protected virtual SyntaxTree PostprocessAssemblyResourcesSyntaxTree(
            SyntaxTree tree,
            DesignerAssemblyResources resources)
        {
            return tree;
        }

        /// <summary>
        /// The base walk only recurses depth-first through child nodes in document order, stopping
        /// on a null node.
        /// </summary>
        protected virtual void ProcessNode(SyntaxNode node)
        {
            if (node == null)
            {
                return;
            }

            foreach (var child in node.ChildNodes())
            {
                ProcessNode(child);
            }
        }

        protected IEnumerable<Microsoft.CodeAnalysis.PortableExecutableReference>
            GetDesignedComponentAssemblyReference()
        {
            byte[] bytes;
            // When no bytes are available, an empty sequence is returned rather than null.
            if (DesignedComponentAssembly.TryGetAssemblyBytes(out bytes))
            {
                return new[] { MetadataReference.CreateFromImage(bytes) };
            }

            return Enumerable.Empty<Microsoft.CodeAnalysis.PortableExecutableReference>();
        }
    }
}

/*
 * Gives language parsers a shared base for building a CodeDom compile unit. A stack of code
 * objects and a stack of statement collections track where the parser is, and the imports gathered
 * along the way are copied into every namespace when parsing ends. A subclass sets
 * CompilationUnit, pushes and pops as it descends, and overrides ParseCode, which returns null
 * here. EndParse runs FinallizeImports, so an override of EndParse has to call the base method to
 * keep the imports.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;

namespace Veldevik.FormDesigner.WinForms
{
    public abstract class Parser
    {
        private IEnumerable<DesignerAssemblyResources> assemblyResources;
        private CodeCompileUnit compilationUnit;
        private DesignerReferencedAssemblies referencedAssemblies;
        private IDesignedComponentAssemblyProvider designedComponentAssembly;
        private IList<CodeNamespaceImport> imports = new List<CodeNamespaceImport>();
        private IList<CodeObject> stack = new List<CodeObject>();
        private IList<CodeStatementCollection> statementStack = new List<CodeStatementCollection>();

        public Parser(DesignerReferencedAssemblies referencedAssemblies, IEnumerable<DesignerAssemblyResources> assemblyResources, IDesignedComponentAssemblyProvider designedComponentAssembly)
        {
            this.referencedAssemblies = referencedAssemblies;
            this.assemblyResources = assemblyResources;
            this.designedComponentAssembly = designedComponentAssembly;
        }

        public EventBinding[] EventBindings { get; set; }

        protected CodeCompileUnit CompilationUnit { get { return compilationUnit; } set { compilationUnit = value; } }

        protected IEnumerable<DesignerAssemblyResources> AssemblyResources
        {
            get { return assemblyResources; }
        }

        protected CodeNamespace CurrentNamespace
        {
            get
            {
                // When the top of the stack is not a namespace, a new empty namespace is added to
                // the compile unit. It is not pushed, so each such call adds another one.
                // CompilationUnit must be set before this property is read.
                CodeNamespace myCurrentNamespace = CurrentObject as CodeNamespace;

                if (myCurrentNamespace == null)
                {
                    myCurrentNamespace = new CodeNamespace();
                    compilationUnit.Namespaces.Add(myCurrentNamespace);
                }

                return myCurrentNamespace;
            }
        }

        protected CodeObject CurrentObject
        {
            get
            {
                // An empty stack gives null instead of throwing.
                if (stack.Count <= 0)
                    return null;
                return stack[stack.Count - 1];
            }
        }

        protected CodeStatementCollection CurrentStatement
        {
            get
            {
                if (statementStack.Count <= 0)
                {
                    return null;
                }

                return statementStack[statementStack.Count - 1];
            }
        }

        protected IList<CodeNamespaceImport> Imports { get { return imports; } }

        protected DesignerReferencedAssemblies ReferencedAssemblies
        {
            get { return referencedAssemblies; }
        }

        protected IDesignedComponentAssemblyProvider DesignedComponentAssembly
        {
            get { return designedComponentAssembly; }
        }

        public virtual System.CodeDom.CodeCompileUnit ParseCode(string userCode, string designerCode, string userCodeFilePath, string designerCodeFilePath)
        {
            return null;
        }

        protected virtual void BeginParse()
        {
        }

        protected virtual void EndParse()
        {
            FinallizeImports();
        }

        protected virtual void FinallizeImports()
        {
            // Every import goes into every namespace of the unit; with two namespaces and three
            // imports, six additions are made. CompilationUnit must be non-null here.
            foreach (CodeNamespace ns in CompilationUnit.Namespaces)
            {
                foreach (CodeNamespaceImport imp in imports)
                {
                    ns.Imports.Add(imp);
                }
            }
        }

        protected void Pop()
        {
            // Popping an empty stack throws ArgumentOutOfRangeException, so each Pop needs a
            // matching Push; the same holds for StatementsPop and StatementsPush.
            stack.RemoveAt(stack.Count - 1);
        }

        protected void Push(CodeObject codeObject)
        {
            stack.Add(codeObject);
        }

        protected void StatementsPop()
        {
            statementStack.RemoveAt(statementStack.Count - 1);
        }

        protected void StatementsPush(CodeStatementCollection coll)
        {
            statementStack.Add(coll);
        }
    }
}

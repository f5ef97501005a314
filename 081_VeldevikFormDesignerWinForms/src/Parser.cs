using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// Used for parsing partial class without actual compiling.
    /// </summary>
    public abstract class Parser
    {
        /// <summary>
        /// These resources are set once in the constructor and are only exposed for reading.
        /// </summary>
        private IEnumerable<DesignerAssemblyResources> assemblyResources;
        private CodeCompileUnit compilationUnit;
        /// <summary>
        /// Imports are collected during parsing and copied into every namespace by
        /// FinallizeImports.
        /// </summary>
        private IList<CodeNamespaceImport> imports = new List<CodeNamespaceImport>();
        /// <summary>
        /// The object stack tracks the CodeDom element being built. The last element is the current
        /// one.
        /// </summary>
        private IList<CodeObject> stack = new List<CodeObject>();
        /// <summary>
        /// A separate stack for statement collections, so nested bodies can be entered and left
        /// independently of the object stack.
        /// </summary>
        private IList<CodeStatementCollection> statementStack = new List<CodeStatementCollection>();
        private DesignerReferencedAssemblies referencedAssemblies;
        private IDesignedComponentAssemblyProvider designedComponentAssembly;

        public Parser(
            DesignerReferencedAssemblies referencedAssemblies,
            IEnumerable<DesignerAssemblyResources> assemblyResources,
            IDesignedComponentAssemblyProvider designedComponentAssembly)
        {
            this.referencedAssemblies = referencedAssemblies;
            this.assemblyResources = assemblyResources;
            this.designedComponentAssembly = designedComponentAssembly;
        }

        /// <summary>
        /// Gets or sets event binding list.
        /// </summary>
        /// <value>Event bindings.</value>
        public EventBinding[] EventBindings { get; set; }

        /// <summary>
        /// Gets or sets compilation unit.
        /// </summary>
        /// <value>The compilation unit.</value>
        protected CodeCompileUnit CompilationUnit
        {
            get { return this.compilationUnit; }
            set { this.compilationUnit = value; }
        }

        /// <summary>
        /// Gets resources of assemblies referenced by parsed partial class.
        /// </summary>
        protected IEnumerable<DesignerAssemblyResources> AssemblyResources
        {
            get { return this.assemblyResources; }
        }

        /// <summary>
        /// Gets or sets current namespace.
        /// </summary>
        /// <value>Current namespace.</value>
        protected CodeNamespace CurrentNamespace
        {
            get
            {
                // When the current object is not a namespace, a new unnamed namespace is created
                // and added. Every read in that state adds another namespace, and it is not pushed
                // onto the stack.
                CodeNamespace result = this.CurrentObject as CodeNamespace;
                if (result == null)
                {
                    result = new CodeNamespace();
                    // CompilationUnit must be set before this property is read, or adding the
                    // namespace throws NullReferenceException.
                    this.compilationUnit.Namespaces.Add(result);
                }

                return result;
            }
        }

        /// <summary>
        /// Gets or sets current object.
        /// </summary>
        /// <value>Current object.</value>
        protected CodeObject CurrentObject
        {
            get
            {
                // Returns null, rather than throwing, when the stack is empty.
                return this.stack.Count > 0 ? this.stack[this.stack.Count - 1] : null;
            }
        }

        /// <summary>
        /// Gets the current statement.
        /// </summary>
        /// <value>Current statement.</value>
        protected CodeStatementCollection CurrentStatement
        {
            get
            {
                return this.statementStack.Count > 0 ? this.statementStack[this.statementStack.Count - 1] : null;
            }
        }

        /// <summary>
        /// Gets or sets namespace imports.
        /// </summary>
        /// <value>Namesapace imports.</value>
        protected IList<CodeNamespaceImport> Imports
        {
            get { return this.imports; }
        }

        protected DesignerReferencedAssemblies ReferencedAssemblies => referencedAssemblies;

        protected IDesignedComponentAssemblyProvider DesignedComponentAssembly => designedComponentAssembly;

        /// <summary>
        /// Parses a code.
        /// </summary>
        /// <param name="userCode">Source code of user code file.</param>
        /// <param name="designerCode">Source code of designer file.</param>
        /// <param name="userCodeFilePath">Path to user code file.</param>
        /// <param name="designerCodeFilePath">Path to designer file.</param>
        /// <returns>Returns <see cref="CodeCompileUnit"/> value.</returns>
        public virtual CodeCompileUnit ParseCode(string userCode, string designerCode, string userCodeFilePath, string designerCodeFilePath)
        {
            return null;
        }

        /// <summary>
        /// Perform additional actions before parse partial class.
        /// </summary>
        protected virtual void BeginParse()
        {
        }

        /// <summary>
        /// Perform additional actions after parsing partial class.
        /// </summary>
        protected virtual void EndParse()
        {
            // Overrides that replace EndParse must call the base or FinallizeImports themselves,
            // or the collected imports never reach the namespaces.
            FinallizeImports();
        }

        /// <summary>
        /// Add finalized imports to current namespace.
        /// </summary>
        protected virtual void FinallizeImports()
        {
            // The same import objects are added to every namespace in the unit, so each namespace
            // receives the full list.
            foreach (CodeNamespace codeNamespace in this.CompilationUnit.Namespaces)
            {
                foreach (CodeNamespaceImport codeImport in this.imports)
                {
                    codeNamespace.Imports.Add(codeImport);
                }
            }
        }

        /// <summary>
        /// Removes topmost element from <see cref="Stack"/>.
        /// </summary>
        protected void Pop()
        {
            // Throws ArgumentOutOfRangeException when the stack is empty, so every Pop must be
            // paired with an earlier Push.
            this.stack.RemoveAt(this.stack.Count - 1);
        }

        /// <summary>
        /// Pushes specify <paramref name="codeObject"/> into <see cref="Stack"/>.
        /// </summary>
        /// <param name="codeObject">Object to be pushed into <see cref="Stack"/>.</param>
        protected void Push(CodeObject codeObject)
        {
            this.stack.Add(codeObject);
        }

        /// <summary>
        /// Removes the topmost element from <see cref="StatementStack"/>.
        /// </summary>
        protected void StatementsPop()
        {
            // Calls must be balanced with StatementsPush in the same way; popping an empty stack
            // throws.
            this.statementStack.RemoveAt(this.statementStack.Count - 1);
        }

        /// <summary>
        /// Pushes specified <paramref name="coll"/> into <see cref="StatementStack"/>.
        /// </summary>
        /// <param name="coll">Collection to be pushed into <see cref="Stack"/>.</param>
        protected void StatementsPush(CodeStatementCollection coll)
        {
            this.statementStack.Add(coll);
        }
    }
}

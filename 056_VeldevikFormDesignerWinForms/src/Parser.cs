using Veldevik.Common;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Linq;
using System.Collections.Generic;

namespace Veldevik.FormDesigner.WinForms
{
	/// <summary>
	/// Represents parser.
	/// </summary>
	public abstract class Parser
	{
		#region Fields

		readonly IEnumerable<DesignerAssemblyResources> assemblyResources;
		CodeCompileUnit compilationUnit;
		readonly DesignerReferencedAssemblies referencedAssemblies;
		readonly IDesignedComponentAssemblyProvider designedComponentAssembly;
		/// <summary>
		/// Imports collected during a parse; they are attached to no namespace until
		/// FinallizeImports runs.
		/// </summary>
		readonly IList<CodeNamespaceImport> imports = new List<CodeNamespaceImport>();
		/// <summary>
		/// Nesting stack of CodeDom objects; its last element is CurrentObject.
		/// </summary>
		readonly IList<CodeObject> stack = new List<CodeObject>();
		/// <summary>
		/// Separate stack of statement collections; its last element is CurrentStatement.
		/// </summary>
		readonly IList<CodeStatementCollection> statementStack = new List<CodeStatementCollection>();

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="Parser" /> class.
		/// </summary>
		public Parser(DesignerReferencedAssemblies referencedAssemblies, IEnumerable<DesignerAssemblyResources> assemblyResources,
			IDesignedComponentAssemblyProvider designedComponentAssembly)
		{
			this.referencedAssemblies = referencedAssemblies;
			this.assemblyResources = assemblyResources;
			this.designedComponentAssembly = designedComponentAssembly;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets event bindings.
		/// </summary>
		public EventBinding[] EventBindings { get; set; }

		#endregion

		#region Protected Properties

		/// <summary>
		/// Gets the compilation unit.
		/// </summary>
		protected CodeCompileUnit CompilationUnit
		{
			get
			{
				return compilationUnit;
			}
			set
			{
				compilationUnit = value;
			}
		}

		/// <summary>
		/// Gets the assembly resources.
		/// </summary>
		protected IEnumerable<DesignerAssemblyResources> AssemblyResources
		{
			get
			{
				return assemblyResources;
			}
		}

		/// <summary>
		/// Gets the current namespace.
		/// </summary>
		protected CodeNamespace CurrentNamespace
		{
			get
			{
				// If the top of the stack is not a namespace, or the stack is empty, a new unnamed
				// namespace is added to the unit but not pushed. Each such call therefore adds
				// another namespace, and compilationUnit must already be set.
				var currentObject = CurrentObject as CodeNamespace;

				if (currentObject == null)
				{
					currentObject = new CodeNamespace();
					compilationUnit.Namespaces.Add(currentObject);
				}

				return currentObject;
			}
		}

		/// <summary>
		/// Gets the current object.
		/// </summary>
		protected CodeObject CurrentObject
		{
			get
			{
				// Returns null instead of throwing when nothing has been pushed.
				if (stack.Count > 0)
					return stack[stack.Count - 1];

				return null;
			}
		}

		/// <summary>
		/// Gets the current statement.
		/// </summary>
		protected CodeStatementCollection CurrentStatement
		{
			get
			{
				if (statementStack.Count > 0)
					return statementStack[statementStack.Count - 1];

				return null;
			}
		}

		/// <summary>
		/// Gets the imports.
		/// </summary>
		protected IList<CodeNamespaceImport> Imports
		{
			get
			{
				return imports;
			}
		}

		/// <summary>
		/// Gets the referenced assemblies.
		/// </summary>
		/// <value>
		/// The referenced assemblies.
		/// </value>
		protected DesignerReferencedAssemblies ReferencedAssemblies
		{
			get
			{
				return referencedAssemblies;
			}
		}

		/// <summary>
		/// Gets the designed component assembly provider.
		/// </summary>
		protected IDesignedComponentAssemblyProvider DesignedComponentAssembly
		{
			get
			{
				return designedComponentAssembly;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Parses the code.
		/// </summary>
		public virtual CodeCompileUnit ParseCode(string userCode, string designerCode, string userCodeFilePath,
			string designerCodeFilePath)
		{
			// The base implementation builds nothing; callers get null unless a subclass overrides
			// it.
			return null;
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Begins the parse.
		/// </summary>
		protected virtual void BeginParse()
		{
		}

		/// <summary>
		/// Ends the parse.
		/// </summary>
		protected virtual void EndParse()
		{
			// An override that replaces EndParse must call the base or FinallizeImports itself, or
			// the collected imports never reach the namespaces.
			FinallizeImports();
		}

		/// <summary>
		/// Finallizes the imports.
		/// </summary>
		protected virtual void FinallizeImports()
		{
			// Each collected import goes into every namespace in the unit, including namespaces
			// created by CurrentNamespace.
			foreach (CodeNamespace ns in CompilationUnit.Namespaces)
			{
				foreach (CodeNamespaceImport ni in imports)
				{
					ns.Imports.Add(ni);
				}
			}
		}

		/// <summary>
		/// Pops this object from stack.
		/// </summary>
		protected void Pop()
		{
			// There is no empty check: popping more often than pushing throws
			// ArgumentOutOfRangeException, so each Push needs exactly one matching Pop.
			stack.RemoveAt(stack.Count - 1);
		}

		/// <summary>
		/// Pushes new code object into stack.
		/// </summary>
		protected void Push(CodeObject codeObject)
		{
			stack.Add(codeObject);
		}

		/// <summary>
		/// Pops statement from stack.
		/// </summary>
		protected void StatementsPop()
		{
			// Same rule as Pop: each StatementsPush needs exactly one StatementsPop.
			statementStack.RemoveAt(statementStack.Count - 1);
		}

		/// <summary>
		/// Pushes statement into stack.
		/// </summary>
		protected void StatementsPush(CodeStatementCollection coll)
		{
			statementStack.Add(coll);
		}
		#endregion
	}
}

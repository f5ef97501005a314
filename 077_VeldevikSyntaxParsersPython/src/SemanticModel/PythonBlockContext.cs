/*
 * Collects the declarations of a Python code block. Each assignment among the block's direct
 * children has its assigned local names, tuple elements included, recorded as block members. Each
 * global statement adds its names to the containing module as global variables and as module
 * members. AddDeclarations then publishes the block members after the base declarations, so they
 * only appear once LoadDeclarations has filled BlockMembers.
 */
namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
	/// <summary>
	/// Represents context for binding of Python code block.
	/// </summary>
	public class PythonBlockContext : PythonContext
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PythonBlockContext"/> class.
		/// </summary>
		public PythonBlockContext(IPythonSemanticModel model,
			ISyntaxNode node, IPythonSymbol containingSymbol)
			: base(model, node, null, containingSymbol, false)
		{
        }

		/// <inheritdoc/>
		protected override IPythonSymbol CreateSymbol(string name, IPythonSymbol containingSymbol)
		{
			return new PythonBlockSymbol(name, containingSymbol);
		}

		/// <inheritdoc/>
		protected override void LoadDeclarations()
		{
			// Only direct children are scanned; assignments nested deeper are not read here.
			if (Node == null || !Node.HasChildren)
				return;

			foreach(ISyntaxNode childNode in Node.ChildList)
			{
				switch (childNode.NodeType)
				{
					case NodeType.AssignmentExpression:
						LoadAssignmentDeclarations(childNode);
						break;
					case NodeType.GlobalStatement:
						LoadGlobalStatement(childNode);
						break;
				}
			}
		}

		/// <summary>
		/// Loads global variables declared by specified global statement.
		/// </summary>
		protected virtual void LoadGlobalStatement(ISyntaxNode node)
		{
			// Without a containing module there is nowhere to record globals, so the statement is
			// ignored.
			var moduleSymbol = Symbol?.ContainingModule;
			if (moduleSymbol == null)
				return;

			var nameList = node.FindNode(NodeType.NameList);
			if (nameList != null && nameList.HasChildren)
			{
				foreach (var name in nameList.ChildList)
				{
					// Only names flagged LocalName become globals. Each is stored both as a global
					// variable and in Members, so lookups that read module members also find it.
					if ((name.Options & SyntaxNodeOptions.LocalName) != 0)
					{
						var variable = new PythonLocalVariableSymbol(name.Name, moduleSymbol);
						if (variable != null)
						{
							// Every name gets the statement's name position, so in global a, b
							// both names share one location.
							variable.Location = node.GetNamePosition();
							moduleSymbol.AddGlobalVariable(variable);
							
							// some static methods or other context may need to know about global varibale
							moduleSymbol.Members.Add(variable);
						}
					}
				}
			}
		}

		/// <summary>
		/// Loads local variables declarations from specified node.
		/// </summary>
		protected virtual void LoadAssignmentDeclarations(ISyntaxNode node)
		{
			if (!node.HasChildren)
				return;

			foreach (var childNode in node.ChildList)
			{
				switch (childNode.NodeType)
				{
					case NodeType.TupleExpression:
						LoadTupleMembers(childNode);
						break;
					case NodeType.NameList:
						LoadLocalVariables(childNode);
						break;
				}
			}
		}

		/// <summary>
		/// Loads tuple elements from specified tuple expression.
		/// </summary>
		protected virtual void LoadTupleMembers(ISyntaxNode node)
		{
			var blockSymbol = Symbol as IPythonBlockSymbol;
			if (blockSymbol == null)
				return;

			if (!node.HasChildren)
				return;

			foreach (var childNode in node.ChildList)
			{
				IPythonSymbol symbol = null;
				switch (childNode.NodeType)
				{
					case NodeType.LiteralExpression:
						// A tuple element counts only when it is a literal marked as a name whose
						// first child is a local name; its location is that name's own position.
						if (childNode.HasChildren && (childNode.Options & SyntaxNodeOptions.Name) != 0)
						{
							var name = childNode.ChildList[0];
							if ((name.Options & SyntaxNodeOptions.LocalName) != 0)
							{
								symbol = new PythonLocalVariableSymbol(name.Name, blockSymbol);
								symbol.Location = name.Position;
								blockSymbol.BlockMembers.Add(symbol);
							}
						}
						break;
				}
			}
		}

		/// <summary>
		/// Loads local variables from specified name list.
		/// </summary>
		protected virtual void LoadLocalVariables(ISyntaxNode node)
		{
			var blockSymbol = Symbol as IPythonBlockSymbol;
			if (blockSymbol == null)
				return;

			if (!node.HasChildren)
				return;

			foreach(var childNode in node.ChildList)
			{
				IPythonSymbol symbol = null;
				switch (childNode.NodeType)
				{
					case NodeType.LocalName:
						symbol = new PythonLocalVariableSymbol(childNode.Name, blockSymbol);
						break;
				}
				if (symbol != null)
				{
					// Uses the name list's position, shared by every name in the list.
					symbol.Location = node.GetNamePosition();
					blockSymbol.BlockMembers.Add(symbol);
				}
			}
		}

		/// <inheritdoc/>
		protected override void AddDeclarations()
		{
			// Base declarations come first, then the block members collected by LoadDeclarations.
			base.AddDeclarations();
			AddBlockMembers();
		}

		/// <summary>
		/// Adds symbol of this block method.
		/// </summary>
		protected virtual void AddBlockMembers()
		{
			var blockSymbol = Symbol as IPythonBlockSymbol;
			if (blockSymbol == null)
				return;
			
			foreach(var member in blockSymbol.BlockMembers)
				this.AddDeclaration(member);
		}
	}
}

/*
 * Binds a Python class. LoadDeclarations walks the class node's direct children and turns fields,
 * assignment targets, tuple elements and methods into members of the class symbol. A method is
 * marked static when a staticmethod or classmethod decorator sits right before it. AddDeclarations
 * then publishes the members of every class in the BaseType chain, followed by the class's own. A
 * context made from a symbol with no node, such as a reflected .NET type, skips description and
 * declaration loading and only publishes members.
 */
using System.Collections.Generic;

namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
	/// <summary>
	/// Represents context for binding of Python code class.
	/// </summary>
	public class PythonClassContext : PythonContext
	{
		/// <summary>
		/// Holds the sibling that follows the last staticmethod or classmethod decorator.
		/// LoadMethodDeclaration compares against it and clears it after every method.
		/// </summary>
		ISyntaxNode staticMethod;

		/// <summary>
		/// Initializes a new instance of the <see cref="PythonClassContext"/> class.
		/// </summary>
		public PythonClassContext(IPythonSemanticModel model, ISyntaxNode node,
			IPythonSymbol symbol, IPythonSymbol containingSymbol)
			: base(model, node, symbol, containingSymbol, false)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PythonClassContext"/> class.
		/// </summary>
		public PythonClassContext(IPythonSemanticModel model, IPythonSymbol symbol)
			: base(model, symbol)
		{
		}

		/// <inheritdoc/>
		protected override void AddDeclarations()
		{
			// Base members are added before the class's own members.
			AddBaseMembers();
			AddMembers();
		}

		/// <inheritdoc/>
		protected override void LoadDescription()
		{
			if (Node == null)
				return;

			var typeSymbol = Symbol as IPythonClassSymbol;
			if (typeSymbol == null)
				return;

			// The description comes from the class node, so symbols created without a node keep
			// whatever description they already have.
			typeSymbol.Description = Node.GetDescription();
		}

		/// <inheritdoc/>
		protected override void LoadDeclarations()
		{
			if (Node == null)
				return;

			var typeSymbol = Symbol as IPythonClassSymbol;
			if (typeSymbol == null)
				return;

			if (!Node.HasChildren)
				return;

			foreach(ISyntaxNode childNode in Node.ChildList)
			{
				switch (childNode.NodeType)
				{
					case NodeType.Inheritance:
						LoadTypeList(childNode);
						break;
					case NodeType.Field:
						LoadFieldDeclaration(childNode);
						break;
					case NodeType.AssignmentExpression:
						LoadAssignmentDeclarations(childNode);
						break;
					case NodeType.Decorator:
						LoadDecorator(childNode);
					break;
					case NodeType.Method:
						LoadMethodDeclaration(childNode);
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Remembers the method marked by a static or class method decorator.
		/// </summary>
		protected virtual void LoadDecorator(
			ISyntaxNode node)
		{
			if (node.Name == "staticmethod" || node.Name == "classmethod")
			{
				int i = node.Index;
				var parent = node.Parent;
				// A decorator at index 2 makes the sibling at index 3 the static candidate; a
				// decorator that is the last child gives null.
				staticMethod = parent != null && i < parent.ChildCount - 1 ?
					parent.ChildList[i + 1] : null;
			}
		}

		/// <summary>
		/// Loads method symbol from specified method declaration node.
		/// </summary>
		protected virtual void LoadMethodDeclaration(
			ISyntaxNode node)
		{
			var typeSymbol = Symbol as IPythonClassSymbol;
			if (typeSymbol == null)
				return;

			var symbol = new PythonMethodSymbol(node.Name, typeSymbol);
			symbol.Location = node.GetNamePosition();
			
			// Sets both flags rather than replacing Instance with Static.
			if (node == staticMethod)
				symbol.Scope = PythonScope.Instance | PythonScope.Static;

			typeSymbol.Members.Add(symbol);
			// Cleared after every method, so a decorator applies only to the method directly after
			// it.
			staticMethod = null;
		}

		/// <summary>
		/// Loads local variable from specified name node.
		/// </summary>
		protected virtual void LoadLocalVariables(ISyntaxNode node)
		{
			var typeSymbol = Symbol as IPythonClassSymbol;
			if (typeSymbol == null)
				return;

			if (!node.HasChildren)
				return;

			foreach(var childNode in node.ChildList)
			{
				IPythonSymbol symbol = null;
				switch (childNode.NodeType)
				{
					case NodeType.LocalName:
						symbol = new PythonLocalVariableSymbol(childNode.Name, typeSymbol);
						break;
					case NodeType.ExpressionList:
						// Nested expression lists recurse, and names found there get the nested
						// list's position.
						LoadLocalVariables(childNode);
						break;
				}
				if (symbol != null)
				{
					// Uses the list's position, shared by every name in the list.
					symbol.Location = node.GetNamePosition();
					typeSymbol.Members.Add(symbol);
				}
			}
		}

		/// <summary>
		/// Loads tuple elements from specified tuple expression.
		/// </summary>
		protected virtual void LoadTupleMembers(ISyntaxNode node)
		{
			var typeSymbol = Symbol as IPythonClassSymbol;
			if (typeSymbol == null)
				return;

			if (!node.HasChildren)
				return;

			foreach (var childNode in node.ChildList)
			{
				IPythonSymbol symbol = null;
				switch (childNode.NodeType)
				{
					case NodeType.LiteralExpression:
						if (childNode.HasChildren && (childNode.Options & SyntaxNodeOptions.Name) != 0)
						{
							var name = childNode.ChildList[0];
							if ((name.Options & SyntaxNodeOptions.LocalName) != 0)
							{
								symbol = new PythonLocalVariableSymbol(name.Name, typeSymbol);
								symbol.Location = name.Position;
								typeSymbol.Members.Add(symbol);
							}
						}
						break;
				}
			}
		}

		/// <summary>
		/// Loads base type position of type declaration from specified type list declaration.
		/// </summary>
		protected virtual void LoadTypeList(ISyntaxNode node)
		{
			return;
		}

		/// <summary>
		/// Loads local variables declarations from specified node.
		/// </summary>
		protected virtual void LoadAssignmentDeclarations(ISyntaxNode node)
		{
			if (!node.HasChildren)
				return;

			foreach(var childNode in node.ChildList)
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
		/// Loads some members from specified field declaration.
		/// </summary>
		protected virtual void LoadFieldDeclaration(ISyntaxNode node)
		{
			var typeSymbol = Symbol as IPythonClassSymbol;
			if (typeSymbol == null)
				return;

			var symbol = new PythonFieldSymbol(node.Name, typeSymbol);
			symbol.Location = node.GetNamePosition();
			typeSymbol.Members.Add(symbol);
		}

		/// <inheritdoc/>
		protected override IPythonSymbol CreateSymbol(string name, IPythonSymbol containingSymbol)
		{
			// Declarations in this context create plain Python class symbols.
			return new PythonClassSymbol(name, containingSymbol);
		}

		/// <summary>
		/// Adds members of specified class.
		/// </summary>
		protected virtual void AddMembers(IPythonClassSymbol classSymbol)
		{
			foreach(var member in classSymbol.Members)
				this.AddDeclaration(member);
		}

		/// <summary>
		/// Add this class members.
		/// </summary>
		protected virtual void AddMembers()
		{
			var typeNode = Symbol as IPythonClassSymbol;
			if (typeNode == null)
				return;

			AddMembers(typeNode);
		}

		/// <summary>
		/// Adds base member s of this class symbol.
		/// </summary>
		protected virtual void AddBaseMembers()
		{
			var classSymbol = Symbol as IPythonClassSymbol;
			if (classSymbol == null)
				return;

			IList<IPythonClassSymbol> list = new List<IPythonClassSymbol>();

			var baseSymbol = classSymbol.BaseType;
			// Walks the chain nearest first and stops at the first repeat, so cyclic bases cannot
			// loop forever. For C deriving from B deriving from A, the list is B, A.
			while(baseSymbol != null)
			{
				if (list.Contains(baseSymbol))
					break;
				list.Add(baseSymbol);
				baseSymbol = baseSymbol.BaseType;
			}

			foreach(var symbol in list)
			{
				// Each base's members are published in chain order, nearest base first.
				AddMembers(symbol);
			}
		}
	}
}

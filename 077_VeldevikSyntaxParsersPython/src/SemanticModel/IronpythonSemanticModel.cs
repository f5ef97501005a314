/*
 * Semantic model for IronPython. Module nodes get an IronPythonModuleContext, and imports try the
 * Python loader before IronPythonModuleLoader. Dotted names that resolve to .NET types are bound
 * to reflected type symbols before ordinary Python binding is tried. Invocation and member access
 * both call BindQualifiedType first. On success, an invocation reuses the type symbol, and a
 * member access is bound inside a temporary static class context.
 */
using System;
using System.Collections.Generic;

namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
	/// <summary>
	/// Implements Iron python semantic model.
	/// </summary>
	public class IronPythonSemanticModel : PythonSemanticModel
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="IronPythonSemanticModel"/> class.
		/// </summary>
		public IronPythonSemanticModel()
		{
		}

		/// <inheritdoc/>
		protected override IPythonModuleSymbol CreateModuleSymbol(PythonParser parser)
		{
			// A null Type means the constructor loads nothing by reflection; the parsed file's own
			// declarations fill this module.
			return new IronPythonModuleSymbol(parser.FileName, string.Empty, null, CodeEnvironment);
		}

		/// <inheritdoc/>
		protected override PythonContext CreateContext(ISyntaxNode node,
			IList<PythonContext> contexts)
		{
			if (node.NodeType == NodeType.Module)
				return new IronPythonModuleContext(this, node, ModuleSymbol, CodeEnvironment);
			
			return base.CreateContext(node, contexts);
		}

		/// <summary>
		/// Binds qualified type.
		/// </summary>
		protected virtual bool BindQualifiedType(ISyntaxNode node)
		{
			var nodes = new List<ISyntaxNode>();
			nodes.Add(node);
			
			// Follows only the first child, collecting the outer node and then each qualifier to
			// its left. With names StringBuilder, Text and System, the loop below prepends each
			// name to build System.Text.StringBuilder.
			while (node.NodeType == NodeType.QualifiedName && node.HasChildren)
			{
				node = node.ChildList[0];
				nodes.Add(node);
			}
			
			string name = string.Empty;
			foreach (var childNode in nodes)
				name = string.IsNullOrEmpty(name) ? childNode.Name : childNode.Name + "." + name;
			
			var type = IronPythonTypeResolver.FindType(name, CodeEnvironment);
			
			if (type != null && nodes.Count > 0)
			{
				IPythonTypeSymbol symbol = IronPythonTypeSymbol.CreateFrom(type);
				// The symbol goes on the outermost node, which the callers then read back through
				// GetSymbol or GetSymbolType.
				AddSymbol(nodes[0], symbol, true);
			}

			return type != null;
		}

		/// <inheritdoc/>
		protected override void BindInvocationExpression(ISyntaxNode node, IList<PythonContext> contexts)
		{
			if (!node.HasChildren)
			{
				DoBindNode(node, contexts);
			}
			else
			{
				var child  = node.ChildList[0];
				if(child.NodeType == NodeType.QualifiedName && BindQualifiedType(child))
				{
					// The invocation node itself then takes the type symbol, so a call such as
					// System.Text.StringBuilder() binds to that type.
					DoBindChildNodes(node, contexts, child);
					var symbol = GetSymbol(child);
					if (symbol != null)
						AddSymbol(node, symbol, true);
				}
				else
					base.BindInvocationExpression(node, contexts);
			}
		}

		/// <inheritdoc/>
		protected override void BindMemberAccess(ISyntaxNode node, IList<PythonContext> contexts)
		{
			if (!node.HasChildren)
			{
				DoBindNode(node, contexts);
			}
			else
			{
				var child = node.ChildList[0];
				if(child.NodeType == NodeType.QualifiedName && BindQualifiedType(child))
				{
					var classSymbol = GetSymbolType(child) as IPythonClassSymbol;
					if (classSymbol != null)
					{
						var context = new PythonClassContext(this, classSymbol);
						// Pushed so the member name resolves against the type's static members.
						// The finally block pops it even when binding throws, leaving the caller's
						// context list as it was.
						contexts.Add(context);
						try
						{
							context.IsLocal = true;
							context.IsStatic = true;
							context.Load();
							DoBindNode(node, contexts);
						}
						finally
						{
							contexts.RemoveAt(contexts.Count-1);
						}
					}
					else
						BindError(child);
				}
				else
					base.BindMemberAccess(node, contexts);
			}
		}

		/// <inheritdoc/>
		protected override IPythonTypeSymbol GetElementSymbolType(IPythonTypeSymbol typeSymbol)
		{
			var ironTypeSymbol = typeSymbol as IronPythonTypeSymbol;
			if (ironTypeSymbol != null)
			{
				var type = ironTypeSymbol.Type;
				// A generic .NET type with a single type argument yields that argument as its
				// element type instead of taking the base rule.
				if (type != null && type.IsGenericType)
				{
					var arguments = type.GetGenericArguments();
					if (arguments.Length == 1)
						return IronPythonTypeSymbol.CreateFrom(arguments[0]);
				}
			}

			return base.GetElementSymbolType(typeSymbol);
		}

		/// <inheritdoc/>
		protected override IPythonModuleSymbol LoadModule(string moduleName)
		{
			// Python modules win; the IronPython loader is consulted only when the first call
			// returns null.
			var module = PythonModuleLoader.LoadModule(CodeEnvironment, moduleName);
			
			if (module == null)
				module = IronPythonModuleLoader.LoadModule(CodeEnvironment, moduleName);
			
			return module;
		}
	}
}

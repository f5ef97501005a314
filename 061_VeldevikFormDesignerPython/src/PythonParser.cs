using System.CodeDom;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Veldevik.Common;
using Veldevik.Common.Python;
using Veldevik.FormDesigner.WinForms;
using Veldevik.Syntax;
using Veldevik.Syntax.Parsers.Python;
using Veldevik.Syntax.Parsers.Python.SemanticModel;

namespace Veldevik.FormDesigner.Python
{
	/// <summary>
	/// Class for handling a Python file in which the form is defined.
	/// </summary>
	internal class PythonParser : Parser
	{
		/// <summary>
		/// When null, CreateSymbolLoader builds a default .NET Framework environment from the
		/// referenced assemblies instead.
		/// </summary>
		private ICodeEnvironment codeEnvironment;
		/// <summary>
		/// Replaced on every GetSyntaxTree call, and the previous one is disposed. GetSymbol
		/// resolves nodes against this loader's semantic model, so lookups always refer to the most
		/// recently parsed code.
		/// </summary>
		private ISyntaxParser symbolLoader;
		/// <summary>
		/// Cleared at the start of ParseCode, filled by TryProcessEventBinding, and copied into
		/// EventBindings by EndParse.
		/// </summary>
		private IList<EventBinding> eventBindings = new List<EventBinding>();

		/// <summary>
		/// For internal use only.
		/// </summary>
		public PythonParser(DesignerReferencedAssemblies referencedAssemblies, IEnumerable<DesignerAssemblyResources>
			assemblyResources, ICodeEnvironment codeEnvironment) : base(referencedAssemblies, assemblyResources, null)
		{
			this.codeEnvironment = codeEnvironment;
		}

		public string DesignerCodeFilePath { get; set; }

		/// <summary>
		/// Uses a throwaway parser with no assemblies or environment, so the symbol loader falls
		/// back to the default environment. Returns the name of the class declaration that FindNode
		/// returns, or an empty string when the code has none.
		/// </summary>
		public static string GetDesignedClassName(string userCode, string userCodeFilePath)
		{
			var parser = new PythonParser(null, null, null);
			var tree = parser.GetSyntaxTree(userCodeFilePath, userCode);

			ISyntaxNode designedClass = tree.Root.FindNode((int)PythonNodeType.ClassDeclaration);
			if (designedClass != null)
				return designedClass.GetName();

			return string.Empty;
		}

		#region Public Methods

		/// <summary>
		/// For internal use only.
		/// </summary>
		public override CodeCompileUnit ParseCode(string userCode, string designerCode, string userCodeFilePath, string
			designerCodeFilePath)
		{
			// Cleared first so bindings from an earlier parse are not reported again for this one.
			eventBindings.Clear();
			var tree = GetSyntaxTree(designerCodeFilePath, designerCode);
			DesignerCodeFilePath = designerCodeFilePath;

			if (tree != null)
			{
				// New python parser doesn't throw syntax errors if a code is incorrect.
				// So we have to verify it manually.
				VerifyDiagnostics(designerCodeFilePath, tree);

				// BeginParse must run before the tree walk, and EndParse after it, because
				// EndParse is what publishes the collected event bindings. A null tree yields null
				// rather than an empty unit.
				BeginParse();
				CompilationUnit = new CodeCompileUnit();
				ProcessNode(tree.Root);
				EndParse();
				return CompilationUnit;
			}

			return null;
		}

		protected override void EndParse()
		{
			base.EndParse();
			// Stores a snapshot array, so later parses that clear the list do not change bindings
			// already published.
			EventBindings = eventBindings.ToArray();
		}

		/// <summary>Process all syntax errors in a Python code.</summary>
		/// <exception cref="DesignerLoadingCompilerErrorsException">The Python code contains syntax errors.</exception>
		protected void VerifyDiagnostics(string fileName, ISyntaxTree tree)
		{
			var errors = new List<ISyntaxError>();
			tree.Root.GetSyntaxErrors(errors);

			var expected = errors.Where(x => x.ErrorType == SyntaxErrorType.Expected);
			if (expected.Any())
				throw new DesignerLoadingCompilerErrorsException(expected.Select(
					x => new DesignerCompilerError(fileName, x.Position.Y + 1, x.Position.X + 1, x.Description)));
		}
		#endregion

		#region Virtual Methods

		/// <summary>
		/// Has a side effect: it rebuilds symbolLoader, and every later GetSymbol call depends on
		/// that.
		/// </summary>
		protected virtual ISyntaxTree GetSyntaxTree(string fileName, string code)
		{
			CreateSymbolLoader(fileName, code);

			return symbolLoader.SyntaxTree;
		}

		/// <summary>
		/// A null node is ignored. Node types not listed fall through to recursion over their
		/// children, so imports, classes and functions nested inside other nodes are still reached.
		/// </summary>
		protected virtual void ProcessNode(ISyntaxNode node)
		{
			if (node == null)
				return;

			switch ((PythonNodeType)node.NodeType)
			{
				case PythonNodeType.ImportStatement:
					ProcessUsingList(node);
					break;
				case PythonNodeType.ClassDeclaration:
					ProcessClassDeclaration(node);
					break;
				case PythonNodeType.FunctionDeclaration:
					ProcessMethodDeclaration(node);
					break;
				case PythonNodeType.BlockStatement:
					ProcessStatements(node);
					break;
				default:
					if (node.HasChildren)
					{
						foreach (var subNode in node.ChildList)
							ProcessNode(subNode);
					}
					break;
			}
		}

		protected virtual void ProcessUsingList(ISyntaxNode node)
		{
			if (node.HasChildren)
			{
				// Each child's Name becomes one namespace import.
				foreach (var usingNode in node.ChildList)
					Imports.Add(new CodeNamespaceImport(usingNode.Name));
			}
		}

		/// <summary>
		/// Base types that are not name-like nodes make ProcessExpression return false and are
		/// silently left out of BaseTypes.
		/// </summary>
		protected virtual void ProcessClassDeclaration(ISyntaxNode node)
		{
			var classDeclaration = new CodeTypeDeclaration(node.GetName())
			{
				TypeAttributes = ConvertTypeAttributes(node),
			};

			var baseNode = node.GetBaseNode();
			if (baseNode != null && baseNode.HasChildren)
			{
				foreach (var baseTypeNode in baseNode.ChildList)
				{
					if (ProcessExpression(out CodeTypeReference dest, baseTypeNode))
						classDeclaration.BaseTypes.Add(dest);
				}
			}

			if (node.HasChildren)
			{
				// Pushing the class makes it CurrentObject, so methods and fields found in its
				// body attach to it. The finally block keeps the stack balanced if a child throws.
				Push(classDeclaration);
				try
				{
					foreach (var declNode in node.ChildList) ProcessNode(declNode);
				}
				finally
				{
					Pop();
				}
			}

			// The class is added to the namespace after its members, and it is added even when it
			// has no body.
			CurrentNamespace.Types.Add(classDeclaration);
		}

		protected virtual void ProcessMethodDeclaration(ISyntaxNode node)
		{
			var name = node.GetName();
			// __init__ and __new__ become a CodeConstructor, and every other function becomes a
			// plain method.
			var isConstructor = name == "__init__" || name == "__new__";
			var method = isConstructor ? new CodeConstructor() : new CodeMemberMethod();
			method.Attributes = ConvertMemberAttributes(node);
			// From here on, statements produced while walking the body are appended to this
			// method's Statements collection, until StatementsPop.
			StatementsPush(method.Statements);

			try
			{
				method.Name = name;
				var paramList = node.FindParamList();
				if (paramList != null && paramList.HasChildren)
				{
					foreach (var parm in paramList.ChildList)
					{
						// The explicit Python self parameter is dropped because CodeDOM methods
						// have an implicit this.
						if (parm.Name == "self")
							continue;

						if (parm.NodeType != (int)PythonNodeType.ParameterDeclaration)
							continue;

						ProcessMethodParameter(method, parm);
					}
				}

				if (node.HasChildren)
				{
					foreach (var declNode in node.ChildList)
						ProcessNode(declNode);
				}
			}
			finally
			{
				StatementsPop();
			}

			// Outside a class, the method is built but attached to nothing.
			if (CurrentObject is CodeTypeDeclaration classDeclaration)
				classDeclaration.Members.Add(method);
		}

		protected virtual void ProcessStatements(ISyntaxNode node)
		{
			if (node.HasChildren)
			{
				foreach (var statementNode in node.ChildList)
					ProcessStatement(statementNode);
			}
		}

		/// <summary>
		/// Check if node is
		/// Identifier
		/// --= Type Specifier
		///   --Identifier
		/// --EqualsValueClause
		///   --(any expression)
		/// 
		/// </summary>
		protected virtual bool ProcessLocalVariableStatement(ISyntaxNode node, out CodeStatement statement)
		{
			// Callers ensure at least two children: the target in child 0 and the value in child
			// 1.
			var typeSpecifier = node.ChildList[0];

			if (typeSpecifier.HasChildren && typeSpecifier.ChildList[0].NodeType
				== (int)PythonNodeType.Identifier)
			{
				var variableName = typeSpecifier.ChildList[0].Name;
				if (ProcessExpression(out CodeExpression initExpression, node.ChildList[1]))
				{
					// The variable's type is known only when the initializer is an object
					// creation. Otherwise it stays null, which IsVoidType treats as void.
					var varType = (initExpression as CodeObjectCreateExpression)?.CreateType;
					var decl = new CodeVariableDeclarationStatement(varType, variableName);

					decl.InitExpression = initExpression;
					statement = decl;

					return true;
				}
			}

			statement = null;
			return false;
		}

		protected bool IsVoidType(CodeTypeReference refType)
		{
			// A null reference counts as void, which is how declarations without a deduced type
			// are recognized.
			return refType == null || refType.BaseType == "System.Void"
				|| refType.BaseType == "void";
		}

		protected virtual bool ProcessStatement(ISyntaxNode node)
		{
			switch ((PythonNodeType)node.NodeType)
			{
				case PythonNodeType.BlockStatement:
					ProcessStatements(node);
					break;
				case PythonNodeType.Statement:
					// A statement with two or more children is tried first as a declaration. If
					// that fails, it becomes an assignment.
					if (node.ChildCount >= 2)
					{
						if (ProcessLocalVariableStatement(node, out var localVariableStatement))
						{
							// When no type was deduced and the initializer is a method call, the
							// method name is tried as a type. It is applied only if
							// FixResourceManagerType matches it, so a call named
							// PythonResourceManager gives the variable the type
							// ComponentResourceManager.
							if (localVariableStatement is CodeVariableDeclarationStatement decl && IsVoidType(decl.Type) &&
							    decl.InitExpression is CodeMethodInvokeExpression invoke)
							{
								var type = new CodeTypeReference(invoke.Method.MethodName);
								if (FixResourceManagerType(ref type))
									decl.Type = type;
							}

							// With no current statement collection, for example outside a
							// function, the statement is dropped but still reported as handled.
							if (CurrentStatement != null)
								CurrentStatement.Add(localVariableStatement);

							return true;
						}

						// Either side may stay null when it can't be converted, and the assignment
						// is still added.
						var assignStatement = new CodeAssignStatement();
						if (ProcessExpression(out CodeExpression left, node.ChildList[0]))
							assignStatement.Left = left;
						if (ProcessExpression(out CodeExpression right, node.ChildList[1]))
							assignStatement.Right = right;

						if (CurrentStatement != null)
							CurrentStatement.Add(assignStatement);

						// Both detectors inspect every assignment, whether or not it was added to
						// a statement list.
						TryProcessClassMember(left, right);
						TryProcessEventBinding(left, right);

						return true;
					}

					return false;
				case PythonNodeType.ExpressionStatement:
					if (node.HasChildren)
					{
						// The expression is wrapped even when conversion fails and dest is null.
						ProcessExpression(out CodeExpression dest, node.ChildList[0]);
						if (CurrentStatement != null)
							CurrentStatement.Add(new CodeExpressionStatement(dest));

						return true;
					}

					return false;
			}

			return false;
		}

		/// <summary>
		/// Matches only the exact base type name PythonResourceManager and rewrites the reference
		/// in place.
		/// </summary>
		protected bool FixResourceManagerType(ref CodeTypeReference refType)
		{
			var result = refType.BaseType == "PythonResourceManager";

			if (result)
				refType = new CodeTypeReference("System.ComponentModel.ComponentResourceManager");

			return result;
		}

		/// <summary>
		/// Tries to detect class field that designer has produced. Only classes inherited from CodeTypeDeclaration will be
		/// processed.
		/// </summary>
		protected virtual void TryProcessClassMember(CodeExpression left, CodeExpression right)
		{
			if (CurrentObject is CodeTypeDeclaration classDeclaration)
			{
				// Only assignments of the form self.name = creation inside a class produce a
				// field, typed by the created type's BaseType. Each match adds a member, so a
				// field assigned twice this way is declared twice.
				if (left is CodeFieldReferenceExpression fieldReference && fieldReference.TargetObject is
					CodeThisReferenceExpression)
				{
					if (right is CodeObjectCreateExpression createExpression && createExpression.CreateType != null)
					{
						var member = new CodeMemberField(createExpression.CreateType.BaseType, fieldReference.FieldName);
						classDeclaration.Members.Add(member);
					}
				}
			}
		}

		/// <summary>
		/// Tries to detect event binding expressions in the form of this.Control.Event += new Handler(this.Method).
		/// Only classes inherited from CodeTypeDeclaration will be processed.
		/// </summary>
		protected virtual void TryProcessEventBinding(CodeExpression left, CodeExpression right)
		{
			// Needs the left side to resolve to an event on a field and the right side to a method
			// reference. An event Click on field button1 bound to method button1_Click records
			// ComponentName button1, EventName Click and HandlerName button1_Click.
			if (left is CodeEventReferenceExpression eventReference && eventReference.TargetObject is
				CodeFieldReferenceExpression)
			{
				if (right is CodeMethodReferenceExpression methodReference)
				{
					eventBindings.Add(new EventBinding
					{
						ComponentName = ((CodeFieldReferenceExpression)eventReference.TargetObject).FieldName,
						EventName = eventReference.EventName,
						HandlerName = methodReference.MethodName
					});
				}
			}
		}

		protected virtual bool ProcessExpression(out CodeTypeReference dest, ISyntaxNode expr)
		{
			dest = null;
			if (expr == null)
				return false;

			// Only name-like nodes become type references, using the node's Name unchanged. Every
			// other kind returns false.
			switch ((PythonNodeType)expr.NodeType)
			{
				case PythonNodeType.PredefinedType:
				case PythonNodeType.IdentifierName:
				case PythonNodeType.None:
					dest = new CodeTypeReference();
					dest.BaseType = expr.Name; // object name, for example "object", "string", "int"
					break;
			}

			return dest != null;
		}

		protected virtual void ProcessMethodParameter(CodeMemberMethod method, ISyntaxNode param)
		{
			// Python parameters carry no declared type here, so every parameter is untyped.
			CodeTypeReference type = null;
			var name = param.GetName();

			var arg = new CodeParameterDeclarationExpression(type, name);
			method.Parameters.Add(arg);
		}

		/// <summary>
		/// Unlike the type-reference overload, this one dereferences expr without a null check. It
		/// returns true only when dest was produced.
		/// </summary>
		protected virtual bool ProcessExpression(out CodeExpression dest, ISyntaxNode expr)
		{
			dest = null;
			switch ((PythonNodeType)expr.NodeType)
			{
				case PythonNodeType.AndExpression:
				case PythonNodeType.OrExpression:
				case PythonNodeType.AddExpression:
				case PythonNodeType.SubtractExpression:
				case PythonNodeType.MultiplyExpression:
				case PythonNodeType.DivideExpression:
				case PythonNodeType.ModuloExpression:
				case PythonNodeType.NotEqualsExpression:
				case PythonNodeType.EqualsExpression:
					// binary expression
					if (expr.ChildCount >= 2)
					{
						var binExpr = new CodeBinaryOperatorExpression();
						// GetOperatorType throws for any node name outside its mapped set, which
						// aborts the parse.
						binExpr.Operator = GetOperatorType(expr.Name);

						if (ProcessExpression(out CodeExpression leftInner, expr.ChildList[0]))
							binExpr.Left = leftInner; // evaluates left expression

						if (ProcessExpression(out CodeExpression rightInner, expr.ChildList[1]))
							binExpr.Right = rightInner; // evaluates right expression

						dest = binExpr;
					}

					break;
				case PythonNodeType.MemberExpression:
					var symbol = GetSymbol(expr);
					// A member that resolves to a type becomes a type reference by display name.
					// Otherwise the first child is converted as the target, and
					// CreateReferenceExpression picks the reference kind from the symbol.
					if (symbol is IPythonTypeSymbol)
						dest = new CodeTypeReferenceExpression(symbol.GetDisplayName());
					else
					{
						ProcessExpression(out CodeExpression memberTarget, expr.HasChildren ? expr.ChildList[0] : null);
						dest = CreateReferenceExpression(symbol, expr.Name, memberTarget);
					}
					break;
				case PythonNodeType.ParenthesizedExpression:
				case PythonNodeType.ExpressionList:
				case PythonNodeType.Argument:
				case PythonNodeType.ArgumentList:
					// ignore node name and process inner expression
					if (expr.HasChildren)
						ProcessExpression(out dest, expr.ChildList[0]);

					break;
				case PythonNodeType.TupleExpression:
				case PythonNodeType.ArrayExpression:
					if (expr.HasChildren)
					{
						// Each call resets dest, so the result is the conversion of the last
						// element, or null if that element fails.
						foreach (var arrNode in expr.ChildList)
							ProcessExpression(out dest, arrNode);
					}

					break;
				case PythonNodeType.InvocationExpression:
				case PythonNodeType.ObjectCreationExpression:
					// A call whose callee resolves to a type becomes an object creation with its
					// converted arguments. Any other call becomes a method invocation.
					var typ = GetSymbol(expr) as IPythonTypeSymbol;
					if (typ != null)
					{
						var objExpr = new CodeObjectCreateExpression();

						var createType = CreateTypeReferenceExpression(typ);
						objExpr.CreateType = createType;

						var argList = expr.FindArgumentList();
						if (argList != null && argList.HasChildren)
						{
							foreach (var argNode in argList.ChildList)
							{
								// this can be Argument or NamedArgument
								if (ProcessExpression(out CodeExpression arg, argNode))
									objExpr.Parameters.Add(arg);
							}
						}

						dest = objExpr;
					}

					else
					{
						// constructor in IronPython is not object creation expression but invocation
						var invExpr = new CodeMethodInvokeExpression();
						if (expr.HasChildren)
						{
							// get inner expr
							var inner = expr.ChildList[0];
							// The callee's own name is the default method name. The target is set
							// only when the callee has children, and then it depends on the
							// callee's kind.
							invExpr.Method.MethodName = inner.Name;
							if (inner.HasChildren)
							{
								switch ((PythonNodeType)inner.NodeType)
								{
									case PythonNodeType.IdentifierName:
										// if it is an identifier name then it is type name. No target object.
										invExpr.Method.TargetObject = new CodeThisReferenceExpression();
										break;
									case PythonNodeType.ElementAccessExpression:
										// method name is the first child, target object is taken from the slice list.
										if (inner.HasChildren)
										{
											invExpr.Method.MethodName = inner.ChildList[0].Name;
											// For element access, the method name comes from the
											// first child and the target comes from the converted
											// slice list.
											var sliceList = inner.FindSliceList();
											if (ProcessExpression(out CodeExpression target, sliceList))
												invExpr.Method.TargetObject = target;
										}

										break;
									case PythonNodeType.MemberExpression:
										// target object is the left part of the member expression.
										if (inner.HasChildren &&
										    ProcessExpression(out CodeExpression innerTarget, inner.ChildList[0]))
										{
											invExpr.Method.TargetObject = innerTarget;
										}

										break;
								}
							}
						}

						var argList = expr.FindArgumentList();
						if (argList != null && argList.HasChildren)
						{
							foreach (SyntaxNode argNode in argList.ChildList)
							{
								if (ProcessExpression(out CodeExpression arg, argNode))
									invExpr.Parameters.Add(arg);
							}
						}

						// Cast detection is tried before array detection. An invocation matching
						// neither is kept as a plain method call.
						if (TryDetectCastExpression(invExpr, out var castExpression))
							dest = castExpression;
						else if (TryDetectArrayExpression(invExpr, out var arrayExpression))
							dest = arrayExpression;
						else
							dest = invExpr;
					}

					break;
				case PythonNodeType.IdentifierName:
					// ignore empty identifiers on right assignment of declaration: example: private button1;

					if (expr.Name == "self")
						dest = new CodeThisReferenceExpression();

					else
					{
						// Il converted to Identifier attribute of IdentifierName node
						var typeSpecifier = expr.FindAttribute("Type Specifier");
						if (typeSpecifier != null)
						{
							var prim = new CodePrimitiveExpression();
							var value = typeSpecifier.Value;
							if (value is int valInt)
							{
								switch (valInt)
								{
									case (int)SyntaxKind.NullKeyword:
										prim.Value = null;
										break;
									case (int)SyntaxKind.TrueKeyword:
										prim.Value = true;
										break;
									case (int)SyntaxKind.FalseKeyword:
										prim.Value = false;
										break;
									case (int)SyntaxKind.IntKeyword:
										prim.Value = int.Parse(expr.Name);
										break;
									case (int)SyntaxKind.FloatKeyword:
										// The invariant culture makes "1.5" parse the same under
										// every locale.
										prim.Value = float.Parse(expr.Name, CultureInfo.InvariantCulture);
										break;
									case (int)SyntaxKind.DoubleKeyword:
										prim.Value = double.Parse(expr.Name, CultureInfo.InvariantCulture);
										break;
									case (int)SyntaxKind.BoolKeyword:
										prim.Value = bool.Parse(expr.Name);
										break;
									case (int)SyntaxKind.StringKeyword:
									case (int)SyntaxKind.BooleanKeyword:
										// String and Boolean kinds both keep text, with quotes
										// stripped and escapes expanded.
										prim.Value = RemoveQuotes(expr.Name);
										break;
								}
							}

							dest = prim;
						}
						else
						{
							// Plain identifiers resolve through the symbol with this as target. An
							// unresolved name becomes this.name as a field reference.
							var symb = GetSymbol(expr);
							dest = CreateReferenceExpression(symb, expr.Name, new CodeThisReferenceExpression());
						}
					}
					break;
				case PythonNodeType.ListExpression:
					// The element type is not set here. TryDetectArrayExpression fills it in when
					// the list is the first argument of an Array call on a type. Items that fail
					// to convert are skipped.
					var arrExpr = new CodeArrayCreateExpression();
					if (expr.HasChildren)
					{
						foreach (var itemNode in expr.ChildList)
						{
							if (ProcessExpression(out CodeExpression initExpression, itemNode))
								arrExpr.Initializers.Add(initExpression);
						}
					}

					dest = arrExpr;
					break;
			}

			return dest != null;
		}

		protected CodeBinaryOperatorType GetOperatorType(string nodeName)
		{
			// "==" maps to ValueEquality, while both "!=" and "<>" map to IdentityInequality.
			switch (nodeName)
			{
				case "+":
					return CodeBinaryOperatorType.Add;
				case "-":
					return CodeBinaryOperatorType.Subtract;
				case "*":
					return CodeBinaryOperatorType.Multiply;
				case "/":
					return CodeBinaryOperatorType.Divide;
				case "%":
					return CodeBinaryOperatorType.Modulus;
				case "&":
					return CodeBinaryOperatorType.BitwiseAnd;
				case "|":
					return CodeBinaryOperatorType.BitwiseOr;
				case "<":
					return CodeBinaryOperatorType.LessThan;
				case "<=":
					return CodeBinaryOperatorType.LessThanOrEqual;
				case ">":
					return CodeBinaryOperatorType.GreaterThan;
				case ">=":
					return CodeBinaryOperatorType.GreaterThanOrEqual;
				case "==":
					return CodeBinaryOperatorType.ValueEquality;
				case "<>":
				case "!=":
					return CodeBinaryOperatorType.IdentityInequality;
				default:
					throw new Exception();
			}
		}

		protected bool TryDetectCastExpression(CodeMethodInvokeExpression invokeExpression,
			out CodeCastExpression castExpression)
		{
			castExpression = null;
			// Matches only clr.Convert(value, type): exactly two arguments, and a variable
			// reference named clr as target, which CreateReferenceExpression produces for the clr
			// import.
			if (invokeExpression.Parameters.Count != 2)
				return false;

			var target = invokeExpression.Method.TargetObject;
			if (!(target is CodeVariableReferenceExpression) || ((CodeVariableReferenceExpression)target).VariableName
				!= "clr")
				return false;

			string methodName = invokeExpression.Method.MethodName;
			if (methodName == "Convert")
			{
				// cast method
				var castType = (invokeExpression.Parameters[1] as CodeTypeReferenceExpression)?.Type ?? null;
				if (castType == null)
				{
					// When the type argument is a property on a type reference, the two names are
					// joined, so type A with property B gives cast type A.B.
					if (invokeExpression.Parameters[1] is CodePropertyReferenceExpression propertyRef)
					{
						if (propertyRef.TargetObject is CodeTypeReferenceExpression targetObject)
						{
							castType = new CodeTypeReference(targetObject.Type.BaseType + "." + propertyRef.PropertyName);
						}
					}
				}

				if (castType == null)
					return false;

				castExpression = new CodeCastExpression(castType, invokeExpression.Parameters[0]);
				return true;
			}

			return false;
		}

		protected bool TryDetectArrayExpression(CodeMethodInvokeExpression invocationExpression,
			out CodeArrayCreateExpression arrayExpression)
		{
			arrayExpression = null;

			var methodName = invocationExpression.Method.MethodName;
			// Matches an Array call on a type reference whose first argument converted to an array
			// creation, then gives that array the call's type as element type.
			if (methodName != "Array")
				return false;

			var typeReference = (invocationExpression.Method.TargetObject as CodeTypeReferenceExpression)?.Type ?? null;
			if (typeReference == null)
				return false;

			arrayExpression = invocationExpression.Parameters[0] as CodeArrayCreateExpression;

			if (arrayExpression == null)
				return false;

			arrayExpression.CreateType = typeReference;
			return true;
		}

		protected virtual bool IsFieldOfCurrentClass(IPythonSymbol symbol)
		{
			// True only inside a class whose name equals the name of the symbol's containing
			// symbol. A missing or empty containing name gives false.
			var classDeclaration = CurrentObject as CodeTypeDeclaration;
			var containingSymbol = symbol.ContainingSymbol;
			var className = containingSymbol?.Name;

			return classDeclaration != null && !string.IsNullOrEmpty(className) && classDeclaration.Name == className;
		}

		protected virtual CodeTypeReference CreateTypeReferenceExpression(IPythonSymbol symbol)
		{
			var result = new CodeTypeReference();
			// A null symbol gives a reference with a null BaseType.
			result.BaseType = symbol?.GetDisplayName();

			return result;
		}

		protected virtual CodeExpression CreateReferenceExpression(IPythonSymbol symbol, string name, CodeExpression target)
		{
			// Checks run in order and the first match wins. A resolved symbol of any kind not
			// listed throws.
			if (symbol != null)
			{
				if (symbol is IronPythonEventSymbol)
					return new CodeEventReferenceExpression(target, name);

				if (symbol is IPythonMethodSymbol)
					return new CodeMethodReferenceExpression(target, name);

				if (symbol is IronPythonPropertySymbol)
					return new CodePropertyReferenceExpression(target, name);

				if (symbol is IPythonFieldSymbol)
					return new CodeFieldReferenceExpression(target, name);

				if (symbol is IPythonLocalVariableSymbol)
					return new CodeVariableReferenceExpression(name);

				// The clr import becomes a variable reference, which is the shape
				// TryDetectCastExpression looks for.
				if (symbol is IPythonImportSymbol && symbol.Name == "clr")
					return new CodeVariableReferenceExpression(name);

				if (symbol is IPythonTypeSymbol)
					return new CodeTypeReferenceExpression(name);
			}
			else
			{
				// Unresolved names become field references on this and property references on any
				// other target.
				if (target is CodeThisReferenceExpression)
					return new CodeFieldReferenceExpression(target, name);
				return new CodePropertyReferenceExpression(target, name);
			}

			throw new Exception();
		}

		protected virtual TypeAttributes ConvertTypeAttributes(ISyntaxNode node)
		{
			// Every class is declared public, whatever the node says.
			return TypeAttributes.Public;
		}

		protected virtual MemberAttributes ConvertMemberAttributes(ISyntaxNode node)
		{
			MemberAttributes ma = 0;
			// Names starting with "__" are private, so __init__ yields a private constructor,
			// while a name like button1_Click stays public.
			if (node.GetName().StartsWith("__"))
				ma |= MemberAttributes.Private;

			if (ma == 0)
				ma = MemberAttributes.Public;

			return ma;
		}

		#endregion

		#region Utility methods

		/// <summary>
		/// A null node, or a symbol that is not an IPythonSymbol, gives null.
		/// </summary>
		protected IPythonSymbol GetSymbol(ISyntaxNode node)
		{
			if (node == null)
				return null;
			return (this.symbolLoader as Veldevik.Syntax.Parsers.Python.PythonParser).Model.GetSymbol(node) as IPythonSymbol;
		}

		protected string RemoveQuotes(string expression)
		{
			string str = expression;
			// Only surrounding double quotes are stripped; single-quoted text keeps its quotes.
			// The escape replacements then run in the order listed.
			if (str.Length >= 2 && str[0] == '"' && str[str.Length - 1] == '"')
				str = str.Substring(1, str.Length - 2);

			return str
				.Replace("\\r", "\r")
				.Replace("\\t", "\t")
				.Replace("\\0", "\0")
				.Replace("\\n", "\n")
				.Replace("\\\"", "\"")
				.Replace("\\'", "'")
				.Replace("\\\\", "\\");
		}

		protected void CreateSymbolLoader(string fileName, string code)
		{
			// The previous loader is disposed before a new one is built, so only one is alive at a
			// time.
			if (symbolLoader != null)
			{
				(symbolLoader as IDisposable).Dispose();
				symbolLoader = null;
			}

			// An injected environment is used when present. Otherwise a .NET Framework environment
			// is built from the referenced assembly names, or from none if there are no
			// references.
			ICodeEnvironment environment = codeEnvironment ?? new CodeEnvironment((IEnumerable<IScriptGlobalItem>)null,
				(IList<string>)null, (IList<string>)null, ReferencedAssemblies?.AssemblyNames.ToArray(),
				TechnologyEnvironment.NetFramework);

			symbolLoader = CodeSemanticsHelperPython.ParseCode(fileName, code, environment);
		}

		#endregion
	}
}

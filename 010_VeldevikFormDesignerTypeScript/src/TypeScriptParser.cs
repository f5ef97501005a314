using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text.RegularExpressions;

using Veldevik.FormDesigner.WinForms;
using System.Linq;
using Veldevik.Common.TypeScript;
using Veldevik.Common.TypeScript.Types;
using Veldevik.Common.TypeScript.Compiler;
using Veldevik.Common.TypeScript.HostObjects;

namespace Veldevik.FormDesigner.TypeScript
{
    internal partial class TypeScriptParser : Parser
    {
        #region Members
        /// <summary>
        /// Project that supplies type definitions and host item configuration. It may be null, in
        /// which case CreateSymbolLoader falls back to TypeScriptProject.DefaultProject.
        /// </summary>
        private ITypeScriptProject project;
        /// <summary>
        /// Loader for the most recently parsed file. It is replaced on every GetSyntaxTree call, so
        /// GetSymbol and diagnostics always refer to that last file only.
        /// </summary>
        private SymbolLoader symbolLoader;

        #endregion

        #region Constructors
        /// <summary>
        /// The third base argument is passed as null. GetDesignedClassName passes null for the
        /// assemblies and resources too, so later code checks ReferencedAssemblies for null.
        /// </summary>
        public TypeScriptParser(DesignerReferencedAssemblies referencedAssemblies,
            IEnumerable<DesignerAssemblyResources> assemblyResources, ITypeScriptProject project)
            : base(referencedAssemblies, assemblyResources, null)
        {
            this.project = project;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Set by ParseCode to the path of the designer file being parsed.
        /// </summary>
        public string DesignerCodeFilePath { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the name of the class declared in the user code, or an empty string when no
        /// class declaration or no name node is found. It uses a throwaway project and a parser
        /// with no referenced assemblies, so only the syntax tree is needed.
        /// </summary>
        public static string GetDesignedClassName(string userCode, string userCodeFilePath)
        {
            using (var project = new TypeScriptProject())
            {
                var parser = new TypeScriptParser(null, null, project);
                try
                {
                    // The first class declaration found is used. Inside it, the first
                    // qualified-name or identifier node is taken as the class name.
                    var classNode = parser.GetSyntaxTree(userCodeFilePath, userCode).FindNode(SyntaxKind.ClassDeclaration, true);
                    if (classNode != null)
                    {
                        var classNameNode = classNode.FindNode(new[] { SyntaxKind.QualifiedName, SyntaxKind.Identifier }, true);
                        if (classNameNode != null)
                        {
                            return classNameNode.Text;
                        }
                    }
                    return string.Empty;
                }
                finally
                {
                    // The loader is created inside GetSyntaxTree and is not owned by the project,
                    // so it is disposed here. The null check covers a failure that happens before
                    // the loader is assigned.
                    parser.symbolLoader?.Dispose();
                }
            }
        }

        /// <summary>
        /// Only the designer code is parsed. Compiler errors in it abort the load with an exception
        /// before any CodeDOM is built. A null syntax tree yields a null result.
        /// </summary>
        public override CodeCompileUnit ParseCode(string userCode, string designerCode,
            string userCodeFilePath, string designerCodeFilePath)
        {
            var designerSyntaxTree = GetSyntaxTree(designerCodeFilePath, designerCode);
            DesignerCodeFilePath = designerCodeFilePath;

            // This must follow GetSyntaxTree, because the diagnostics come from the loader that
            // was just created for the designer file.
            VerifyDiagnostics(symbolLoader.GetDiagnostics(designerCodeFilePath));

            if (designerSyntaxTree != null)
            {
                // BeginParse and EndParse bracket the base class's parse state. CompilationUnit is
                // replaced on each call, so results from a previous parse are not reused.
                BeginParse();
                CompilationUnit = new CodeCompileUnit();
                ProcessNode(designerSyntaxTree);
                EndParse();
                return CompilationUnit;
            }
            return null;
        }

        protected void VerifyDiagnostics(IEnumerable<Diagnostic> diagnostics)
        {
            // The query is lazy, so it is evaluated once by Any and again by the Select inside the
            // exception.
            var errors = diagnostics.Where(
                x => x.Category == DiagnosticCategory.Error && x.LineIndex.HasValue);
            if (errors.Any())
            {
                throw new DesignerLoadingCompilerErrorsException(errors.Select(
                    x => new DesignerCompilerError(x.FilePath, x.LineIndex.Value + 1,
                        x.ColumnIndex.GetValueOrDefault(1) , x.Message)));
            }
        }

        /// <summary>
        /// Has a side effect: it disposes and replaces symbolLoader before returning the tree for
        /// the given file.
        /// </summary>
        protected virtual Node GetSyntaxTree(string fileName, string code)
        {
            CreateSymbolLoader(fileName, code);
            return symbolLoader.GetSyntaxTree(fileName);
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "WIP.")]
        protected virtual void ProcessNode(Node node)
        {
            if (node == null)
                return;

            switch (node.Kind)
            {
                case SyntaxKind.PropertyDeclaration:
                    ProcessPropertyDeclaration(node);
                    break;
                case SyntaxKind.MethodDeclaration:
                case SyntaxKind.Constructor:
                    ProcessMethodDeclaration(node);
                    break;
                case SyntaxKind.ExpressionStatement:
                    ProcessStatements(node);
                    break;
                case SyntaxKind.VariableStatement:
                    // The produced statement is already added to the current statement collection,
                    // so the out value is discarded.
                    ProcessStatement(node, out _);
                    break;
                case SyntaxKind.ClassDeclaration:
                    ProcessTypeDeclaration(node);
                    break;
                default:
                    foreach (var child in node.Children)
                    {
                        ProcessNode(child);
                    }
                    break;
            }
        }

        /// <summary>
        /// Declares a CodeMemberField, not a CodeMemberProperty. It needs both a name and a type
        /// name. The method returns true even when there is no current type declaration and the
        /// field is therefore not added anywhere.
        /// </summary>
        protected virtual bool ProcessPropertyDeclaration(Node node)
        {
            if (node != null)
            {
                var name = node.GetName();
                var className = node.GetTypeName();

                if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(className))
                {
                    // The modifiers on the declaration become the member's attributes. When no
                    // known modifier is present, they default to Public.
                    var member = new CodeMemberField(className, name)
                    {
                        Attributes = ConvertMemberAttributes(node)
                    };
                    if (CurrentObject is CodeTypeDeclaration currentType)
                    {
                        currentType.Members.Add(member);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a method or constructor. Its statements are collected by pushing
        /// method.Statements onto the base class's statement stack while the body is walked. The
        /// member is added to the current type only after the stack has been popped.
        /// </summary>
        protected virtual void ProcessMethodDeclaration(Node node)
        {
            if (node != null)
            {
                string name = node.GetName();

                CodeMemberMethod method;
                if (node.Kind == SyntaxKind.Constructor)
                    method = new CodeConstructor();
                else
                    method = new CodeMemberMethod();

                method.Attributes = ConvertMemberAttributes(node);

                // Push statements.
                StatementsPush(method.Statements);
                // The pop in the finally block keeps the statement stack balanced even when
                // processing the body throws. Without it, later statements would land in this
                // method.
                try
                {
                    // CodeConstructor gets no name, since the CodeDOM generators name constructors
                    // after the type.
                    if (node.Kind != SyntaxKind.Constructor)
                        method.Name = name;

                    // Method return type.
                    CodeTypeReference returnType = null;
                    // Only a direct child of kind TypeReference or VoidKeyword is considered.
                    // Without one, ReturnType keeps its CodeDOM default.
                    if (ProcessTypeReference(ref returnType, node.FindNode(new[] { SyntaxKind.TypeReference, SyntaxKind.VoidKeyword }, false)))
                    {
                        method.ReturnType = returnType;
                    }
                    var param = node.FindParamList();
                    if (param != null)
                    {
                        // Only children of kind Parameter are passed on. Other nodes in the
                        // parameter list, such as separators, are skipped.
                        foreach (Node n in param.Children)
                        {
                            if (n.Kind == SyntaxKind.Parameter)
                            {
                                ProcessMethodParameter(method, n);
                            }
                        }
                    }
                    // All children are walked, including the parameter and type nodes. Those fall
                    // into ProcessNode's default branch, and only statements and expressions below
                    // them produce output.
                    foreach (Node n in node.Children)
                    {
                        ProcessNode(n);
                    }
                }
                finally
                {
                    StatementsPop();
                }

                if (CurrentObject is CodeTypeDeclaration currentType)
                {
                    currentType.Members.Add(method);
                }
            }
        }

        /// <summary>
        /// Only direct children are handed to ProcessStatement. Children of kinds it does not
        /// handle return false and are dropped.
        /// </summary>
        protected virtual void ProcessStatements(Node node)
        {
            if (node.Children != null)
            {
                foreach (Node n in node.Children)
                {
                    ProcessStatement(n, out _);
                }
            }
        }

        /// <summary>
        /// Converts one statement node, appends the result to the current statement collection, and
        /// also returns it through the out parameter. It returns false for unhandled kinds and for
        /// a variable statement without a declaration.
        /// </summary>
        protected virtual bool ProcessStatement(Node node, out CodeStatement statement)
        {
            statement = null;

            if (node == null)
                return false;

			switch (node.Kind)
			{
                case SyntaxKind.Block:
                    // A block adds its inner statements directly. It returns true while the out
                    // statement stays null.
                    ProcessStatements(node);
                    return true;
				case SyntaxKind.CallExpression:
                    // Handles a call such as `this.button1.Click.connect(...)`. Processing child 0
                    // yields a CodeEventReferenceExpression, because ProcessExpression treats a
                    // `connect` member as an event marker.
                    if (IsEventAssignment(node))
                    {
                        var attachEventStatement = new CodeAttachEventStatement();
                        if (ProcessExpression(out CodeExpression eventExpressionLeft,
                            node.Children.Count > 0 ? node.Children.ElementAt(0) : null))
                        {
                            attachEventStatement.Event = (CodeEventReferenceExpression)eventExpressionLeft;
                        }

                        var argumentList = node.FindNode(SyntaxKind.SyntaxList, false);
                        if (argumentList != null &&
                            argumentList.Children.Count > 0)
                        {
                            // An arrow-function listener is reduced to the call inside it. For
                            // `(s, e) => this.button1_Click(s, e)`, the callee
                            // `this.button1_Click` is wrapped as `new
                            // System.EventHandler(this.button1_Click)`. Any other argument kind
                            // leaves Listener unset.
                            if (argumentList.Children.ElementAt(0).Kind == SyntaxKind.ArrowFunction)
                            {
                                var callExpression = argumentList.FindNode(SyntaxKind.CallExpression, true);
                                var eventHandlerObjCreateExpr = new CodeObjectCreateExpression();
                                eventHandlerObjCreateExpr.CreateType = new CodeTypeReference("System.EventHandler");
                                var eventHandlerTypeNode = callExpression?.FindNode(
                                    new[] { SyntaxKind.PropertyAccessExpression, SyntaxKind.Identifier }, false);
                                if(eventHandlerTypeNode != null && 
                                    ProcessExpression(out CodeExpression newExprRight, eventHandlerTypeNode))
                                {
                                    eventHandlerObjCreateExpr.Parameters.Add(newExprRight);
                                }
                                attachEventStatement.Listener = eventHandlerObjCreateExpr;
                            }
                        }

                        CurrentStatement?.Add(attachEventStatement);
                        statement = attachEventStatement;
                        return true;
                    }
                    else
                    {
                        // Calls that do not wire events become plain expression statements.
                        ProcessExpression(out CodeExpression expression, node);
                        statement = new CodeExpressionStatement(expression);
                        CurrentStatement?.Add(statement);
                        return true;
                    }
                case SyntaxKind.BinaryExpression:
                    // A "+=" also attaches an event: the member on the left becomes the event and
                    // the right side the listener. Anything else is treated as a plain assignment.
                    var eqToken = node.FindNode(new[] { SyntaxKind.FirstAssignment, SyntaxKind.PlusEqualsToken }, true);
                    if(eqToken != null && eqToken.Kind == SyntaxKind.PlusEqualsToken)
                    {
                        var attachEventStatement = new CodeAttachEventStatement();
                        // Child 0 must be a property access. Its object becomes the event target
                        // and its member name becomes the event name, so `this.button1.Click += h`
                        // yields target `this.button1` and event `Click`.
                        var eventNode = node.Children.Count > 0 ? node.Children.ElementAt(0) : null;
                        if (eventNode != null && eventNode.Kind == SyntaxKind.PropertyAccessExpression &&
                            ProcessExpression(out CodeExpression eventTarget,
                                eventNode.Children.Count > 0 ? eventNode.Children.ElementAt(0) : null))
                        {
                            attachEventStatement.Event = new CodeEventReferenceExpression(eventTarget,
                                eventNode.FindMemberName()?.Text ?? string.Empty);
                        }
                        // Child 1 is the operator token, so child 2 is the right-hand side, which
                        // becomes the listener.
                        if (ProcessExpression(out CodeExpression eventExpressionLeft,
                            node.Children.Count > 2 ? node.Children.ElementAt(2) : null))
                        {
                            attachEventStatement.Listener = eventExpressionLeft;
                        }
                        CurrentStatement?.Add(attachEventStatement);
                        statement = attachEventStatement;
                        return true;
                    }

                    // Plain assignment: child 0 is the left side and child 2 the right side. A
                    // side that cannot be converted stays null in the statement.
                    var assign = new CodeAssignStatement();
                    if (ProcessExpression(out CodeExpression expressionLeft,
                        node.Children.Count > 0 ? node.Children.ElementAt(0) : null))
                    {
                        assign.Left = expressionLeft;
                    }
                    if (ProcessExpression(out CodeExpression expressionRight,
                        node.Children.Count > 2 ? node.Children.ElementAt(2) : null))
                    {
                        assign.Right = expressionRight;
                    }
                    CurrentStatement?.Add(assign);
                    statement = assign;
                    return true;
                case SyntaxKind.VariableStatement:
                    // The name comes from the first VariableDeclaration found. The type comes from
                    // a TypeReference or `object` keyword, and stays null when there is no
                    // annotation.
                    var varName = node.FindNode(SyntaxKind.VariableDeclaration, true);
                    if(varName != null)
                    {
                        string name = varName.GetName();
                        CodeTypeReference typeReference = null;
                        var typeNode = node.FindNode(new[] { SyntaxKind.TypeReference, SyntaxKind.ObjectKeyword }, true);
                        ProcessTypeReference(ref typeReference, typeNode);
                        var varDecl = new CodeVariableDeclarationStatement(
                            typeReference, name);

                        // Only a `new` expression is used as the initializer. Any other
                        // initializer is not carried into the declaration.
                        if (ProcessExpression(out CodeExpression expression,
                            node.FindNode(SyntaxKind.NewExpression, true)))
                        {
                            varDecl.InitExpression = expression;
                        }

						CurrentStatement?.Add(varDecl);
						statement = varDecl;

						return true;
                    }
                    break;
            }

			return false;
        }

        /// <summary>
        /// Type-name conversion takes the node text verbatim as the base type, so
        /// `System.Drawing.Point` gives that exact base type. For other kinds it returns false with
        /// a null result.
        /// </summary>
        protected virtual bool ProcessExpression(out CodeTypeReference dest, Node expr)
        {
            dest = null;
            if (expr == null)
                return false;

            switch (expr.Kind)
            {
                case SyntaxKind.Identifier:
                case SyntaxKind.QualifiedName:
                case SyntaxKind.TypeReference:
                case SyntaxKind.PropertyAccessExpression:
                case SyntaxKind.ExpressionWithTypeArguments:
                    dest = new CodeTypeReference();
                    dest.BaseType = expr.Text;
                    break;
            }

            return dest != null;
        }

        /// <summary>
        /// Overwrites dest only for void, object and type-reference nodes, using their text.
        /// Otherwise dest keeps whatever the caller passed in.
        /// </summary>
        protected virtual bool ProcessTypeReference(ref CodeTypeReference dest, Node node)
        {
            if (node == null)
                return false;

            switch (node.Kind)
            {
                case SyntaxKind.VoidKeyword:
                case SyntaxKind.ObjectKeyword:
                case SyntaxKind.TypeReference:
                    dest = new CodeTypeReference();
                    dest.BaseType = node.Text;
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Recognizes `host.toByte(x)` and `host.toObject(x)`, and replaces them with `(byte)x` and
        /// `(object)x`. The first argument becomes the cast operand and any further arguments are
        /// ignored. The target must be a variable reference named `host`, which
        /// CreateReferenceExpression produces only for symbols flagged as variables.
        /// </summary>
        protected bool TryDetectHostCastToPrimitiveType(CodeMethodInvokeExpression invokeExpression, out CodeCastExpression castExpression)
        {
            castExpression = null;

            CodeExpression target = invokeExpression.Method.TargetObject;
            if (!(target is CodeVariableReferenceExpression variable && variable.VariableName == "host"))
                return false;

            // Host methods for casting to primitive types.
            switch (invokeExpression.Method.MethodName)
            {
                case "toByte":
                    castExpression = new CodeCastExpression("byte", invokeExpression.Parameters[0]);
                    return true;
                case "toObject":
                    castExpression = new CodeCastExpression("object", invokeExpression.Parameters[0]);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Main expression converter. It returns true when a CodeDOM expression was produced.
        /// Sub-expressions that fail to convert are mostly skipped rather than reported, so the
        /// result may be partial.
        /// </summary>
        protected virtual bool ProcessExpression(out CodeExpression dest, Node expr)
        {
            dest = null;
            if (expr == null)
                return false;

            Node nameNode = null;
            Node thisNode = null;
            CodeExpression targetObj;
            string name = string.Empty;
            CodeTypeReference typeRef;
            Node typeNode = null;
            Node paramsNode = null;
            Node methodNode = null;
            Symbol symbol = null;

			switch (expr.Kind)
			{
                case SyntaxKind.Identifier:
                case SyntaxKind.QualifiedName:
                    // A bare name is resolved through its symbol, with `this` as the implied
                    // target. A class field therefore becomes `this.name`, while a local variable
                    // becomes a variable reference.
                    symbol = GetSymbol(expr);
                    name = expr.Text;
                    dest = CreateReferenceExpression(symbol, name, new CodeThisReferenceExpression());
					break;
                case SyntaxKind.NewExpression:
                    var objCreateExpr = new CodeObjectCreateExpression();
                    // Only a direct property-access or identifier child supplies the created type,
                    // and its text is taken verbatim.
                    typeNode = expr.FindNode(new[] { SyntaxKind.PropertyAccessExpression, SyntaxKind.Identifier }, false);
                    if (typeNode != null && ProcessExpression(out typeRef, typeNode))
                    {
                        objCreateExpr.CreateType = typeRef;
                    }
                    paramsNode = expr.FindArgumentList();
                    if (paramsNode != null)
                    {
                        foreach (var child in paramsNode.Children)
                        {
                            // Arguments that cannot be converted are left out, which shifts the
                            // positions of the arguments after them.
                            if(ProcessExpression(out CodeExpression param, child))
                            {
                                objCreateExpr.Parameters.Add(param);
                            }
                        }
                    }
                    dest = objCreateExpr;
                    break;
                case SyntaxKind.CallExpression:
                    var methodExpr = new CodeMethodInvokeExpression();
                    paramsNode = expr.FindArgumentList();
                    if (paramsNode != null)
                    {
                        foreach (var param in paramsNode.Children)
                        {
                            if (ProcessExpression(out CodeExpression paramExpr, param))
                            {
                                methodExpr.Parameters.Add(paramExpr);
                            }
                        }
                    }
                    
                    // A bare identifier callee is called on `this`. A property-access callee uses
                    // its member name as the method name and converts its object part,
                    // recursively, into the target.
                    methodNode = expr.FindNode(new[] { SyntaxKind.PropertyAccessExpression, SyntaxKind.Identifier }, false);
                    if (methodNode != null)
                    {
                        if (methodNode.Kind == SyntaxKind.Identifier)
                        {
                            methodExpr.Method.MethodName = methodNode.Text;
                            methodExpr.Method.TargetObject = new CodeThisReferenceExpression();
                        }
                        else if (methodNode.Kind == SyntaxKind.PropertyAccessExpression)
                        {
                            nameNode = methodNode.FindMemberName();
                            name = nameNode != null ? nameNode.Text : string.Empty;
                            methodExpr.Method.MethodName = name;
                            expr = methodNode.Children.Count > 0 ? methodNode.Children.ElementAt(0) : null;
                            if (ProcessExpression(out targetObj, expr))
                            {
                                methodExpr.Method.TargetObject = targetObj;
                            }
                        }
                    }

                    // The host-cast check runs after the call is fully built, so the cast receives
                    // the already converted argument.
                    if (TryDetectHostCastToPrimitiveType(methodExpr, out CodeCastExpression castExpression))
                    {
                        dest = castExpression;
                    }
                    else
                    {
                        dest = methodExpr;
                    }
                    break;
                case SyntaxKind.PropertyAccessExpression:
                    // With no `this` anywhere below, a chain whose symbol is a class, enum,
                    // interface or module is emitted as a type reference using its full text.
                    thisNode = expr.FindNode(SyntaxKind.ThisKeyword, true);
                    if (thisNode == null && IsNamedType(expr))
                    {
                        dest = new CodeTypeReferenceExpression(expr.Text);
                        break;
                    }

                    nameNode = expr.FindMemberName();
                    expr = expr.Children.Count > 0 ? expr.Children.ElementAt(0) : null;
                    // For `x.Click.connect`, the member is `connect`, so the walk moves one level
                    // further. The name becomes `Click` and the target becomes `x`.
                    bool isEvent = IsEvent(nameNode);
                    if (isEvent)
                    {
                        nameNode = expr.FindMemberName();
                        expr = expr.Children.Count > 0 ? expr.Children.ElementAt(0) : null;
                    }

                    // If the object part cannot be converted, targetObj stays null and the
                    // reference has no target.
                    ProcessExpression(out targetObj, expr);

                    name = nameNode != null ? nameNode.Text : string.Empty;
                    symbol = GetSymbol(nameNode);

                    if(isEvent)
                    {
                        dest = new CodeEventReferenceExpression(targetObj, name);
                    }
                    else if(IsSuper(nameNode)) 
                    {
                        dest = new CodeBaseReferenceExpression();
                    }
                    else
                    {
                        dest = CreateReferenceExpression(symbol, name, targetObj);
                    }
					break;
                case SyntaxKind.ParenthesizedExpression:
                    // Only the second child is converted and returned. With fewer than two
                    // children, the result is null and the method returns false.
                    if (expr.Children.Count > 1)
                    {
                        ProcessExpression(out dest, expr.Children.ElementAt(1));
                    }
                    break;
                case SyntaxKind.ArrayLiteralExpression:
                    // The array has no element type yet. TryDetectHostArray sets it when the
                    // literal is cast with `as Array<...>`.
                    var arrayExpr = new CodeArrayCreateExpression();
                    paramsNode = expr.FindArrayList();
                    if (paramsNode != null)
                    {
                        foreach (var item in paramsNode.Children)
                        {
                            if (ProcessExpression(out CodeExpression itemExpr, item))
                            {
                                arrayExpr.Initializers.Add(itemExpr);
                            }
                        }
                    }
                    dest = arrayExpr;
                    break;
                case SyntaxKind.NullKeyword:
					dest = new CodePrimitiveExpression();
                    ((CodePrimitiveExpression)dest).Value = null;
					break;
				case SyntaxKind.NumericLiteral:
				case SyntaxKind.PrefixUnaryExpression:
					dest = new CodePrimitiveExpression();
					// NumberStyles.Integer accepts a leading sign, so a prefix-unary `-5` becomes
					// int -5. `1.5`, or a value too large for int, falls through to double. Text
					// that neither parser accepts makes double.Parse throw a FormatException.
					if (int.TryParse(expr.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int resInt))
					{
						((CodePrimitiveExpression)dest).Value = resInt;
					}
					else
					{
						((CodePrimitiveExpression)dest).Value = double.Parse(expr.Text, CultureInfo.InvariantCulture);
					}
					break;
				case SyntaxKind.TrueKeyword:
				case SyntaxKind.FalseKeyword:
					dest = new CodePrimitiveExpression();
					((CodePrimitiveExpression)dest).Value = bool.Parse(expr.Text);
					break;
				case SyntaxKind.StringLiteral:
					dest = new CodePrimitiveExpression();
					((CodePrimitiveExpression)dest).Value = RemoveQuotes(expr.Text);
					break;
				case SyntaxKind.TypeOfExpression:
					dest = new CodeTypeOfExpression()
					{
						Type = new CodeTypeReference(RemoveTypeOf(expr.Text))
					};
					break;
				case SyntaxKind.ThisKeyword:
					dest = new CodeThisReferenceExpression();
					break;
				case SyntaxKind.SuperKeyword:
					dest = new CodeBaseReferenceExpression();
					break;
				case SyntaxKind.BinaryExpression:
                    // Only the three-child shape of left operand, operator token and right operand
                    // is converted. An unmapped operator makes GetOperatorType throw.
                    if (expr.Children == null || expr.Children.Count != 3)
                        break;

                    var binOpExpr = new CodeBinaryOperatorExpression();
                    if (ProcessExpression(out CodeExpression left, expr.Children.ElementAt(0)))
                    {
                        binOpExpr.Left = left;
                    }
                    if (ProcessExpression(out CodeExpression right, expr.Children.ElementAt(2)))
                    {
                        binOpExpr.Right = right;
                    }
                    binOpExpr.Operator = GetOperatorType(expr.Children.ElementAt(1));
                    dest = binOpExpr;
					break;
                case SyntaxKind.AsExpression:
                    var castExpr = new CodeCastExpression();

                    // `expr as T` becomes a cast. The type comes from a direct TypeReference child
                    // and the operand from child 0.
                    var castTypeNode = expr.FindNode(SyntaxKind.TypeReference, false);
                    var exprNode = expr.Children.Count > 0 ? expr.Children.ElementAt(0) : null;

                    if (ProcessExpression(out typeRef, castTypeNode))
                    {
                        castExpr.TargetType = typeRef;
                    }
                    if (ProcessExpression(out CodeExpression codeExpr, exprNode))
                    {
                        castExpr.Expression = codeExpr;
                    }

                    // For `[a, b] as Array<Point>`, the cast is replaced by the array creation,
                    // now typed as `Point`.
                    var arrayCreateExpression = TryDetectHostArray(castExpr);
                    if (arrayCreateExpression != null)
                        dest = arrayCreateExpression;
                    else
                        dest = castExpr;
                    break;
            }

            return dest != null;
        }

        /// <summary>
        /// Maps an operator token to its CodeDOM operator. `==` maps to IdentityEquality, `===` to
        /// ValueEquality and `!=` to IdentityInequality. Any other token throws.
        /// </summary>
        protected CodeBinaryOperatorType GetOperatorType(Node node)
        {
            switch (node.Kind)
            {
                case SyntaxKind.PlusToken: return CodeBinaryOperatorType.Add;
                case SyntaxKind.MinusToken: return CodeBinaryOperatorType.Subtract;
                case SyntaxKind.AsteriskToken: return CodeBinaryOperatorType.Multiply;
                case SyntaxKind.SlashToken: return CodeBinaryOperatorType.Divide;
                case SyntaxKind.PercentToken: return CodeBinaryOperatorType.Modulus;
                case SyntaxKind.FirstAssignment: return CodeBinaryOperatorType.Assign;
                case SyntaxKind.EqualsEqualsToken: return CodeBinaryOperatorType.IdentityEquality;
                case SyntaxKind.ExclamationEqualsToken: return CodeBinaryOperatorType.IdentityInequality;
                case SyntaxKind.EqualsEqualsEqualsToken: return CodeBinaryOperatorType.ValueEquality;
                case SyntaxKind.AmpersandToken: return CodeBinaryOperatorType.BitwiseAnd;
                case SyntaxKind.AmpersandAmpersandToken: return CodeBinaryOperatorType.BooleanAnd;
                case SyntaxKind.BarToken: return CodeBinaryOperatorType.BitwiseOr;
                case SyntaxKind.BarBarToken: return CodeBinaryOperatorType.BooleanOr;
                case SyntaxKind.GreaterThanToken: return CodeBinaryOperatorType.GreaterThan;
                case SyntaxKind.GreaterThanEqualsToken: return CodeBinaryOperatorType.GreaterThanOrEqual;
                case SyntaxKind.LessThanToken: return CodeBinaryOperatorType.LessThan;
                case SyntaxKind.LessThanEqualsToken: return CodeBinaryOperatorType.LessThanOrEqual;
                default:
                    throw new Exception();
            }
        }

        protected CodeArrayCreateExpression TryDetectHostArray(CodeCastExpression castExpression)
        {
            // The cast must be to an array, and the expression must be an array. 

            string castType = castExpression.TargetType.BaseType;
            if (!castType.StartsWith("Array<"))
                return null;

            // "Array<Point>" gives "Point". Only the last closing bracket is removed, so
            // "Array<List<int>>" gives "List<int>".
            var arrayType = castType.Substring("Array<".Length, castType.Length - "Array<".Length - 1);
            // If the operand is not an array literal, null is returned and the caller keeps the
            // cast. Otherwise the existing array expression is modified in place and returned.
            var arrayCreateExpression = castExpression.Expression as CodeArrayCreateExpression;
            if (arrayCreateExpression == null)
                return null;
            arrayCreateExpression.CreateType = new CodeTypeReference(arrayType);
            return arrayCreateExpression;
        }

        /// <summary>
        /// True only when the symbol's parent has a name and that name equals the name of the type
        /// declaration currently being built. A symbol without a parent gives false.
        /// </summary>
        protected virtual bool IsFieldOfCurrentClass(Symbol symbol)
        {
            var typeDecl = CurrentObject as CodeTypeDeclaration;

            var symbolParent = symbol.Parent;
            var symbolParentName = symbolParent?.EscapedName;

            return typeDecl != null && 
                !string.IsNullOrEmpty(symbolParentName) &&
                typeDecl.Name == symbolParentName;
        }

        protected virtual CodeExpression CreateReferenceExpression(Symbol symbol,
            string name, CodeExpression target)
        {
            if (symbol != null)
            {
                if ((symbol.Flags & SymbolFlags.Property) != 0)
                {
                    var isClrFieldDecorated = symbol.Declarations.Any(x => 
                        x.Decorators.Any(d => d.Text == "@clrField"));

                    if (isClrFieldDecorated ||
                        IsFieldOfCurrentClass(symbol))
                        return new CodeFieldReferenceExpression(target, name);
                    else
                        return new CodePropertyReferenceExpression(target, name);
                }
                else if ((symbol.Flags & SymbolFlags.Method) != 0)
                {
                    return new CodeMethodReferenceExpression(target, name);
                }
                else if ((symbol.Flags & SymbolFlags.Variable) != 0)
                {
                    return new CodeVariableReferenceExpression(name);
                }
                else if((symbol.Flags & SymbolFlags.EnumMember) != 0)
                {
                    return new CodeFieldReferenceExpression(target, name);
                }
                else
                {
                    throw new Exception();
                }
            }
            else
            {
                if (target is CodeThisReferenceExpression)
                    return new CodeFieldReferenceExpression(target, name);
                else
                    return new CodePropertyReferenceExpression(target, name);
            }
        }
        /// <summary>
        /// Builds type attributes from SyntaxList children whose whole text is one modifier
        /// keyword. The result starts from Public, so the Public bit is always part of it.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "WIP.")]
        protected virtual TypeAttributes ConvertTypeAttribuges(Node node)
        {
            TypeAttributes result = TypeAttributes.Public;

            if (node.Children != null)
            {
                foreach (Node n in node.Children)
                {
                    if (n.Kind == SyntaxKind.SyntaxList)
                    {
                        switch (n.Text)
                        {
                            case "public":
                                result |= TypeAttributes.Public;
                                break;
                            case "abstract":
                                result |= TypeAttributes.Abstract;
                                break;
                            case "private":
                                result |= TypeAttributes.NestedPrivate;
                                break;
                            case "protected":
                                result |= TypeAttributes.NestedFamily;
                                break;
                        }
                    }
                }
            }
            return result;
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "WIP.")]
        protected virtual MemberAttributes ConvertMemberAttributes(Node node)
        {
            // Starts at zero so that an absence of recognized modifiers can be detected. Modifiers
            // found in separate SyntaxList children are combined, so `private` and `static` give
            // Private | Static.
            MemberAttributes result = 0;

            if (node.Children != null)
            {
                foreach (Node n in node.Children)
                {
                    if (n.Kind == SyntaxKind.SyntaxList)
                    {
                        switch (n.Text)
                        {
                            case "public":
                                result |= MemberAttributes.Public;
                                break;
                            case "static":
                                result |= MemberAttributes.Static;
                                break;
                            case "abstract":
                                result |= MemberAttributes.Abstract;
                                break;
                            case "private":
                                result |= MemberAttributes.Private;
                                break;
                            case "protected":
                                result |= MemberAttributes.Family;
                                break;
                        }
                    }
                }
            }

            // A member without a known modifier defaults to Public.
            if (result == 0)
                result = MemberAttributes.Public;

            return result;
        }

        /// <summary>
        /// Resolves through the loader of the last parsed file. A null node gives a null symbol.
        /// </summary>
        protected Symbol GetSymbol(Node node)
        {
            if (node == null)
                return null;
            return symbolLoader.GetSymbolAtLocation(node);
        }

        /// <summary>
        /// True when the node resolves to a class, enum, interface or module symbol. Nodes without
        /// a symbol give false.
        /// </summary>
        protected virtual bool IsNamedType(Node node)
        {
            Symbol symbol = GetSymbol(node);

            if (symbol == null)
                return false;

            SymbolFlags flags = symbol.Flags;
            return (flags & SymbolFlags.Class) != 0 || 
                (flags & SymbolFlags.Enum) != 0 || 
                (flags & SymbolFlags.Interface) != 0 || 
                (flags & SymbolFlags.Module) != 0;
        }

        protected virtual bool IsSuper(Node node)
        {
            // Both `super` and `clrSuper` are treated as the base reference.
            return node != null && (node.Text == "super" || node.Text == "clrSuper");
        }

        protected virtual bool IsEvent(Node node)
        {
            // A member named `connect` marks the expression before it as an event.
            return node != null && node.Text == "connect";
        }

        /// <summary>
        /// Checks only the first direct property-access child of the call. `a.Click.connect(h)`
        /// qualifies, but a call whose callee is a bare identifier does not.
        /// </summary>
        protected virtual bool IsEventAssignment(Node node)
        {
            var funcExprNode = node.FindNode(SyntaxKind.PropertyAccessExpression, false);
            if(funcExprNode != null)
            {
                var nameNode = funcExprNode.FindMemberName();
                return IsEvent(nameNode);
            }
            return false;
        }

        protected string RemoveTypeOf(string text)
		{
			// Only the first occurrence of `typeof` is removed, and surrounding whitespace is
			// trimmed afterwards.
			int i = text.IndexOf("typeof");
			if (i >= 0)
			{
				text = text.Remove(i, "typeof".Length);
			}
			return text.Trim();
		}

		protected string RemoveQuotes(string expression)
		{
			// Strips a matching pair of single or double quotes and unescapes the content, so
			// `"a\tb"` yields a real tab. Text shorter than two characters, or with mismatched
			// quotes, is returned unchanged.
			if (expression.Length >= 2 &&
				(expression[0] == '"' || expression[0] == '\'') && expression[expression.Length - 1] == expression[0])
			{
				return Regex.Unescape(expression.Substring(1, expression.Length - 2));
			}
			return expression;
		}

        /// <summary>
        /// Disposes any previous loader before building the new one. Referenced assemblies, when
        /// present, are added to the project's host configuration under `core` on every call. The
        /// project is used as the type-definitions locator, so the cast throws InvalidCastException
        /// for a project that does not implement ITypeDefinitionsLocator.
        /// </summary>
        protected void CreateSymbolLoader(string fileName, string code)
        {
            if(symbolLoader != null)
            {
                symbolLoader.Dispose();
                symbolLoader = null;
            }

            var tsProject = project ?? TypeScriptProject.DefaultProject;
            if (ReferencedAssemblies != null &&
                ReferencedAssemblies.AssemblyNames.Count() > 0)
            {
                tsProject.HostItemsConfiguration.AddAssemblies("core",
                    ReferencedAssemblies.AssemblyNames.ToArray(), HostItemOptions.GlobalAndContextualNaming);
            }
            // The configuration is passed as a lambda, so the loader reads the project's current
            // host configuration each time it calls it, including the assemblies added just above.
            symbolLoader = new SymbolLoader(fileName, code, 
                (ITypeDefinitionsLocator)tsProject, () => { return tsProject.HostItemsConfiguration; });
        }
        #endregion
    }
}

using System.Collections.Generic;
using System.CodeDom;
using Veldevik.Common.TypeScript.Types;
using Veldevik.FormDesigner.WinForms;
using System;
using Veldevik.Common.TypeScript;
using Veldevik.Common.TypeScript.Compiler;
using System.Reflection;
using System.Linq;
using Veldevik.Common.TypeScript.HostObjects;
using System.Collections;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Veldevik.FormDesigner.TypeScript
{
    internal partial class TypeScriptParser : WinForms.Parser
    {
        /// <summary>
        /// May be null; CreateSymbolLoader then uses TypeScriptProject.DefaultProject instead.
        /// </summary>
        private Common.TypeScript.ITypeScriptProject project;
        /// <summary>
        /// Created by CreateSymbolLoader and replaced on every GetSyntaxTree call. ParseCode's
        /// diagnostics and every GetSymbol lookup read it, so they refer to the file parsed last.
        /// </summary>
        private SymbolLoader symbolLoader;

        /// <summary>
        /// GetDesignedClassName passes null for both assembly arguments. The null third argument to
        /// the base constructor is fixed here for every instance.
        /// </summary>
        public TypeScriptParser(
            DesignerReferencedAssemblies referencedAssemblies,
            IEnumerable<DesignerAssemblyResources> assemblyResources,
            ITypeScriptProject project)
            : base(referencedAssemblies, assemblyResources, null)
        {
            // Kept for CreateSymbolLoader, which runs later on each GetSyntaxTree call.
            this.project = project;
        }

        /// <summary>
        /// Set by ParseCode to the designer file path it was given.
        /// </summary>
        public string DesignerCodeFilePath { get; set; }

        /// <summary>
        /// Parses the user code in a temporary project and returns the text of the name node of the
        /// first class declaration found. A QualifiedName node is accepted as well as an
        /// Identifier. An empty string is returned when the file has no class, or the class has no
        /// such name node.
        /// </summary>
        public static string GetDesignedClassName(string userCode, string userCodeFilePath)
        {
            using (var project = new TypeScriptProject())
            {
                // The parser owns no disposable state until GetSyntaxTree creates its symbol
                // loader.
                TypeScriptParser parser = new TypeScriptParser(null, null, project);
                try
                {
                    // Creates the parser's symbol loader as a side effect; the finally block below
                    // disposes it.
                    Node sourceFile = parser.GetSyntaxTree(userCodeFilePath, userCode);
                    // The true argument is also passed by the other class lookups here; the first
                    // class found decides the result.
                    Node classDeclaration = sourceFile.FindNode(SyntaxKind.ClassDeclaration, true);
                    if (classDeclaration != null)
                    {
                        Node classDeclarationName = classDeclaration.FindNode(new SyntaxKind[]
                        {
                            SyntaxKind.QualifiedName,
                            SyntaxKind.Identifier
                        }, true);
                        if (classDeclarationName != null)
                            return classDeclarationName.Text;
                    }
                }
                finally
                {
                    // Runs inside the using block, so the loader is disposed before the project it
                    // was built from. The null check covers a GetSyntaxTree that threw before a
                    // loader existed.
                    parser.symbolLoader?.Dispose();
                }
            }

            // Reached when no class declaration or no name node is found.
            return string.Empty;
        }

        /// <summary>
        /// Builds the compile unit from the designer code alone.
        /// </summary>
        public override System.CodeDom.CodeCompileUnit ParseCode(string userCode, string designerCode,
            string userCodeFilePath, string designerCodeFilePath)
        {
            // Must come first: it rebuilds the symbol loader that the diagnostics call and all
            // later symbol lookups read.
            Node sourceFile = GetSyntaxTree(designerCodeFilePath, designerCode);
            DesignerCodeFilePath = designerCodeFilePath;
            // Throws before any CodeDom is built, so a designer file with located errors yields no
            // partial unit.
            VerifyDiagnostics(symbolLoader.GetDiagnostics(designerCodeFilePath));

            if (sourceFile != null)
            {
                // BeginParse and EndParse from the base bracket the walk. CompilationUnit is
                // replaced on each call, so nothing carries over from an earlier parse.
                BeginParse();
                CompilationUnit = new System.CodeDom.CodeCompileUnit();
                ProcessNode(sourceFile);
                EndParse();

                return CompilationUnit;
            }

            // Null when the loader returns no tree for the designer path.
            return null;
        }

        protected void VerifyDiagnostics(IEnumerable<Diagnostic> diagnostics)
        {
            var sourceDiagnostics = diagnostics.Where((x) =>
                x.Category == DiagnosticCategory.Error &&
                x.LineIndex != null);

            // The Where query is lazy, so Any and Select each enumerate the diagnostics.
            if (sourceDiagnostics.Any())
            {
                throw new DesignerLoadingCompilerErrorsException(
                    sourceDiagnostics.Select((x) =>
                        new DesignerCompilerError(x.FilePath, x.LineIndex.Value + 1, x.ColumnIndex ?? 1, x.Message)));
            }
        }

        /// <summary>
        /// Virtual so a subclass can supply the tree. Each call disposes and rebuilds the symbol
        /// loader, so symbols from an earlier file are gone afterwards.
        /// </summary>
        protected virtual Node GetSyntaxTree(string fileName, string code)
        {
            CreateSymbolLoader(fileName, code);

            return symbolLoader.GetSyntaxTree(fileName);
        }

        /// <summary>
        /// Dispatches on node kind and ignores null. Declarations go to their builders. Expression
        /// statements have their children handled as statements. Variable statements go to
        /// ProcessStatement, which appends them itself. Blocks and all other kinds, such as the
        /// source file root, recurse into their children.
        /// </summary>
        protected virtual void ProcessNode(Node node)
        {
            if (node == null)
                return;

            switch (node.Kind)
            {
                case SyntaxKind.PropertyDeclaration:
                    ProcessPropertyDeclaration(node);
                    return;
                case SyntaxKind.MethodDeclaration:
                    ProcessMethodDeclaration(node);
                    return;
                case SyntaxKind.Constructor:
                    ProcessMethodDeclaration(node);
                    return;
                case SyntaxKind.ClassDeclaration:
                    // ProcessTypeDeclaration handles class declarations, including any recursion
                    // into the class members.
                    ProcessTypeDeclaration(node);
                    return;
                case SyntaxKind.ExpressionStatement:
                    // Handles the children of the statement, for example the call or binary
                    // expression inside it, rather than the statement node itself.
                    ProcessStatements(node);
                    return;
                case SyntaxKind.VariableStatement:
                    // The out value is discarded because ProcessStatement has already added the
                    // statement to CurrentStatement.
                    CodeStatement codeStatement;
                    ProcessStatement(node, out codeStatement);
                    return;
                    
                case SyntaxKind.Block:
                    foreach (var child in node.Children)
                    {
                        ProcessNode(child);
                    }
                    return;
                default:
                    break;
            }

            // Reached for kinds not handled above.
            foreach (var child in node.Children)
            {
                ProcessNode(child);
            }
        }

        /// <summary>
        /// Turns a property declaration into a CodeMemberField, not a CodeMemberProperty. Both the
        /// name and the type text must be non-empty, or it returns false. It returns true even when
        /// CurrentObject is not a type declaration, in which case the field is built but attached
        /// nowhere.
        /// </summary>
        protected virtual bool ProcessPropertyDeclaration(Node node)
        {
            if (node != null)
            {
                var name = node.GetName();
                var type = node.GetTypeName();
                if (!string.IsNullOrEmpty(name) &&
                    !string.IsNullOrEmpty(type))
                {
                    // The type text is used verbatim as the field type name.
                    var field = new CodeMemberField(type, name);
                    field.Attributes = ConvertMemberAttributes(node);
                    var typeDeclaration = CurrentObject as CodeTypeDeclaration;
                    if (typeDeclaration != null)
                        typeDeclaration.Members.Add(field);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds a CodeConstructor for constructor nodes and a CodeMemberMethod for everything
        /// else, then collects the body. The method's statement collection is pushed so that
        /// statements reached while its children are walked land in it. The pop sits in finally, so
        /// a throwing child cannot leave the stack pointing into this method.
        /// </summary>
        protected virtual void ProcessMethodDeclaration(Node node)
        {
            if (node != null)
            {
                var name = node.GetName();
                CodeMemberMethod method = node.Kind == SyntaxKind.Constructor ?
                    (CodeMemberMethod)new System.CodeDom.CodeConstructor()
                    :
                    new System.CodeDom.CodeMemberMethod();
                method.Attributes = ConvertMemberAttributes(node);
                StatementsPush(method.Statements);
                try
                {
                    // Constructors get no name; CodeConstructor stands for the constructor on its
                    // own.
                    if (node.Kind != SyntaxKind.Constructor)
                        method.Name = name;

                    CodeTypeReference type = null;
                    // When neither a TypeReference nor a VoidKeyword node is found, ReturnType
                    // keeps the CodeMemberMethod default, which is void.
                    if (ProcessTypeReference(ref type, node.FindNode(new SyntaxKind[]
                        {
                            SyntaxKind.TypeReference,
                            SyntaxKind.VoidKeyword
                        }, false)))
                        method.ReturnType = type;

                    // Only Parameter children are passed to ProcessMethodParameter; other nodes in
                    // the list are skipped.
                    var paramList = node.FindParamList();
                    if (paramList != null)
                    {
                        foreach (var param in paramList.Children)
                        {
                            if (param.Kind == SyntaxKind.Parameter)
                                ProcessMethodParameter(method, param);
                        }
                    }

                    // Every child is walked, so the body Block reaches ProcessNode and its
                    // statements go into the pushed collection.
                    foreach (var child in node.Children)
                    {
                        ProcessNode(child);
                    }
                }
                finally
                {
                    StatementsPop();
                }

                // Added after the pop so the enclosing type, not the method body, is current. If
                // CurrentObject is not a type declaration, the method is dropped.
                var typeDeclaration = CurrentObject as CodeTypeDeclaration;
                if (typeDeclaration != null)
                    typeDeclaration.Members.Add(method);
            }
        }

        /// <summary>
        /// Passes each child to ProcessStatement. Children of kinds ProcessStatement does not
        /// handle are skipped without recursion.
        /// </summary>
        protected virtual void ProcessStatements(Node node)
        {
            if (node.Children != null)
            {
                CodeStatement codeStatement;
                foreach (var child in node.Children)
                {
                    ProcessStatement(child, out codeStatement);
                }
            }
        }

        /// <summary>
        /// Converts one statement node and appends it to CurrentStatement when that is set. It also
        /// returns the statement through the out parameter. It returns false, with a null
        /// statement, for null input, for a variable statement without a declaration, and for any
        /// unhandled kind.
        /// </summary>
        protected virtual bool ProcessStatement(Node node, out CodeStatement statement)
        {
            statement = null;
            if (node == null)
                return false;

            switch (node.Kind)
            {
                case SyntaxKind.Block:
                    ProcessStatements(node);
                    return true;
                case SyntaxKind.CallExpression:
                    {
                        // A call on a member named connect, such as this.button1.click.connect(()
                        // => this.onClick()), becomes an event attachment rather than a method
                        // call.
                        if (IsEventAssignment(node))
                        {
                            var attachEventStatement = new CodeAttachEventStatement();

                            CodeExpression eventExpression;
                            if (ProcessExpression(out eventExpression, node.Children.Count > 0 ?
                                node.Children.ElementAt(0) : null))
                            {
                                // Relies on the connect handling in the PropertyAccessExpression
                                // branch of ProcessExpression. For this.button1.click.connect,
                                // that branch yields an event reference to click on this.button1.
                                attachEventStatement.Event = (CodeEventReferenceExpression)eventExpression;
                            }

                            // Only a first argument that is an arrow function is handled. The
                            // first call found inside it names the handler, so () =>
                            // this.onClick() gives new System.EventHandler(this.onClick). With any
                            // other argument, Listener stays unset.
                            var argumentList = node.FindNode(SyntaxKind.SyntaxList, false);
                            if (argumentList != null && argumentList.Children.Count > 0 &&
                                argumentList.Children.ElementAt(0).Kind == SyntaxKind.ArrowFunction)
                            {
                                var handlerCall = argumentList.FindNode(SyntaxKind.CallExpression, true);
                                var handlerCreateExpression = new CodeObjectCreateExpression();
                                handlerCreateExpression.CreateType = new CodeTypeReference("System.EventHandler");
                                var handler = handlerCall?.FindNode(new SyntaxKind[]
                                {
                                    SyntaxKind.PropertyAccessExpression,
                                    SyntaxKind.Identifier
                                }, false);

                                CodeExpression handlerExpression;
                                if (handler != null && ProcessExpression(out handlerExpression, handler))
                                {
                                    handlerCreateExpression.Parameters.Add(handlerExpression);
                                }

                                attachEventStatement.Listener = handlerCreateExpression;
                            }

                            if (CurrentStatement != null)
                                CurrentStatement.Add(attachEventStatement);

                            statement = attachEventStatement;

                            return true;
                        }

                        // Any other call becomes an expression statement around the converted
                        // invocation.
                        CodeExpression expression;
                        ProcessExpression(out expression, node);
                        statement = new CodeExpressionStatement(expression);
                        if (CurrentStatement != null)
                            CurrentStatement.Add(statement);

                        return true;
                    }
                // The name comes from the first VariableDeclaration found, and the type from the
                // first TypeReference or ObjectKeyword node. Only a new expression is taken as the
                // initializer; other initializer forms leave InitExpression unset.
                case SyntaxKind.VariableStatement:
                    var declaration = node.FindNode(
                        SyntaxKind.VariableDeclaration, true);
                    if (declaration != null)
                    {
                        string name = declaration.GetName();

                        CodeTypeReference typeReference = null;
                        ProcessTypeReference(ref typeReference, node.FindNode(new SyntaxKind[]
                        {
                            SyntaxKind.TypeReference,
                            SyntaxKind.ObjectKeyword
                        }, true));

                        var variableDeclaration = new CodeVariableDeclarationStatement(
                            typeReference, name);

                        CodeExpression initExpression;
                        if (ProcessExpression(out initExpression, node.FindNode(
                            SyntaxKind.NewExpression, true)))
                        {
                            variableDeclaration.InitExpression = initExpression;
                        }

                        if (CurrentStatement != null)
                            CurrentStatement.Add(variableDeclaration);

                        statement = variableDeclaration;

                        return true;
                    }
                    // Without a declaration, control falls out of the switch and returns false.
                    break;
                case SyntaxKind.BinaryExpression:
                    {
                        // Child 0 is read as the left operand and child 2 as the right, with the
                        // operator between them.
                        var expressionList = node.FindNode(new SyntaxKind[]
                        {
                                SyntaxKind.FirstAssignment,
                                SyntaxKind.PlusEqualsToken
                        }, true);

                        if (expressionList != null && expressionList.Kind == SyntaxKind.PlusEqualsToken)
                        {
                            // For a += statement the member on the left becomes the event and the
                            // right side the listener.
                            var codeBinaryStatement = new CodeAttachEventStatement();

                            // The left side must be a property access such as this.button1.Click.
                            // Its first child, this.button1, becomes the event target and its
                            // member name, Click, becomes the event name. If the left side is not
                            // a property access, Event stays unset.
                            var eventNode = node.Children.Count > 0 ? node.Children.ElementAt(0) : null;
                            CodeExpression eventTarget;
                            if (eventNode != null && eventNode.Kind == SyntaxKind.PropertyAccessExpression &&
                                ProcessExpression(out eventTarget, eventNode.Children.Count > 0 ?
                                    eventNode.Children.ElementAt(0) : null))
                            {
                                codeBinaryStatement.Event = new CodeEventReferenceExpression(eventTarget,
                                    eventNode.FindMemberName()?.Text ?? string.Empty);
                            }

                            CodeExpression expression;

                            if (ProcessExpression(out expression, node.Children.Count > 2 ?
                                node.Children.ElementAt(2) : null))
                            {
                                codeBinaryStatement.Listener = expression;
                            }

                            if (CurrentStatement != null)
                                CurrentStatement.Add(codeBinaryStatement);

                            statement = codeBinaryStatement;

                            return true;
                        }
                        else
                        {
                            // Every binary expression without a += token, whatever its operator,
                            // is emitted as an assignment of child 2 to child 0. A side that fails
                            // to convert stays unset.
                            var codeBinaryStatement = new CodeAssignStatement();

                            CodeExpression left;
                            if (ProcessExpression(out left, node.Children.Count > 0 ?
                                node.Children.ElementAt(0) : null))
                            {
                                codeBinaryStatement.Left = left;
                            }

                            CodeExpression right;
                            if (ProcessExpression(out right, node.Children.Count > 2 ?
                                node.Children.ElementAt(2) : null))
                            {
                                codeBinaryStatement.Right = right;
                            }

                            if (CurrentStatement != null)
                                CurrentStatement.Add(codeBinaryStatement);

                            statement = codeBinaryStatement;

                            return true;
                        }
                    }
                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// Overload for type positions; the compiler picks it by the out parameter type. The node
        /// text is used verbatim as BaseType, so a property access written as System.Drawing.Size
        /// gives the type name System.Drawing.Size. Other kinds return false.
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
                    {
                        dest = new CodeTypeReference();
                        dest.BaseType = expr.Text;
                        break;
                    }
                default:
                    break;
            }

            return dest != null;
        }

        /// <summary>
        /// Accepts only void, object and type reference nodes and copies their text into a new
        /// reference. Otherwise it returns false and leaves dest as it was, which is why dest is
        /// passed by ref.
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
                    {
                        dest = new CodeTypeReference();
                        dest.BaseType = node.Text;
                        return true;
                    }
                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// Rewrites host.toByte(x) as (byte)x and host.toObject(x) as (object)x. It applies only
        /// when the call target is a variable reference named host, which CreateReferenceExpression
        /// produces for symbols with a Variable flag. Other host methods stay plain invocations.
        /// </summary>
        protected bool TryDetectHostCastToPrimitiveType(
            CodeMethodInvokeExpression invokeExpression,
            out CodeCastExpression castExpression)
        {
            castExpression = null;

            var targetExpr = invokeExpression.Method.TargetObject;
            if (!(targetExpr is CodeVariableReferenceExpression) ||
                    ((CodeVariableReferenceExpression)targetExpr).VariableName != "host")
            {
                return false;
            }

            switch (invokeExpression.Method.MethodName)
            {
                case "toByte":
                    castExpression = new CodeCastExpression("byte",
                        invokeExpression.Parameters[0]);
                    return true;
                case "toObject":
                    castExpression = new CodeCastExpression("object",
                        invokeExpression.Parameters[0]);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Main expression converter. It returns true only when dest ends up set, and callers
        /// usually leave their target property unset on false. It reads symbols through
        /// symbolLoader, so it depends on GetSyntaxTree having run for the file.
        /// </summary>
        protected virtual bool ProcessExpression(out CodeExpression dest, Node expr)
        {
            dest = null;
            if (expr == null)
                return false;

            Node name;
            Node operand;
            string text = string.Empty;
            Node type;
            Node paramList;
            Node arrList;
            Symbol symbol = null;

            switch (expr.Kind)
            {
                case SyntaxKind.ParenthesizedExpression:
                    // Takes the second child as the inner expression, and the parentheses
                    // themselves produce no CodeDom node.
                    operand = expr.Children.Count > 1 ?
                        expr.Children.ElementAt(1) : null;
                    
                    ProcessExpression(out dest, operand);
                    break;
                // Turns x as T into a cast. When T is written Array<...> and x is an array
                // literal, TryDetectHostArray returns a typed array creation instead and the cast
                // is dropped.
                case SyntaxKind.AsExpression:
                    var castExpression = new CodeCastExpression();
                    var typeNode = expr.FindNode(SyntaxKind.TypeReference, false);
                    operand = expr.Children.Count > 0 ?
                        expr.Children.ElementAt(0) : null;

                    CodeTypeReference typeReference;
                    if (ProcessExpression(out typeReference, typeNode))
                    {
                        castExpression.TargetType = typeReference;
                    }

                    CodeExpression codeExpression;
                    if (ProcessExpression(out codeExpression, operand))
                    {
                        castExpression.Expression = codeExpression;
                    }

                    CodeArrayCreateExpression hostArrayExpression = TryDetectHostArray(castExpression);
                    if (hostArrayExpression != null)
                    {
                        dest = hostArrayExpression;
                    }
                    else
                    {
                        dest = castExpression;
                    }

                    break;
                case SyntaxKind.NullKeyword:
                    dest = new CodePrimitiveExpression();
                    ((CodePrimitiveExpression)dest).Value = null;
                    break;
                // The text is parsed as an invariant int, with a fallback to double. For example,
                // -5 gives int -5, 1.5 gives double 1.5, and 3000000000 overflows int and becomes
                // the double 3E+09. Text that neither parses, such as a negated identifier, makes
                // double.Parse throw FormatException.
                case SyntaxKind.NumericLiteral:
                case SyntaxKind.PrefixUnaryExpression:
                    dest = new CodePrimitiveExpression();
                    int num;
                    if (int.TryParse(expr.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out num))
                    {
                        ((CodePrimitiveExpression)dest).Value = num;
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
                    var typeOfExpression = new CodeTypeOfExpression();
                    // For text such as typeof Foo, the type name passed on is Foo.
                    typeOfExpression.Type = new CodeTypeReference(RemoveTypeOf(expr.Text));
                    dest = typeOfExpression;
                    break;
                case SyntaxKind.ThisKeyword:
                    dest = new CodeThisReferenceExpression();
                    break;
                case SyntaxKind.SuperKeyword:
                    dest = new CodeBaseReferenceExpression();
                    break;
                case SyntaxKind.Identifier:
                case SyntaxKind.QualifiedName:
                    // A bare name defaults to a this target, so an unresolved name x becomes the
                    // field reference this.x.
                    symbol = GetSymbol(expr);
                    text = expr.Text;
                    dest = CreateReferenceExpression(symbol, text, new CodeThisReferenceExpression());
                    break;
                case SyntaxKind.PropertyAccessExpression:
                    // A dotted name with no this inside, whose symbol is a class, enum, interface
                    // or module, becomes one type reference from its whole text. For
                    // Ns.Colors.Red, the target Ns.Colors can come out as a type reference while
                    // Red, an enum member, becomes a field on it.
                    if (expr.FindNode(SyntaxKind.ThisKeyword, true) == null && IsNamedType(expr))
                    {
                        dest = new CodeTypeReferenceExpression(expr.Text);
                        break;
                    }

                    var expression = expr.Children.Count > 0 ?
                        expr.Children.ElementAt(0) : null;

                    name = expr.FindMemberName();
                    // For a.b.click.connect, the member name moves back to click and the target to
                    // a.b, so the result refers to the event, not to connect.
                    var isEvent = IsEvent(name);
                    if (isEvent)
                    {
                        name = expression.FindMemberName();
                        expression = expression.Children.Count > 0 ?
                            expression.Children.ElementAt(0) : null;
                    }
                                        
                    CodeExpression targetExpression;
                    // The target is converted before the symbol lookup; a null target leaves
                    // targetExpression null.
                    ProcessExpression(out targetExpression, expression);
                    text = name != null ? name.Text : string.Empty;

                    // The symbol is looked up on the member name node, not on the whole access.
                    symbol = GetSymbol(name);
                    if (isEvent)
                    {
                        dest = new CodeEventReferenceExpression(targetExpression, text);
                    }
                    else if (IsSuper(name))
                    {
                        dest = new CodeBaseReferenceExpression();
                    }
                    else
                    {
                        dest = CreateReferenceExpression(symbol, text, targetExpression);
                    }

                    break;
                case SyntaxKind.NewExpression:
                    var createExpression = new CodeObjectCreateExpression();
                    // The type is the first property access or identifier node, and its text goes
                    // verbatim into CreateType through the type overload.
                    type = expr.FindNode(new SyntaxKind[] { SyntaxKind.PropertyAccessExpression,
                        SyntaxKind.Identifier }, false);
                    if (type != null)
                    {
                        if (ProcessExpression(out typeReference, type))
                        {
                            createExpression.CreateType = typeReference;
                        }
                    }

                    paramList = expr.FindArgumentList();
                    if (paramList != null)
                    {
                        foreach (var param in paramList.Children)
                        {
                            CodeExpression paramExpr;
                            // An argument that fails to convert is left out, so later arguments
                            // move up one position.
                            if (ProcessExpression(out paramExpr, param))
                            {
                                createExpression.Parameters.Add(paramExpr);
                            }
                        }
                    }

                    dest = createExpression;
                    break;
                case SyntaxKind.CallExpression:
                    var invokeExpression = new CodeMethodInvokeExpression();
                    // Arguments are converted before the callee so that the host cast check below
                    // sees them in Parameters.
                    paramList = expr.FindArgumentList();
                    if (paramList != null)
                    {
                        foreach (var param in paramList.Children)
                        {
                            CodeExpression paramExpr;
                            if (ProcessExpression(out paramExpr, param))
                            {
                                invokeExpression.Parameters.Add(paramExpr);
                            }
                        }
                    }

                    var callee = expr.FindNode(new SyntaxKind[] {
                        SyntaxKind.PropertyAccessExpression,
                        SyntaxKind.Identifier }, false);

                    if (callee != null)
                    {
                        switch (callee.Kind)
                        {
                            case SyntaxKind.Identifier:
                                {
                                    // A bare call foo() becomes this.foo().
                                    invokeExpression.Method.MethodName = callee.Text;
                                    invokeExpression.Method.TargetObject =
                                        new CodeThisReferenceExpression();
                                    break;
                                }
                            case SyntaxKind.PropertyAccessExpression:
                                {
                                    name = callee.FindMemberName();
                                    var methodName = name != null ? name.Text : string.Empty;
                                    invokeExpression.Method.MethodName = methodName;
                                    operand = callee.Children.Count > 0 ?
                                        callee.Children.ElementAt(0) : null;

                                    CodeExpression methodTarget;
                                    if (ProcessExpression(out methodTarget, operand))
                                    {
                                        invokeExpression.Method.TargetObject = methodTarget;
                                    }
                                    break;
                                }
                            default:
                                break;
                        }
                    }

                    CodeCastExpression hostCastExpression;
                    // Runs after target and arguments are set, because the check reads both.
                    if (TryDetectHostCastToPrimitiveType(invokeExpression, out hostCastExpression))
                    {
                        dest = hostCastExpression;
                    }
                    else
                    {
                        dest = invokeExpression;
                    }

                    break;
                case SyntaxKind.ArrayLiteralExpression:
                    // CreateType stays unset here; TryDetectHostArray sets it when the literal
                    // sits inside an as Array<...> expression.
                    var arrayCreateExpression = new CodeArrayCreateExpression();
                    arrList = expr.FindArrayList();
                    if (arrList != null)
                    {
                        foreach (var param in arrList.Children) //elements inside []
                        {
                            CodeExpression paramExpr;
                            if (ProcessExpression(out paramExpr, param))
                            {
                                arrayCreateExpression.Initializers.Add(paramExpr);
                            }
                        }
                    }

                    dest = arrayCreateExpression;
                    break;
                case SyntaxKind.BinaryExpression:
                    // Only the three-child form left, operator, right is converted; otherwise dest
                    // stays null and false is returned.
                    if (expr.Children != null && expr.Children.Count == 3)
                    {
                        var codeBinaryOperator = new CodeBinaryOperatorExpression();

                        CodeExpression left;
                        if (ProcessExpression(out left, expr.Children.ElementAt(0)))
                        {
                            codeBinaryOperator.Left = left;
                        }

                        CodeExpression right;
                        if (ProcessExpression(out right, expr.Children.ElementAt(2)))
                        {
                            codeBinaryOperator.Right = right;
                        }

                        // Throws for operator tokens GetOperatorType does not map.
                        codeBinaryOperator.Operator = GetOperatorType(expr.Children.ElementAt(1));
                        dest = codeBinaryOperator;
                    }
                    break;
                default:
                    {
                        break;
                    }
            }

            return dest != null;
        }

        /// <summary>
        /// Maps an operator token to its CodeDom operator. == maps to IdentityEquality, while ===
        /// maps to ValueEquality. Any token kind not listed throws an exception without a message.
        /// </summary>
        protected CodeBinaryOperatorType GetOperatorType(Node node)
        {
            switch (node.Kind)
            {
                case SyntaxKind.PlusToken:
                    return CodeBinaryOperatorType.Add;
                case SyntaxKind.MinusToken:
                    return CodeBinaryOperatorType.Subtract;
                case SyntaxKind.AsteriskToken:
                    return CodeBinaryOperatorType.Multiply;
                case SyntaxKind.SlashToken:
                    return CodeBinaryOperatorType.Divide;
                case SyntaxKind.PercentToken:
                    return CodeBinaryOperatorType.Modulus;
                case SyntaxKind.FirstAssignment:
                    return CodeBinaryOperatorType.Assign;
                case SyntaxKind.EqualsEqualsToken:
                    return CodeBinaryOperatorType.IdentityEquality;
                case SyntaxKind.ExclamationEqualsToken:
                    return CodeBinaryOperatorType.IdentityInequality;
                case SyntaxKind.EqualsEqualsEqualsToken:
                    return CodeBinaryOperatorType.ValueEquality;
                case SyntaxKind.AmpersandToken:
                    return CodeBinaryOperatorType.BitwiseAnd;
                case SyntaxKind.AmpersandAmpersandToken:
                    return CodeBinaryOperatorType.BooleanAnd;
                case SyntaxKind.BarToken:
                    return CodeBinaryOperatorType.BitwiseOr;
                case SyntaxKind.BarBarToken:
                    return CodeBinaryOperatorType.BooleanOr;
                case SyntaxKind.GreaterThanToken:
                    return CodeBinaryOperatorType.GreaterThan;
                case SyntaxKind.GreaterThanEqualsToken:
                    return CodeBinaryOperatorType.GreaterThanOrEqual;
                case SyntaxKind.LessThanToken:
                    return CodeBinaryOperatorType.LessThan;
                case SyntaxKind.LessThanEqualsToken:
                    return CodeBinaryOperatorType.LessThanOrEqual;
                default:
                    break;
            }

            throw new System.Exception();
        }

        /// <summary>
        /// Gets the element type from a target type written Array&lt;...&gt; and moves it onto the
        /// operand's array creation. It returns null when the type has another form or the operand
        /// is not an array creation, and the caller then keeps the cast.
        /// </summary>
        protected CodeArrayCreateExpression TryDetectHostArray(
            CodeCastExpression castExpression)
        {
            var arrayType = castExpression.TargetType.BaseType;
            if (!arrayType.StartsWith("Array<"))
            {
                return null;
            }

            // "Array<System.String>" gives the element type "System.String"; only the last '>' is
            // removed, so nested generics keep their own closing brackets.
            string elementType = arrayType.Substring("Array<".Length,
                arrayType.Length - "Array<".Length - 1);

            var expression = castExpression.Expression as CodeArrayCreateExpression;
            if (expression == null)
                return null;

            // Changes the array creation in place and returns it.
            expression.CreateType = new CodeTypeReference(elementType);
            return expression;
        }

        /// <summary>
        /// True when the symbol's parent has a non-empty escaped name equal to the name of the type
        /// declaration currently being built. False when CurrentObject is not a type declaration or
        /// the symbol has no parent.
        /// </summary>
        protected virtual bool IsFieldOfCurrentClass(Symbol symbol)
        {
            var typeDeclaration = CurrentObject as CodeTypeDeclaration;

            var symbolParent = symbol.Parent;
            string parentName = symbolParent != null ? symbolParent.EscapedName : null;

            return typeDeclaration != null &&
                !string.IsNullOrEmpty(parentName) &&
                typeDeclaration.Name == parentName;
        }

        protected virtual CodeExpression CreateReferenceExpression(Symbol symbol,
            string name, CodeExpression target)
        {
            if (symbol != null)
            {
                if (symbol.Flags.HasFlag(SymbolFlags.Property))
                {
                    var hasClrFieldDecorator = symbol.Declarations.Any((x) =>
                        x.Decorators.Any((d) => d.Text == "@clrField"));

                    if (hasClrFieldDecorator || IsFieldOfCurrentClass(symbol))
                    {
                        return new CodeFieldReferenceExpression(target, name);
                    }
                    else
                    {
                        return new CodePropertyReferenceExpression(target, name);
                    }
                }
                else if (symbol.Flags.HasFlag(SymbolFlags.Method))
                {
                    return new CodeMethodReferenceExpression(target, name);
                }
                else if ((symbol.Flags & SymbolFlags.Variable) != 0)
                {
                    return new CodeVariableReferenceExpression(name);
                }
                else if (symbol.Flags.HasFlag(SymbolFlags.EnumMember))
                {
                    return new CodeFieldReferenceExpression(target, name);
                }
                else
                {
                    throw new System.Exception();
                }
            }
            else
            {
                if (target is CodeThisReferenceExpression)
                {
                    return new CodeFieldReferenceExpression(target, name);
                }
                else
                {
                    return new CodePropertyReferenceExpression(target, name);
                }
            }
        }

        /// <summary>
        /// Starts from Public and ORs in a flag for each SyntaxList child whose whole text is
        /// public, abstract, private or protected. Children with other text add nothing.
        /// </summary>
        protected virtual TypeAttributes ConvertTypeAttribuges(Node node)
        {
            var attributes = TypeAttributes.Public;
            if (node.Children != null)
            {
                foreach (var child in node.Children)
                {
                    if (child.Kind == SyntaxKind.SyntaxList)
                    {
                        switch (child.Text)
                        {
                            case "public":
                                attributes |= TypeAttributes.Public;
                                break;
                            case "abstract":
                                attributes |= TypeAttributes.Abstract;
                                break;
                            case "private":
                                attributes |= TypeAttributes.NestedPrivate;
                                break;
                            case "protected":
                                attributes |= TypeAttributes.NestedFamily;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            return attributes;
        }

        /// <summary>
        /// Collects member modifiers from SyntaxList children whose whole text matches one keyword,
        /// so static and public can combine. For example, a private member gives Private.
        /// </summary>
        protected virtual MemberAttributes ConvertMemberAttributes(Node node)
        {
            var attributes = (MemberAttributes)0;
            if (node.Children != null)
            {
                foreach (var child in node.Children)
                {
                    if (child.Kind == SyntaxKind.SyntaxList)
                    {
                        switch (child.Text)
                        {
                            case "public":
                                attributes |= MemberAttributes.Public;
                                break;
                            case "static":
                                attributes |= MemberAttributes.Static;
                                break;
                            case "abstract":
                                attributes |= MemberAttributes.Abstract;
                                break;
                            case "private":
                                attributes |= MemberAttributes.Private;
                                break;
                            case "protected":
                                attributes |= MemberAttributes.Family;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            // A member with no recognised modifier is made public.
            if (attributes == (MemberAttributes)0)
            {
                attributes = MemberAttributes.Public;
            }

            return attributes;
        }

        /// <summary>
        /// Returns null for a null node without asking the loader; otherwise the loader in use must
        /// be the one built for the node's file.
        /// </summary>
        protected Symbol GetSymbol(Node node)
        {
            if (node == null)
                return null;

            return symbolLoader.GetSymbolAtLocation(node);
        }

        /// <summary>
        /// False when no symbol resolves. Enum and Module are tested with a bitwise AND, so any of
        /// their bits counts.
        /// </summary>
        protected virtual bool IsNamedType(Node node)
        {
            var symbol = GetSymbol(node);
            if (symbol == null)
                return false;
            var flags = symbol.Flags;
            return flags.HasFlag(SymbolFlags.Class) ||
                (flags & SymbolFlags.Enum) != 0 ||
                flags.HasFlag(SymbolFlags.Interface) ||
                (flags & SymbolFlags.Module) != 0;
        }

        /// <summary>
        /// Both spellings are treated as a base reference by ProcessExpression.
        /// </summary>
        protected virtual bool IsSuper(Node node)
        {
            return node != null && (node.Text == "super" ||
                node.Text == "clrSuper");
        }

        /// <summary>
        /// A member named connect marks an event; ProcessExpression and IsEventAssignment both
        /// depend on this name.
        /// </summary>
        protected virtual  bool IsEvent(Node node)
        {
            return node != null && node.Text == "connect";
        }

        /// <summary>
        /// Checks the first property access found in the call, which for a.click.connect(...) is
        /// the callee, and reports whether its member name is connect.
        /// </summary>
        protected virtual bool IsEventAssignment(Node node)
        {
            var propertyAccess = node.FindNode(SyntaxKind.PropertyAccessExpression, false);
            if (propertyAccess != null)
            {
                var memberName = propertyAccess.FindMemberName();
                return IsEvent(memberName);
            }

            return false;
        }

        /// <summary>
        /// Removes the first occurrence of typeof and trims, so typeof Foo gives Foo. Text without
        /// the keyword is only trimmed.
        /// </summary>
        protected string RemoveTypeOf(string text)
        {
            var index = text.IndexOf("typeof");
            if (index >= 0)
                text = text.Remove(index, "typeof".Length);

            return text.Trim();
        }

        /// <summary>
        /// Strips one pair of matching single or double quotes and then runs Regex.Unescape on the
        /// inside, so the literal 'a\tb' yields a, a tab, then b. Text that is not quoted that way
        /// is returned as is.
        /// </summary>
        protected string RemoveQuotes(string expression)
        {
            // A single quote character is shorter than two characters and is returned unchanged.
            if (expression.Length >= 2 &&
                (expression[0] == '"' || expression[0] == '\'') &&
                expression[expression.Length - 1] == expression[0])
            {
                return Regex.Unescape(expression.Substring(1, expression.Length - 2));
            }

            return expression;
        }

        /// <summary>
        /// Disposes any previous loader before building the next, so only one is alive per parser.
        /// When referenced assembly names exist, they are registered under core with member options
        /// on every call, before the loader is created.
        /// </summary>
        protected void CreateSymbolLoader(string fileName, string code)
        {
            if (symbolLoader != null)
            {
                symbolLoader.Dispose();
                symbolLoader = null;
            }

            // The local project shadows the field and holds the fallback chosen here.
            ITypeScriptProject project = this.project ?? TypeScriptProject.DefaultProject;

            if (this.ReferencedAssemblies != null &&
                    this.ReferencedAssemblies.AssemblyNames.Count() > 0)
            {
                project.HostItemsConfiguration.AddAssemblies(
                    "core",
                    this.ReferencedAssemblies.AssemblyNames,
                    HostItemOptions.Members,
                    null);
            }

            // The lambda captures the local project, so the loader reads its host configuration,
            // including the assemblies just added, whenever it asks for it.
            symbolLoader = new SymbolLoader(fileName, code, project,
                () => project.HostItemsConfiguration);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.CodeDom;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.VisualBasic;
using Microsoft.CodeAnalysis.VisualBasic.Syntax;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// Visual Basic specialization of RoslynParser: it supplies the parsing, the compilation
    /// options and the syntax-kind dispatch, while the base class holds the CodeDOM stacks,
    /// Imports, EventBindings and the resource trees.
    /// </summary>
    internal class VisualBasicParser : RoslynParser
    {
        /// <summary>
        /// Namespace names that GetSemanticModel turns into project-level global imports, so
        /// designer code can use short type names that only resolve through those imports.
        /// </summary>
        private DesignerImportedNamespaces importedNamespaces;

        /// <summary>
        /// Semantic model of the designer tree, set by GetSemanticModel. VisualBasicUtils falls
        /// back to names built from syntax when it is null, but the identifier and member-access
        /// branches of ProcessExpression call it directly and so need it set.
        /// </summary>
        private SemanticModel? model = null;

        /// <summary>
        /// Names of every WithEvents field declared in the designer tree, refilled by
        /// OnBeforeProcessSyntaxTree and read by CreateReferenceExpression; it starts empty so
        /// lookups before that call simply find nothing.
        /// </summary>
        private HashSet<string> withEventsFieldNames = new HashSet<string>();

        public VisualBasicParser(
            DesignerReferencedAssemblies referencedAssemblies,
            DesignerImportedNamespaces importedNamespaces,
            IEnumerable<DesignerAssemblyResources> assemblyResources,
            IDesignedComponentAssemblyProvider designedComponentAssembly)
            : base(referencedAssemblies, assemblyResources, designedComponentAssembly)
        {
            this.importedNamespaces = importedNamespaces;
        }

        /// <summary>
        /// Parses both sources and returns the designer tree, handing back the user tree through
        /// the out parameter. Only when withSemantic is true does it also build the compilation,
        /// which sets model, and copy the designer file's Imports into the base Imports collection.
        /// </summary>
        public override SyntaxTree GetSyntaxTree(
            string userCode,
            string designerCode,
            string userCodeFilePath,
            string designerCodeFilePath,
            out SyntaxTree userCodeSyntaxTree,
            bool withSemantic)
        {
            var designerSyntaxTree = GetSyntaxTree(
                designerCode,
                designerCodeFilePath,
                DesignCodeType.Designer);

            userCodeSyntaxTree = GetSyntaxTree(
                userCode,
                userCodeFilePath,
                DesignCodeType.User);

            // Resource trees only feed the compilation, so their types resolve; they are not
            // returned and are never walked for CodeDOM output.
            IEnumerable<SyntaxTree> assemblyResourceSyntaxTrees = GetAssemblyResourcesSyntaxTrees();

            if (withSemantic)
            {
                // The root is needed only for the Imports walker below; the user tree's Imports
                // statements are not collected.
                var designerSyntaxNode = designerSyntaxTree.GetRootAsync().Result;
                // GetSemanticModel already stores the model in the field; assigning its return
                // value here keeps the same instance.
                model = GetSemanticModel(userCodeSyntaxTree, designerSyntaxTree, assemblyResourceSyntaxTrees);

                UsingDeclarationWalker walker = new UsingDeclarationWalker();
                walker.Visit(designerSyntaxNode);
                // Each simple Imports clause of the designer file becomes one CodeNamespaceImport,
                // in source order; an empty list adds nothing.
                if (walker.UsingList.Count > 0)
                {
                    foreach (var item in walker.UsingList)
                    {
                        Imports.Add(new CodeNamespaceImport(item));
                    }
                }
            }

            return designerSyntaxTree;
        }

        /// <summary>
        /// Collects field declarations that carry the WithEvents modifier, searching the whole tree
        /// including structured trivia; FindAllWithEventsFields then flattens them into names.
        /// </summary>
        private class FieldDeclarationWalker : VisualBasicSyntaxWalker
        {
            private IList<FieldDeclarationSyntax> fields = new List<FieldDeclarationSyntax>();

            public FieldDeclarationWalker()
                : base(Microsoft.CodeAnalysis.SyntaxWalkerDepth.StructuredTrivia)
            {
            }

            public IEnumerable<FieldDeclarationSyntax> Fields { get { return fields; } }

            public override void VisitFieldDeclaration(FieldDeclarationSyntax node)
            {
                base.VisitFieldDeclaration(node);

                // For example, "Friend WithEvents Button1 As Button" is kept, while "Private
                // components As IContainer" is skipped because it has no WithEvents modifier.
                if (node.Modifiers.Any(SyntaxKind.WithEventsKeyword))
                    fields.Add(node);
            }
        }

        /// <summary>
        /// Collects declarative event wiring from Handles clauses on method statements, producing
        /// one EventBinding for each handled event.
        /// </summary>
        private class EventBindingsWalker : VisualBasicSyntaxWalker
        {
            private IList<EventBinding> bindings = new List<EventBinding>();

            public EventBindingsWalker()
                : base(Microsoft.CodeAnalysis.SyntaxWalkerDepth.Node)
            {
            }

            public IEnumerable<EventBinding> Bindings { get { return bindings; } }

            public override void VisitMethodStatement(MethodStatementSyntax node)
            {
                base.VisitMethodStatement(node);

                if (node.HandlesClause != null)
                {
                    // One method can handle several events, so each clause item yields its own
                    // binding. For "Sub OnClick(...) Handles Button1.Click, Button2.Click" the
                    // walker records two bindings, both with handler OnClick.
                    foreach (HandlesClauseItemSyntax handlesClause in node.HandlesClause.Events)
                    {
                        WithEventsEventContainerSyntax? container = handlesClause.EventContainer as WithEventsEventContainerSyntax;

                        // Only containers that name a WithEvents variable are bound. Containers
                        // written with a keyword such as Me or MyBase are a different syntax type,
                        // fail the cast and are skipped.
                        if (container != null)
                        {
                            bindings.Add(new EventBinding()
                            {
                                ComponentName = container.Identifier.Text,
                                EventName = handlesClause.EventMember.Identifier.Text,
                                HandlerName = node.Identifier.Text,
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gathers the parameters of every parameter list found under the node it visits, in visit
        /// order; ProcessMethodDeclaration runs it on a single method block to build that method's
        /// parameter list.
        /// </summary>
        private class MethodDeclarationWalker : VisualBasicSyntaxWalker
        {
            private IList<ParameterSyntax> parameters = new List<ParameterSyntax>();

            public MethodDeclarationWalker()
                : base(Microsoft.CodeAnalysis.SyntaxWalkerDepth.StructuredTrivia)
            {
            }

            public IList<ParameterSyntax> Parameters { get { return parameters; } }

            public override void VisitParameterList(ParameterListSyntax node)
            {
                base.VisitParameterList(node);

                foreach (ParameterSyntax parameter in node.Parameters)
                {
                    parameters.Add(parameter);
                }
            }
        }

        /// <summary>
        /// Folds Visual Basic modifier tokens into CodeDOM MemberAttributes. Only the access
        /// keywords and Overrides set bits, and every other token is ignored, so a member with no
        /// modifiers gets access bits of zero.
        /// </summary>
        protected virtual MemberAttributes ConvertMemberAttributes(SyntaxTokenList list, bool isType)
        {
            MemberAttributes result = 0;

            foreach (var item in list)
            {
                switch (item.Kind())
                {
                    case SyntaxKind.PublicKeyword:
                        result |= MemberAttributes.Public;
                        break;
                    case SyntaxKind.PrivateKeyword:
                        result |= MemberAttributes.Private;
                        break;
                    case SyntaxKind.ProtectedKeyword:
                        // Protected and Friend combine in either order. For "Protected Friend",
                        // Protected first sets Family; Friend then sees Family in the access mask,
                        // clears the mask and sets FamilyOrAssembly. "Friend Protected" reaches
                        // the same result through the mirrored branch.
                        result = (result & MemberAttributes.AccessMask) == MemberAttributes.Assembly
                            ? (result & ~MemberAttributes.AccessMask) | MemberAttributes.FamilyOrAssembly
                            : result | MemberAttributes.Family;
                        break;
                    case SyntaxKind.FriendKeyword:
                        result = (result & MemberAttributes.AccessMask) == MemberAttributes.Family
                            ? (result & ~MemberAttributes.AccessMask) | MemberAttributes.FamilyOrAssembly
                            : result | MemberAttributes.Assembly;
                        break;
                    case SyntaxKind.OverridesKeyword:
                        result |= MemberAttributes.Override;
                        break;
                    // These keywords carry no MemberAttributes meaning here: Partial is read
                    // separately by ProcessClassModifiers, and ParamArray and Property are
                    // dropped.
                    case SyntaxKind.ParamArrayKeyword:
                        break;
                    case SyntaxKind.PartialKeyword:
                        break;
                    case SyntaxKind.PropertyKeyword:
                        break;
                    default:
                        break;
                }
            }

            // The loop never sets Abstract or Overloaded, so every non-type member without
            // Overrides is marked Final, which is CodeDOM's non-virtual flag. Types skip this so
            // their attributes keep only access bits.
            if (!isType && (result & (MemberAttributes.Abstract | MemberAttributes.Override | MemberAttributes.Overloaded)) == 0)
            {
                result |= MemberAttributes.Final;
            }

            return result;
        }

        /// <summary>
        /// Picks the CodeDOM reference node from the kind of the resolved symbol; a local or
        /// parameter ignores target, and any other member is built on target.
        /// </summary>
        protected virtual CodeExpression CreateReferenceExpression(ISymbol? symbol, string name, CodeExpression target)
        {
            if (symbol != null)
            {
                switch (symbol.Kind)
                {
                    // A property whose name matches a WithEvents field in the designer tree is
                    // still emitted as a field reference, which keeps it consistent with the
                    // CodeMemberField that ProcessFieldDeclaration creates for that declaration.
                    case SymbolKind.Property:
                        if (this.withEventsFieldNames.Contains(name))
                            return new CodeFieldReferenceExpression(target, name);
                        else
                            return new CodePropertyReferenceExpression(target, name);
                    case SymbolKind.Field:
                        return new CodeFieldReferenceExpression(target, name);
                    case SymbolKind.Event:
                        return new CodeEventReferenceExpression(target, name);
                    case SymbolKind.Method:
                        return new CodeMethodReferenceExpression(target, name);
                    case SymbolKind.Local:
                        return new CodeVariableReferenceExpression(name);
                    case SymbolKind.Parameter:
                        return new CodeArgumentReferenceExpression(name);
                    // Unknown symbol kinds, and names the model could not resolve (null symbol),
                    // default to a field reference on the target.
                    default:
                        return new CodeFieldReferenceExpression(target, name);
                }
            }
            else
            {
                return new CodeFieldReferenceExpression(target, name);
            }
        }

        /// <summary>
        /// Overridable hook for mapping a type keyword to a CLR name; by default FormatTypeImpl
        /// does the mapping.
        /// </summary>
        protected virtual string FormatType(string type)
        {
            return FormatTypeImpl(type);
        }

        /// <summary>
        /// Maps a Visual Basic operator token to a CodeDOM binary operator. Both And and AndAlso
        /// give BitwiseAnd, &amp; gives Add, and &lt;&gt; gives IdentityInequality. Any token not
        /// listed, OrElse among them, throws.
        /// </summary>
        protected CodeBinaryOperatorType GetOperatorType(SyntaxToken token)
        {
            switch (token.Kind())
            {
                case SyntaxKind.AndKeyword:
                case SyntaxKind.AndAlsoKeyword:
                    return CodeBinaryOperatorType.BitwiseAnd;
                case SyntaxKind.OrKeyword:
                    return CodeBinaryOperatorType.BitwiseOr;
                case SyntaxKind.AmpersandToken:
                    return CodeBinaryOperatorType.Add;
                // Not is given ValueEquality because the NotExpression branch of ProcessExpression
                // pairs it with a literal false, so "Not x" becomes "x == false".
                case SyntaxKind.NotKeyword:
                    return CodeBinaryOperatorType.ValueEquality;
                case SyntaxKind.IsNotKeyword:
                    return CodeBinaryOperatorType.IdentityInequality;
                case SyntaxKind.IsKeyword:
                    return CodeBinaryOperatorType.IdentityEquality;
                case SyntaxKind.EqualsToken:
                    return CodeBinaryOperatorType.ValueEquality;
                case SyntaxKind.LessThanGreaterThanToken:
                    return CodeBinaryOperatorType.IdentityInequality;
                case SyntaxKind.GreaterThanEqualsToken:
                    return CodeBinaryOperatorType.GreaterThanOrEqual;
                case SyntaxKind.GreaterThanToken:
                    return CodeBinaryOperatorType.GreaterThan;
                case SyntaxKind.LessThanEqualsToken:
                    return CodeBinaryOperatorType.LessThanOrEqual;
                case SyntaxKind.LessThanToken:
                    return CodeBinaryOperatorType.LessThan;
                default:
                    throw new Exception();
            }
        }

        /// <summary>
        /// Compiles the user tree, the designer tree and the resource trees as a library with
        /// Option Strict Off, the configured global imports and the preprocessor symbols below,
        /// then returns the designer tree's semantic model.
        /// </summary>
        protected virtual SemanticModel GetSemanticModel(
            SyntaxTree userSyntaxTree,
            SyntaxTree designerSyntaxTree,
            IEnumerable<SyntaxTree> assemblyResourcesSyntaxTrees)
        {
            var compilation = VisualBasicCompilation.Create(
               "DummyCompilation",
               syntaxTrees: new[] { userSyntaxTree, designerSyntaxTree }.Concat(assemblyResourcesSyntaxTrees),
               references: GetReferences(),
               options: new VisualBasicCompilationOptions(
                      OutputKind.DynamicallyLinkedLibrary,
                      scriptClassName: "Script",
                      globalImports: GetGlobalImports(importedNamespaces.Namespaces),
                      rootNamespace: null,
                      optionStrict: OptionStrict.Off,
                      parseOptions: VisualBasicParseOptions.Default.WithPreprocessorSymbols(GetPreprocessorSymbols())));

            // All diagnostics are computed, but VerifyDiagnostics throws only for errors located
            // in the designer file; errors in user code or resources do not stop loading.
            var diagnostics = compilation.GetDiagnostics();

            VerifyDiagnostics(diagnostics, new HashSet<string> { designerSyntaxTree.FilePath });

            // The false argument asks for a model that respects accessibility, and the result is
            // cached in the field for ProcessExpression and VisualBasicUtils.
            model = compilation.GetSemanticModel(designerSyntaxTree, false);

            return model;
        }

        /// <summary>
        /// Parses one source with DEBUG defined, plus the predefined symbols Roslyn adds for a
        /// WindowsApplication output kind; diagnostics from parsing the "DEBUG" symbol string are
        /// discarded. codeType does not change how the text is parsed.
        /// </summary>
        protected override SyntaxTree GetSyntaxTree(string code, string filePath, DesignCodeType codeType)
        {
            return VisualBasicSyntaxTree.ParseText(
                code,
                new VisualBasicParseOptions(
                    preprocessorSymbols: Microsoft.CodeAnalysis.VisualBasic.PredefinedPreprocessorSymbols.AddPredefinedPreprocessorSymbols(
                        OutputKind.WindowsApplication,
                        VisualBasicCommandLineParser.ParseConditionalCompilationSymbols("DEBUG", out _))),
                filePath,
                System.Text.Encoding.UTF8);
        }

        /// <summary>
        /// CreateReferenceExpression reads withEventsFieldNames, so this has to run before any
        /// expression is converted. WithEvents names come from the designer tree and Handles
        /// bindings from the user tree, where event handlers are usually written.
        /// </summary>
        protected override void OnBeforeProcessSyntaxTree(SyntaxTree designerSyntaxTree, SyntaxTree userCodeSyntaxTree)
        {
            withEventsFieldNames = FindAllWithEventsFields(designerSyntaxTree);
            base.EventBindings = FindDeclarativeEventBindings(userCodeSyntaxTree);
        }

        /// <summary>
        /// Prefixes every namespace declaration in a resource tree with the assembly root
        /// namespace, keeping the tree's parse options, so the resource types live where the
        /// compiled project puts them.
        /// </summary>
        protected override SyntaxTree PostprocessAssemblyResourcesSyntaxTree(SyntaxTree tree, DesignerAssemblyResources resources)
        {
            var compilationUnitModifier = new NamespacePatcher(resources.AssemblyRootNamespace);

            return tree.WithRootAndOptions((CompilationUnitSyntax)compilationUnitModifier.Visit(tree.GetRoot()), tree.Options);
        }

        /// <summary>
        /// Only Partial is applied to the CodeTypeDeclaration here; access keywords are converted
        /// separately through ConvertMemberAttributes.
        /// </summary>
        protected virtual void ProcessClassModifiers(CodeTypeDeclaration type, ClassStatementSyntax node)
        {
            foreach (var item in node.Modifiers)
            {
                switch (item.Kind())
                {
                    case SyntaxKind.PartialKeyword:
                        type.IsPartial = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Builds a CodeTypeReference from type syntax. Simple and qualified names are resolved
        /// through the model, predefined keywords are mapped through FormatType, and any other
        /// syntax throws. It returns true whenever it does not throw.
        /// </summary>
        protected virtual bool ProcessExpression(out CodeTypeReference dest, ExpressionSyntax expr)
        {
            switch (expr.Kind())
            {
                case SyntaxKind.IdentifierName:
                case SyntaxKind.QualifiedName:
                    dest = new CodeTypeReference();
                    dest.BaseType = VisualBasicUtils.GetTypeName(
                        (TypeSyntax)expr, model);
                    break;
                // Arrays are reduced to their element type, so "Integer()" gives a reference to
                // System.Int32 with no array rank.
                case SyntaxKind.ArrayType:
                    ArrayTypeSyntax arrType = (ArrayTypeSyntax)expr;
                    return ProcessExpression(out dest, arrType.ElementType);
                case SyntaxKind.PredefinedType:
                    {
                        dest = new CodeTypeReference();
                        dest.BaseType = FormatType(((PredefinedTypeSyntax)expr).Keyword.Text);
                        break;
                    }
                default:
                    throw new Exception();
            }

            return true;
        }

        /// <summary>
        /// Turns an array rank specifier into an integer literal holding its rank count: 1 for "()"
        /// and 2 for "(,)".
        /// </summary>
        protected virtual bool ProcessExpression(out CodeExpression dest, ArrayRankSpecifierSyntax syntax)
        {
            dest = new CodePrimitiveExpression
            {
                Value = syntax.Rank
            };
            return true;
        }

        /// <summary>
        /// Converts one expression to CodeDOM, recursing into operands, targets and arguments.
        /// Every supported kind returns true and any other kind throws, so callers' "if
        /// (ProcessExpression(...))" tests only guard the assignment of the out value.
        /// </summary>
        protected virtual bool ProcessExpression(out CodeExpression dest, ExpressionSyntax expr)
        {
            // Starts null because the invocation branch uses a null dest to tell whether the ChrW
            // shortcut produced a literal.
            dest = null;

            switch (expr.Kind())
            {
                case SyntaxKind.ArrayCreationExpression:
                    {
                        ArrayCreationExpressionSyntax syntax = (ArrayCreationExpressionSyntax)expr;

                        dest = new CodeArrayCreateExpression();

                        if (ProcessExpression(out CodeTypeReference type, syntax.Type))
                        {
                            ((CodeArrayCreateExpression)dest).CreateType = type;
                        }

                        // Each rank specifier overwrites SizeExpression, so with several
                        // specifiers the last one's rank count is kept.
                        foreach (var spec in syntax.RankSpecifiers)
                        {
                            if (ProcessExpression(out var specExpr, spec))
                            {
                                ((CodeArrayCreateExpression)dest).SizeExpression = specExpr;
                            }
                        }

                        // The initializer elements are converted in order; an array creation
                        // without an initializer has nothing to add here.
                        foreach (var item in syntax.Initializer.Initializers)
                        {
                            if (ProcessExpression(out CodeExpression initializer, item))
                            {
                                ((CodeArrayCreateExpression)dest).Initializers.Add(initializer);
                            }
                        }
                        break;
                    }

                // "Not x" becomes a binary comparison "x == false", using the ValueEquality
                // operator from GetOperatorType and a literal false on the right.
                case SyntaxKind.NotExpression:
                    {
                        UnaryExpressionSyntax syntax = expr as UnaryExpressionSyntax;
                        CodeBinaryOperatorExpression result = new CodeBinaryOperatorExpression();

                        result.Operator = GetOperatorType(syntax.OperatorToken);

                        if (ProcessExpression(out CodeExpression operand, syntax.Operand))
                        {
                            result.Left = operand;
                        }

                        var right = new CodePrimitiveExpression();
                        right.Value = false;
                        result.Right = right;

                        dest = result;
                        break;
                    }

                // Binary operators keep their left and right operand order, each converted
                // recursively; the operator comes from GetOperatorType, so "a & b" becomes an Add
                // expression.
                case SyntaxKind.ConcatenateExpression:
                case SyntaxKind.EqualsExpression:
                case SyntaxKind.NotEqualsExpression:
                case SyntaxKind.IsExpression:
                case SyntaxKind.IsNotExpression:
                case SyntaxKind.OrExpression:
                case SyntaxKind.AndExpression:
                case SyntaxKind.AndAlsoExpression:
                    {
                        BinaryExpressionSyntax syntax = expr as BinaryExpressionSyntax;
                        CodeBinaryOperatorExpression result = new CodeBinaryOperatorExpression();

                        result.Operator = GetOperatorType(syntax.OperatorToken);

                        if (ProcessExpression(out CodeExpression left, syntax.Left))
                        {
                            result.Left = left;
                        }

                        if (ProcessExpression(out CodeExpression right, syntax.Right))
                        {
                            result.Right = right;
                        }

                        dest = result;
                        break;
                    }

                // The literal's value is the token's parsed value, such as a number, string,
                // character or Boolean, wrapped as a CodePrimitiveExpression.
                case SyntaxKind.CharacterLiteralExpression:
                case SyntaxKind.TrueLiteralExpression:
                case SyntaxKind.FalseLiteralExpression:
                case SyntaxKind.NumericLiteralExpression:
                case SyntaxKind.StringLiteralExpression:
                case SyntaxKind.NothingLiteralExpression:
                    {
                        var literal = expr as LiteralExpressionSyntax;

                        dest = new CodePrimitiveExpression();

                        if (literal != null)
                        {
                            (dest as CodePrimitiveExpression).Value = literal.Token.Value;
                        }
                        break;
                    }

                case SyntaxKind.MeExpression:
                    dest = new CodeThisReferenceExpression();
                    break;

                // A bare name that resolves to a type becomes a type reference expression; any
                // other name becomes a member, local or parameter reference on Me, as chosen by
                // CreateReferenceExpression.
                case SyntaxKind.IdentifierName:
                case SyntaxKind.QualifiedName:
                    {
                        var symbol = model.GetSymbolInfo(expr).Symbol;

                        if (symbol != null && symbol.Kind == SymbolKind.NamedType)
                            dest = new CodeTypeReferenceExpression(VisualBasicUtils.GetTypeName(expr, model));
                        else
                            dest = CreateReferenceExpression(symbol, VisualBasicUtils.GetIdentifierName(expr), new CodeThisReferenceExpression());

                        break;
                    }

                // When the whole dotted expression resolves to a type or namespace, such as
                // "System.Drawing.Color", it becomes one type reference expression and is not
                // broken into member accesses.
                case SyntaxKind.SimpleMemberAccessExpression:
                    {
                        MemberAccessExpressionSyntax syntax = expr as MemberAccessExpressionSyntax;
                        var symbol = model.GetSymbolInfo(syntax);

                        if (symbol.Symbol != null && (symbol.Symbol.Kind == SymbolKind.NamedType || symbol.Symbol.Kind == SymbolKind.Namespace))
                        {
                            dest = new CodeTypeReferenceExpression(VisualBasicUtils.GetTypeName(syntax, model));
                            break;
                        }

                        // Otherwise the left side is converted first and becomes the target, and
                        // only the right-hand name is resolved to decide between a field,
                        // property, event or method reference.
                        ProcessExpression(out CodeExpression target, syntax.Expression);

                        symbol = model.GetSymbolInfo(syntax.Name);

                        dest = CreateReferenceExpression(symbol.Symbol, VisualBasicUtils.GetIdentifierName(syntax.Name), target);

                        break;
                    }

                case SyntaxKind.MyBaseExpression:
                    dest = new CodeBaseReferenceExpression();
                    break;

                // Parentheses leave no trace in CodeDOM; the inner expression is converted in
                // their place.
                case SyntaxKind.ParenthesizedExpression:
                    ProcessExpression(out dest, (expr as ParenthesizedExpressionSyntax).Expression);
                    break;

                // "New T(args)" becomes an object creation expression with a resolved type and the
                // arguments in source order; without an argument list the parameters stay empty.
                case SyntaxKind.ObjectCreationExpression:
                    {
                        if (expr is ObjectCreationExpressionSyntax syntax)
                        {
                            var result = new CodeObjectCreateExpression();

                            if (ProcessExpression(out CodeTypeReference type, syntax.Type))
                            {
                                result.CreateType = type;
                            }

                            if (syntax.ArgumentList != null)
                            {
                                // Only ArgumentSyntax children become parameters; for each one
                                // GetExpression supplies the value expression.
                                foreach (var item in syntax.ArgumentList.ChildNodes())
                                {
                                    if (item is ArgumentSyntax)
                                    {
                                        if (ProcessExpression(out CodeExpression param, (item as ArgumentSyntax).GetExpression()))
                                        {
                                            result.Parameters.Add(param);
                                        }
                                    }
                                }
                            }

                            dest = result;
                        }
                    }
                    break;

                // CType(value, T) becomes a cast whose target type is resolved like any other type
                // syntax.
                case SyntaxKind.CTypeExpression:
                    {
                        if (expr is CTypeExpressionSyntax syntax)
                        {
                            var result = new CodeCastExpression();

                            if (ProcessExpression(out CodeTypeReference type, syntax.Type))
                            {
                                result.TargetType = type;
                            }

                            if (ProcessExpression(out CodeExpression param, syntax.Expression))
                            {
                                result.Expression = param;
                            }

                            dest = result;
                        }
                    }
                    break;

                // GetType(T) becomes a typeof expression.
                case SyntaxKind.GetTypeExpression:
                    {
                        if (expr is GetTypeExpressionSyntax syntax)
                        {
                            var result = new CodeTypeOfExpression();

                            if (ProcessExpression(out CodeTypeReference type, syntax.Type))
                                result.Type = type;

                            dest = result;
                        }
                    }
                    break;

                // Arguments are converted before the callee, so they are already in Parameters
                // when the ChrW check below inspects them.
                case SyntaxKind.InvocationExpression:
                    {
                        InvocationExpressionSyntax syntax = expr as InvocationExpressionSyntax;
                        var result = new CodeMethodInvokeExpression();

                        if (syntax.ArgumentList != null)
                        {
                            foreach (var item in syntax.ArgumentList.ChildNodes())
                            {
                                if (item is ArgumentSyntax)
                                {
                                    if (ProcessExpression(out CodeExpression param, (item as ArgumentSyntax).GetExpression()))
                                    {
                                        result.Parameters.Add(param);
                                    }
                                }
                            }
                        }

                        switch (syntax.Expression.Kind())
                        {
                            // An unqualified call such as "InitializeLayout()" is emitted as a
                            // method call on Me.
                            case SyntaxKind.IdentifierName:
                            case SyntaxKind.QualifiedName:
                                result.Method.MethodName = VisualBasicUtils.GetIdentifierName(syntax.Expression as TypeSyntax);
                                result.Method.TargetObject = new CodeThisReferenceExpression();
                                break;
                            case SyntaxKind.SimpleMemberAccessExpression:
                                var member = syntax.Expression as MemberAccessExpressionSyntax;
                                var methodName = VisualBasicUtils.GetIdentifierName(member.Name);
                                result.Method.MethodName = methodName;

                                if (ProcessExpression(out CodeExpression target, member.Expression))
                                {
                                    result.Method.TargetObject = target;
                                }

                                // The callee's full source text, trivia included, is matched
                                // against the ChrW path. A call written as
                                // Global.Microsoft.VisualBasic.ChrW(65) becomes the character
                                // literal 'A' and not a method call.
                                var possiblePrimitiveInvocationExpr = $"{member.Expression.ToFullString()}.{methodName}";
                                dest = GetCodePrimitiveExpression(result, possiblePrimitiveInvocationExpr);
                                break;
                        }

                        // Without a literal substitute, the invocation expression itself is the
                        // result.
                        if (dest == null)
                        {
                            dest = result;
                        }
                    }
                    break;

                // Kinds outside the list above, such as lambdas or OrElse, stop conversion with an
                // exception.
                default:
                    throw new Exception();
            }

            return true;
        }

        /// <summary>
        /// Converts a field declaration into one CodeMemberField per declared name and adds it to
        /// the type currently open; outside a type the fields are built and dropped.
        /// </summary>
        protected virtual void ProcessFieldDeclaration(SyntaxNode node)
        {
            var decl = (FieldDeclarationSyntax)node;

            if (decl is not null)
            {
                var attributes = ConvertMemberAttributes(
                    decl.Modifiers,
                    false);

                string type = string.Empty;

                // The type comes from the first declarator with an As clause and is resolved
                // through the model, then used for every name. In "Dim a, b As Button", both a and
                // b get the resolved Button type.
                foreach (var declarator in decl.Declarators)
                {
                    if (declarator.AsClause != null)
                    {
                        type = VisualBasicUtils.GetIdentifierName(
                            declarator.AsClause.Type(),
                            model);
                        break;
                    }
                }

                // The initializer is converted once per declarator, and that one CodeExpression
                // instance is shared by every name in it.
                foreach (var declarator in decl.Declarators)
                {
                    bool hasInitValue = false;
                    CodeExpression initExpression = null;
                    if (declarator.Initializer != null && ProcessExpression(out initExpression, declarator.Initializer.Value))
                    {
                        hasInitValue = true;
                    }

                    foreach (var name in declarator.Names)
                    {
                        var nameString = name.Identifier.Text;

                        CodeMemberField field = new CodeMemberField(type, nameString);
                        field.Attributes = attributes;
                        if (hasInitValue)
                        {
                            field.InitExpression = initExpression;
                        }

                        if (CurrentObject is CodeTypeDeclaration typeDeclaration)
                            typeDeclaration.Members.Add(field);
                    }
                }
            }
        }

        /// <summary>
        /// Converts a local Dim statement into variable declaration statements in the current
        /// statement list. The type name comes from syntax alone, without the model, so "Integer"
        /// maps to System.Int32 but other names stay as written.
        /// </summary>
        protected virtual void ProcessLocalVarDeclaration(SyntaxNode node)
        {
            var decl = (LocalDeclarationStatementSyntax)node;

            if (decl is not null)
            {
                string type = string.Empty;

                foreach (var declarator in decl.Declarators)
                {
                    if (declarator.AsClause != null)
                    {
                        type = VisualBasicUtils.GetIdentifierName(declarator.AsClause.Type());
                        break;
                    }
                }

                foreach (var declarator in decl.Declarators)
                {
                    bool hasInitValue = false;
                    CodeExpression? initExpression = null;
                    // Each declarator's initializer is converted once and shared by all of its
                    // names, just as for fields.
                    if (declarator.Initializer != null && ProcessExpression(out initExpression, declarator.Initializer.Value))
                    {
                        hasInitValue = true;
                    }

                    foreach (var name in declarator.Names)
                    {
                        var nameString = name.Identifier.Text;

                        CodeVariableDeclarationStatement localVariable = new CodeVariableDeclarationStatement(type, nameString);
                        if (hasInitValue)
                        {
                            localVariable.InitExpression = initExpression;
                        }

                        // Declarations met outside any open statement list are built and
                        // discarded.
                        if (CurrentStatement != null)
                            CurrentStatement.Add(localVariable);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a CodeMemberMethod, or a CodeConstructor for a Sub New statement, from a method
        /// block. The body is converted while the method's statement list is on the statement
        /// stack, and the method is added to the open type.
        /// </summary>
        protected virtual void ProcessMethodDeclaration(SyntaxNode node)
        {
            var method = (MethodBlockBaseSyntax)node;
            MethodBaseSyntax? syntax = null;

            if (method is not null)
            {
                CodeMemberMethod? codeMethod = null;

                // The block's header statement is found among its direct children; if more than
                // one matches, the last one is kept.
                foreach (var item in node.ChildNodes())
                {
                    switch (item.Kind())
                    {
                        case SyntaxKind.SubStatement:
                        case SyntaxKind.FunctionStatement:
                        case SyntaxKind.SubNewStatement:
                            if (item is MethodBaseSyntax)
                            {
                                syntax = (MethodBaseSyntax)item;
                            }
                            break;
                    }
                }

                // A block with no recognized header leaves codeMethod null, and nothing is emitted
                // for it.
                if (syntax != null && syntax is MethodStatementSyntax)
                {
                    codeMethod = new CodeMemberMethod();
                }
                else if (syntax is SubNewStatementSyntax)
                {
                    codeMethod = new CodeConstructor();
                }

                if (codeMethod != null)
                {
                    codeMethod.Attributes = ConvertMemberAttributes(
                    syntax.Modifiers,
                    false);

                    // Pushing the method's statement list makes CurrentStatement point at it, so
                    // body statements converted below are appended to this method. The finally
                    // block pops it even when conversion throws.
                    StatementsPush(codeMethod.Statements);

                    try
                    {
                        // The walker reads the parameter lists under the method block and
                        // ProcessMethodParameter converts them, in visit order.
                        MethodDeclarationWalker walker = new MethodDeclarationWalker();
                        walker.Visit(method);

                        codeMethod.Name = GetMethodName(syntax);

                        foreach (var item in walker.Parameters)
                        {
                            ProcessMethodParameter(codeMethod, item);
                        }

                        // Header statements are skipped by ProcessNode, so only the body
                        // statements among the children produce output.
                        foreach (var item in node.ChildNodes())
                        {
                            ProcessNode(item);
                        }
                    }
                    finally
                    {
                        StatementsPop();
                    }

                    // The method is added to the type only after its body is complete; outside a
                    // type it is dropped.
                    if (CurrentObject is CodeTypeDeclaration typeDeclaration)
                    {
                        typeDeclaration.Members.Add(codeMethod);
                    }
                }
            }
        }

        /// <summary>
        /// Converts one parameter: the type is the As clause's name mapped through FormatType, or
        /// an empty type name when there is no As clause. ByRef becomes a Ref direction and Out
        /// becomes an Out direction.
        /// </summary>
        protected virtual void ProcessMethodParameter(CodeMemberMethod method, Microsoft.CodeAnalysis.VisualBasic.Syntax.ParameterSyntax syntax)
        {
            var type = syntax.AsClause != null ? VisualBasicUtils.GetIdentifierName(syntax.AsClause.Type) : string.Empty;
            CodeTypeReference codeType = new CodeTypeReference();
            codeType.BaseType = FormatType(type);
            var name = syntax.Identifier.Identifier.Text;

            CodeParameterDeclarationExpression param = new CodeParameterDeclarationExpression(codeType, name);

            foreach (var item in syntax.Modifiers)
            {
                switch (item.Kind())
                {
                    case SyntaxKind.ByRefKeyword:
                        param.Direction = FieldDirection.Ref;
                        break;
                    case SyntaxKind.OutKeyword:
                        param.Direction = FieldDirection.Out;
                        break;
                }
            }

            method.Parameters.Add(param);
        }

        /// <summary>
        /// Adds a CodeNamespace to the compilation unit, then converts the namespace's children
        /// while it is the current scope; Pop runs in finally so the scope stack stays balanced on
        /// failure.
        /// </summary>
        protected virtual void ProcessNamespace(SyntaxNode node)
        {
            var namespaceItem = node as NamespaceBlockSyntax;
            if (namespaceItem is not null)
            {
                CodeNamespace ns = new CodeNamespace(VisualBasicUtils.GetIdentifierName(namespaceItem.NamespaceStatement.Name));

                CompilationUnit.Namespaces.Add(ns);

                Push(ns);
                try
                {
                    foreach (var item in node.ChildNodes())
                    {
                        ProcessNode(item);
                    }
                }
                finally
                {
                    Pop();
                }
            }
        }

        /// <summary>
        /// Central dispatcher for the designer tree. Blocks are routed to their handlers, and kinds
        /// with no special case are searched recursively through their children, so nodes such as
        /// the compilation unit or Imports statements only pass their children on.
        /// </summary>
        protected override void ProcessNode(SyntaxNode node)
        {
            if (node is not null)
            {
                switch (node.Kind())
                {
                    // Header statements are ignored here because their enclosing block handler
                    // reads them directly; converting them again would duplicate members.
                    case SyntaxKind.InheritsStatement:
                    case SyntaxKind.ClassStatement:
                    case SyntaxKind.SubStatement:
                    case SyntaxKind.FunctionStatement:
                    case SyntaxKind.SubNewStatement:
                        break;
                    case SyntaxKind.NamespaceBlock:
                        ProcessNamespace(node);
                        break;
                    case SyntaxKind.ClassBlock:
                        ProcessTypeDeclaration(node);
                        break;
                    case SyntaxKind.FieldDeclaration:
                        ProcessFieldDeclaration(node);
                        break;
                    case SyntaxKind.SubBlock:
                    case SyntaxKind.FunctionBlock:
                        ProcessMethodDeclaration(node);
                        break;
                    // Only the inner expression is forwarded, so ProcessStatements' invocation
                    // case wraps a call into a statement.
                    case SyntaxKind.ExpressionStatement:
                        ProcessStatements((node as ExpressionStatementSyntax).Expression);
                        break;
                    case SyntaxKind.LocalDeclarationStatement:
                        ProcessStatements(node as LocalDeclarationStatementSyntax);
                        break;
                    case SyntaxKind.MultiLineIfBlock:
                        ProcessStatements(node as MultiLineIfBlockSyntax);
                        break;
                    // "x = y" becomes a CodeAssignStatement, with the left side converted before
                    // the right. Outside an open statement list the assignment is discarded.
                    case SyntaxKind.SimpleAssignmentStatement:
                        var assignmentStatement = node as AssignmentStatementSyntax;
                        CodeAssignStatement assignment = new CodeAssignStatement();
                        if (ProcessExpression(out CodeExpression left, assignmentStatement.Left))
                        {
                            assignment.Left = left;
                        }

                        if (ProcessExpression(out CodeExpression right, assignmentStatement.Right))
                        {
                            assignment.Right = right;
                        }

                        if (CurrentStatement != null)
                            CurrentStatement.Add(assignment);
                        break;
                    // Any other kind is not converted itself; each of its children is dispatched
                    // in turn.
                    default:
                        foreach (var item in node.ChildNodes())
                        {
                            ProcessNode(item);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Converts statements inside a method body into the current statement list. Null input,
        /// such as a missing Else block, is ignored.
        /// </summary>
        protected virtual void ProcessStatements(SyntaxNode syntax)
        {
            if (syntax is null) return;
            switch (syntax.Kind())
            {
                // An ElseIf becomes its own condition statement in the current list, which the
                // MultiLineIf case has pointed at the preceding branch's FalseStatements.
                case SyntaxKind.ElseIfBlock:
                    CodeConditionStatement elseIfBlockStatement = new CodeConditionStatement();

                    ElseIfBlockSyntax elseIfBlock = syntax as ElseIfBlockSyntax;

                    if (ProcessExpression(out CodeExpression elseIfBlockExpr, elseIfBlock.ElseIfStatement.Condition))
                    {
                        elseIfBlockStatement.Condition = elseIfBlockExpr;
                    }

                    if (CurrentStatement != null)
                        CurrentStatement.Add(elseIfBlockStatement);

                    this.StatementsPush(elseIfBlockStatement.TrueStatements);

                    try
                    {
                        foreach (var statement in elseIfBlock.Statements)
                        {
                            ProcessStatements(statement);
                        }
                    }
                    finally
                    {
                        this.StatementsPop();
                    }
                    break;
                // Nested branches are built from If/ElseIf/Else. For "If a Then s1 ElseIf b Then
                // s2 Else s3", the result is if (a) { s1 } else { if (b) { s2 } else { s3 } }.
                case SyntaxKind.MultiLineIfBlock:
                    CodeConditionStatement ifBlockStatement = new CodeConditionStatement();
                    MultiLineIfBlockSyntax multiLineIfBlock = syntax as MultiLineIfBlockSyntax;

                    if (ProcessExpression(out CodeExpression expr, multiLineIfBlock.IfStatement.Condition))
                    {
                        ifBlockStatement.Condition = expr;
                    }

                    if (CurrentStatement != null)
                        CurrentStatement.Add(ifBlockStatement);

                    // The If body's statements go into the true branch and are converted
                    // recursively.
                    this.StatementsPush(ifBlockStatement.TrueStatements);

                    try
                    {
                        foreach (var statement in multiLineIfBlock.Statements)
                        {
                            ProcessStatements(statement);
                        }
                    }
                    finally
                    {
                        this.StatementsPop();
                    }

                    // One frame is pushed for the false branch. Each ElseIf replaces it with its
                    // own false branch, so exactly one frame remains for the finally block to pop.
                    this.StatementsPush(ifBlockStatement.FalseStatements);

                    try
                    {
                        foreach (var item in multiLineIfBlock.ElseIfBlocks)
                        {
                            ProcessStatements(item);
                            // The next ElseIf, or the Else block, goes into this ElseIf's false
                            // branch.
                            var elseIf = (CodeConditionStatement)CurrentStatement[CurrentStatement.Count - 1];
                            this.StatementsPop();
                            this.StatementsPush(elseIf.FalseStatements);
                        }
                        // The Else block has no case of its own, so it reaches the default case,
                        // whose statements land in the innermost false branch; when there is no
                        // Else, the null check returns at once.
                        ProcessStatements(multiLineIfBlock.ElseBlock);
                    }
                    finally
                    {
                        this.StatementsPop();
                    }
                    break;
                // A call used as a statement is wrapped in a CodeExpressionStatement.
                case SyntaxKind.InvocationExpression:
                    ProcessExpression(out CodeExpression invocationExpr, syntax as ExpressionSyntax);
                    if (CurrentStatement != null)
                        CurrentStatement.Add(new CodeExpressionStatement(invocationExpr));
                    break;
                case SyntaxKind.LocalDeclarationStatement:
                    ProcessLocalVarDeclaration(syntax);
                    break;
                // Assignments are handed back to ProcessNode, which builds the
                // CodeAssignStatement.
                case SyntaxKind.SimpleAssignmentStatement:
                    ProcessNode(syntax);
                    break;
                case SyntaxKind.ExpressionStatement:
                    ProcessExpression(out CodeExpression expressionExpr, (syntax as ExpressionStatementSyntax).Expression);
                    if (CurrentStatement != null)
                        CurrentStatement.Add(new CodeExpressionStatement(expressionExpr));
                    break;
                // Any other statement kind is searched through its children for convertible
                // statements.
                default:
                    foreach (var item in syntax.ChildNodes())
                    {
                        ProcessStatements(item);
                    }
                    break;
            }
        }

        /// <summary>
        /// Converts a class block into a CodeTypeDeclaration with partial flag, access attributes,
        /// Inherits base types and members. It is added to the current namespace only after all
        /// members are converted.
        /// </summary>
        protected virtual void ProcessTypeDeclaration(SyntaxNode node)
        {
            var type = node as ClassBlockSyntax;

            if (type is not null)
            {
                CodeTypeDeclaration typeDeclaration = new CodeTypeDeclaration(type.ClassStatement.Identifier.Text);
                ProcessClassModifiers(typeDeclaration, type.ClassStatement);
                typeDeclaration.Attributes = ConvertMemberAttributes(type.ClassStatement.Modifiers, isType: true);

                // Each type named in each Inherits statement becomes a base type reference,
                // resolved through the model when it is available.
                foreach (var inherit in type.Inherits)
                {
                    foreach (var item in inherit.Types)
                    {
                        if (ProcessExpression(out CodeTypeReference baseType, item))
                        {
                            typeDeclaration.BaseTypes.Add(baseType);
                        }
                    }
                }

                // While the type is the current scope, fields and methods among its children
                // attach to it; Pop runs in finally so the scope stack stays balanced on failure.
                Push(typeDeclaration);
                try
                {
                    foreach (var item in node.ChildNodes())
                    {
                        ProcessNode(item);
                    }
                }
                finally
                {
                    Pop();
                }

                CurrentNamespace.Types.Add(typeDeclaration);
            }
        }

        /// <summary>
        /// Returns the Handles-clause bindings found anywhere in the given tree, as a snapshot
        /// array.
        /// </summary>
        private EventBinding[] FindDeclarativeEventBindings(SyntaxTree userCodeSyntaxTree)
        {
            var walker = new EventBindingsWalker();
            walker.Visit(userCodeSyntaxTree.GetRoot());
            return walker.Bindings.ToArray();
        }
        
        /// <summary>
        /// Flattens every name of every declarator of each WithEvents field into one set. For
        /// "Friend WithEvents a, b As Button" both a and b are added, and duplicate names collapse.
        /// </summary>
        private static HashSet<string> FindAllWithEventsFields(SyntaxTree tree)
        {
            HashSet<string> fieldNames = new HashSet<string>();

            var fieldDeclarationWalker = new FieldDeclarationWalker();
            fieldDeclarationWalker.Visit(tree.GetRoot());

            foreach (var decl in fieldDeclarationWalker.Fields)
            {
                foreach (var declarator in decl.Declarators)
                {
                    foreach (var name in declarator.Names)
                    {
                        fieldNames.Add(name.Identifier.Text);
                    }
                }
            }

            return fieldNames;
        }

        /// <summary>
        /// Rewrites namespace statements so their names sit under a fixed prefix; structured trivia
        /// is not visited, since the base is constructed with false.
        /// </summary>
        public class NamespacePatcher : VisualBasicSyntaxRewriter
        {
            private string namespacePrefix;

            public NamespacePatcher(string namespacePrefix)
                : base(false)
            {
                this.namespacePrefix = namespacePrefix;
            }

            public override SyntaxNode VisitNamespaceStatement(NamespaceStatementSyntax node)
            {
                // A namespace named Resources with prefix Root becomes Root.Resources. The
                // statement is rebuilt from the name alone, so its original trivia is not carried
                // over.
                return SyntaxFactory.NamespaceStatement(SyntaxFactory.ParseName($"{namespacePrefix}.{node.Name.ToString()}"));
            }
        }

        /// <summary>
        /// Maps type keyword spellings, case-insensitively, to CLR full names, VB Integer, UInteger,
        /// Single and Date among them. Unknown names pass through unchanged.
        /// </summary>
        private static string FormatTypeImpl(string type)
        {
            switch (type.ToLower())
            {
                case "byte":
                    return typeof(byte).FullName;
                case "sbyte":
                    return typeof(sbyte).FullName;
                case "short":
                    return typeof(short).FullName;
                case "int":
                case "integer":
                    return typeof(int).FullName;
                case "long":
                    return typeof(long).FullName;
                case "ushort":
                    return typeof(ushort).FullName;
                case "uint":
                case "uinteger":
                    return typeof(uint).FullName;
                case "ulong":
                    return typeof(ulong).FullName;
                case "float":
                case "single":
                    return typeof(float).FullName;
                case "double":
                    return typeof(double).FullName;
                case "decimal":
                    return typeof(decimal).FullName;
                case "boolean":
                    return typeof(bool).FullName;
                case "char":
                    return typeof(char).FullName;
                case "string":
                    return typeof(string).FullName;
                case "object":
                    return typeof(object).FullName;
                case "void":
                    return typeof(void).FullName;
                case "date":
                    return typeof(DateTime).FullName;
                default:
                    return type;
            }
        }

        /// <summary>
        /// Returns the full name of the declared type's base type, qualified by namespace and
        /// containing types, without the Global prefix or generic arguments; a base of Form, for
        /// example, gives System.Windows.Forms.Form.
        /// </summary>
        private static string GetTypeSymbolName(INamedTypeSymbol declaredType)
        {
            return declaredType.BaseType.ToDisplayString(
                new SymbolDisplayFormat(
                    globalNamespaceStyle: SymbolDisplayGlobalNamespaceStyle.Omitted,
                    typeQualificationStyle: SymbolDisplayTypeQualificationStyle.NameAndContainingTypesAndNamespaces,
                    genericsOptions: SymbolDisplayGenericsOptions.None,
                    memberOptions: SymbolDisplayMemberOptions.None,
                    delegateStyle: SymbolDisplayDelegateStyle.NameOnly,
                    extensionMethodStyle: SymbolDisplayExtensionMethodStyle.Default,
                    parameterOptions: SymbolDisplayParameterOptions.None,
                    propertyStyle: SymbolDisplayPropertyStyle.NameOnly,
                    localOptions: SymbolDisplayLocalOptions.None,
                    kindOptions: SymbolDisplayKindOptions.None,
                    miscellaneousOptions: SymbolDisplayMiscellaneousOptions.None));
        }

        /// <summary>
        /// Collapses a ChrW call with one literal argument into a character literal. Any other
        /// callee text, argument count, non-literal argument or non-integer value gives null, and
        /// the caller then keeps the method call.
        /// </summary>
        private CodePrimitiveExpression? GetCodePrimitiveExpression(CodeMethodInvokeExpression invocation, string methodName)
        {
            // The comparison is exact and case-sensitive on the callee text, so only the fully
            // qualified Global spelling qualifies.
            if (string.Compare(methodName, "Global.Microsoft.VisualBasic.ChrW") != 0)
            {
                return null;
            }

            if (invocation.Parameters.Count != 1)
            {
                return null;
            }

            if (!(invocation.Parameters[0] is CodePrimitiveExpression arg))
            {
                return null;
            }

            // The literal's text is parsed as an int and cast to char; an integer outside the char
            // range wraps under the default unchecked conversion.
            if (int.TryParse(arg.Value.ToString(), out var value))
            {
                return new CodePrimitiveExpression((char)value);
            }

            return null;
        }

        /// <summary>
        /// Parses each configured namespace into a GlobalImport; for an empty array it returns
        /// null, so the compilation gets no global imports.
        /// </summary>
        private IList<GlobalImport> GetGlobalImports(string[] imports)
        {
            if (imports.Length == 0)
            {
                return null;
            }

            var result = new List<GlobalImport>();

            foreach (var item in imports)
            {
                result.Add(GlobalImport.Parse(item));
            }

            return result;
        }

        /// <summary>
        /// Gives Sub and Function statements their declared name and constructors the New keyword
        /// text; other kinds give an empty name.
        /// </summary>
        private string GetMethodName(MethodBaseSyntax method)
        {
            switch (method.Kind())
            {
                case SyntaxKind.SubStatement:
                case SyntaxKind.FunctionStatement:
                    return (method as MethodStatementSyntax).Identifier.Text;
                case SyntaxKind.SubNewStatement:
                    return (method as SubNewStatementSyntax).NewKeyword.Text;
            }

            return string.Empty;
        }

        /// <summary>
        /// Symbols for the semantic compilation: TARGET set to "library" and _MyType set to
        /// "Windows".
        /// </summary>
        private IList<KeyValuePair<string, object>> GetPreprocessorSymbols()
        {
            var result = new List<KeyValuePair<string, object>>();
            result.Add(new KeyValuePair<string, object>("TARGET", "library"));
            result.Add(new KeyValuePair<string, object>("_MyType", "Windows"));
            return result;
        }

        /// <summary>
        /// Resolves each configured assembly name to a file path through the search paths,
        /// framework path and base directory, drops names that resolve to null or empty, and
        /// appends the designed component's own reference.
        /// </summary>
        private IEnumerable<MetadataReference> GetReferences()
        {
            var referencedAssemblies = this.ReferencedAssemblies;

            var resolver = new Veldevik.Common.AssemblyReferenceResolver(
                referencedAssemblies.SearchPaths,
                referencedAssemblies.FrameworkPath,
                referencedAssemblies.BaseDirectory);

            return referencedAssemblies.AssemblyNames
                    .Select(x => resolver.ResolveReference(x))
                    .Where(x => !string.IsNullOrEmpty(x))
                    .Select(x => MetadataReference.CreateFromFile(x))
                    .Concat(GetDesignedComponentAssemblyReference());
        }

        /// <summary>
        /// Throws one DesignerLoadingCompilerErrorsException listing every error whose location
        /// lies in one of the given files; warnings, and errors without a source tree, never stop
        /// loading.
        /// </summary>
        private void VerifyDiagnostics(ImmutableArray<Diagnostic> diagnostics, IEnumerable<string> criticalSourceFilePaths)
        {
            var compilerErrors = diagnostics.Where(x =>
                x.Severity == DiagnosticSeverity.Error &&
                x.Location.SourceTree != null &&
                criticalSourceFilePaths.Contains(x.Location.SourceTree.FilePath));

            if (compilerErrors.Any())
            {
                throw new DesignerLoadingCompilerErrorsException(
                    compilerErrors.Select(x =>
                    {
                        // The mapped span honors line directives, and its line and character
                        // positions are zero-based.
                        var lineSpan = x.Location.GetMappedLineSpan();
                        return new DesignerCompilerError(
                            lineSpan.Path,
                            lineSpan.StartLinePosition.Line,
                            lineSpan.StartLinePosition.Character,
                            x.GetMessage());
                    }));
            }
        }

        /// <summary>
        /// Collects the imported names of Imports statements, including those reached through
        /// structured trivia.
        /// </summary>
        private class UsingDeclarationWalker : VisualBasicSyntaxWalker
        {
            private IList<string> usingList = new List<string>();

            public UsingDeclarationWalker()
                : base(Microsoft.CodeAnalysis.SyntaxWalkerDepth.StructuredTrivia)
            {
            }

            public IList<string> UsingList { get { return usingList; } }

            public override void VisitImportsStatement(ImportsStatementSyntax node)
            {
                base.VisitImportsStatement(node);

                foreach (ImportsClauseSyntax clause in node.ImportsClauses)
                {
                    // Only simple clauses contribute their Name; other clause kinds, such as XML
                    // namespace imports, are skipped.
                    if (clause is SimpleImportsClauseSyntax)
                    {
                        usingList.Add(VisualBasicUtils.GetIdentifierName(((SimpleImportsClauseSyntax)clause).Name));
                    }
                }
            }
        }

        /// <summary>
        /// Helpers that build display names for type and member syntax, preferring the semantic
        /// model and falling back to text built from the syntax.
        /// </summary>
        private class VisualBasicUtils
        {
            /// <summary>
            /// With a model that knows the node's type, returns the namespace-qualified type name
            /// without the Global prefix or generic arguments; otherwise it builds the name from
            /// syntax. For example, "Button" with the model gives System.Windows.Forms.Button, and
            /// without a model stays "Button".
            /// </summary>
            public static string GetIdentifierName(TypeSyntax? node, SemanticModel? model)
            {
                if (model != null)
                {
                    var typeInfo = model.GetTypeInfo(node);

                    if (typeInfo.Type != null)
                    {
                        SymbolDisplayFormat format = new SymbolDisplayFormat(
                            globalNamespaceStyle: SymbolDisplayGlobalNamespaceStyle.Omitted,
                            typeQualificationStyle: SymbolDisplayTypeQualificationStyle.NameAndContainingTypesAndNamespaces,
                            genericsOptions: SymbolDisplayGenericsOptions.None,
                            memberOptions: SymbolDisplayMemberOptions.None,
                            delegateStyle: SymbolDisplayDelegateStyle.NameOnly,
                            extensionMethodStyle: SymbolDisplayExtensionMethodStyle.Default,
                            parameterOptions: SymbolDisplayParameterOptions.None,
                            propertyStyle: SymbolDisplayPropertyStyle.NameOnly,
                            localOptions: SymbolDisplayLocalOptions.None,
                            kindOptions: SymbolDisplayKindOptions.None,
                            miscellaneousOptions: SymbolDisplayMiscellaneousOptions.None);

                        return typeInfo.Type.ToDisplayString(format);
                    }
                }

                // The fallback never maps keywords, so a predefined type gives its keyword as
                // written, such as "Integer". Qualified names are joined part by part without the
                // model, and other syntax returns its raw text, trivia included.
                switch (node.Kind())
                {
                    case SyntaxKind.IdentifierName:
                        return (node as IdentifierNameSyntax).Identifier.Text;
                    case SyntaxKind.QualifiedName:
                        QualifiedNameSyntax qualifiedName = node as QualifiedNameSyntax;
                        return GetIdentifierName(qualifiedName.Left, null) + "." + GetIdentifierName(qualifiedName.Right, null);
                    case SyntaxKind.PredefinedType:
                        return (node as PredefinedTypeSyntax).Keyword.ValueText;
                    default:
                        return node.GetText().ToString();
                }
            }

            /// <summary>
            /// Like GetIdentifierName with a model, but when the node has no type it tries the
            /// symbol, so a namespace or a member name still gets a qualified name, and only then
            /// falls back to syntax.
            /// </summary>
            public static string GetTypeName(ExpressionSyntax node, SemanticModel? model)
            {
                if (model != null)
                {
                    var typeInfo = model.GetTypeInfo(node);

                    if (typeInfo.Type != null)
                    {
                        SymbolDisplayFormat format = new SymbolDisplayFormat(
                            globalNamespaceStyle: SymbolDisplayGlobalNamespaceStyle.Omitted,
                            typeQualificationStyle: SymbolDisplayTypeQualificationStyle.NameAndContainingTypesAndNamespaces,
                            genericsOptions: SymbolDisplayGenericsOptions.None,
                            memberOptions: SymbolDisplayMemberOptions.None,
                            delegateStyle: SymbolDisplayDelegateStyle.NameOnly,
                            extensionMethodStyle: SymbolDisplayExtensionMethodStyle.Default,
                            parameterOptions: SymbolDisplayParameterOptions.None,
                            propertyStyle: SymbolDisplayPropertyStyle.NameOnly,
                            localOptions: SymbolDisplayLocalOptions.None,
                            kindOptions: SymbolDisplayKindOptions.None,
                            miscellaneousOptions: SymbolDisplayMiscellaneousOptions.None);

                        return typeInfo.Type.ToDisplayString(format);
                    }

                    // Symbol lookup covers names that are not type expressions, such as
                    // "System.Drawing", which resolves to a namespace symbol and displays as
                    // System.Drawing.
                    var symbolInfo = model.GetSymbolInfo(node);

                    if (symbolInfo.Symbol != null)
                    {
                        SymbolDisplayFormat format = new SymbolDisplayFormat(
                            globalNamespaceStyle: SymbolDisplayGlobalNamespaceStyle.Omitted,
                            typeQualificationStyle: SymbolDisplayTypeQualificationStyle.NameAndContainingTypesAndNamespaces,
                            genericsOptions: SymbolDisplayGenericsOptions.None,
                            memberOptions: SymbolDisplayMemberOptions.None,
                            delegateStyle: SymbolDisplayDelegateStyle.NameOnly,
                            extensionMethodStyle: SymbolDisplayExtensionMethodStyle.Default,
                            parameterOptions: SymbolDisplayParameterOptions.None,
                            propertyStyle: SymbolDisplayPropertyStyle.NameOnly,
                            localOptions: SymbolDisplayLocalOptions.None,
                            kindOptions: SymbolDisplayKindOptions.None,
                            miscellaneousOptions: SymbolDisplayMiscellaneousOptions.None);

                        return symbolInfo.Symbol.ToDisplayString(format);
                    }
                }

                // The same syntax fallback as GetIdentifierName: identifiers as written, qualified
                // names joined without the model, keywords unmapped, anything else as raw text.
                switch (node.Kind())
                {
                    case SyntaxKind.IdentifierName:
                        return (node as IdentifierNameSyntax).Identifier.Text;
                    case SyntaxKind.QualifiedName:
                        QualifiedNameSyntax qualifiedName = node as QualifiedNameSyntax;
                        return GetIdentifierName(qualifiedName.Left, null) + "." + GetIdentifierName(qualifiedName.Right, null);
                    case SyntaxKind.PredefinedType:
                        return (node as PredefinedTypeSyntax).Keyword.ValueText;
                    default:
                        return node.GetText().ToString();
                }
            }

            /// <summary>
            /// Builds a name from syntax alone. Member access joins its parts with dots,
            /// identifiers keep their text, keywords map to CLR names through FormatTypeImpl, and
            /// qualified names keep their source text. Any other kind throws.
            /// </summary>
            public static string GetIdentifierName(ExpressionSyntax syntax)
            {
                switch (syntax.Kind())
                {
                    case SyntaxKind.SimpleMemberAccessExpression:
                        MemberAccessExpressionSyntax member = syntax as MemberAccessExpressionSyntax;
                        return string.Format("{0}.{1}", GetIdentifierName(member.Expression), GetIdentifierName(member.Name));
                    case SyntaxKind.IdentifierName:
                        return GetIdentifierName(syntax as TypeSyntax, null);
                    case SyntaxKind.PredefinedType:
                        return FormatTypeImpl((syntax as PredefinedTypeSyntax).Keyword.Text);
                    // The Global keyword contributes an empty string here, while a QualifiedName
                    // that starts with Global keeps it, because it returns its full source text.
                    case SyntaxKind.GlobalName:
                        return string.Empty;
                    case SyntaxKind.QualifiedName:
                        return syntax.ToString();
                    default:
                        throw new Exception();
                }
            }
        }
    }
}

/*
 * Turns a WinForms designer C# file into a CodeDOM graph. GetSyntaxTree parses the designer and
 * user sources, can add a generated global-using tree, compiles them with resolved references, and
 * keeps the designer tree's semantic model in the model field; errors in the designer file stop
 * loading. ProcessNode then walks the designer tree. It builds namespaces, classes, fields and
 * methods on the inherited object stack (Push, Pop, CurrentObject, CurrentNamespace) and
 * statements on the statement stack (StatementsPush, StatementsPop, CurrentStatement). The
 * ProcessExpression overloads map Roslyn expressions and types to CodeDOM, using the semantic
 * model to tell types, fields, properties, events, methods, locals and parameters apart, and they
 * throw on syntax they do not handle.
 */
using Veldevik.Common;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// Implements C# language parser.
    /// </summary>
    internal partial class CSharpParser : RoslynParser
    {
        /// <summary>
        /// Semantic model of the designer tree, set by GetSemanticModel. It stays unset until
        /// GetSyntaxTree runs with withSemantic true. Every method here that binds symbols or types
        /// reads it, so that call must come before any Process method.
        /// </summary>
        private SemanticModel model;

        public CSharpParser(
            DesignerReferencedAssemblies referencedAssemblies,
            IEnumerable<DesignerAssemblyResources> assemblyResources,
            IDesignedComponentAssemblyProvider designedComponentAssembly)
            : base(referencedAssemblies, assemblyResources, designedComponentAssembly)
        {
        }

        /// <summary>
        /// Parses both sources, returns the designer tree and hands the user tree back through
        /// userCodeSyntaxTree. With withSemantic false only parsing happens: no model is built and
        /// no imports are gathered.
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
            userCodeSyntaxTree = GetSyntaxTree(userCode, userCodeFilePath, DesignCodeType.User);
            // Trees built from the assembly resources are compiled together with the two sources
            // when a semantic model is requested.
            var resourcesSyntaxTrees = GetAssemblyResourcesSyntaxTrees();
            SyntaxTree globalUsingTree = null;
            // This is a plain substring test: only the exact text "using System.Windows.Forms;" in
            // the user file counts, so any other spelling of that directive, such as one with
            // extra spaces, counts as absent. In that case a tree of global usings built from
            // DefaultImports is parsed and later compiled with the rest.
            if (!userCode.Contains("using System.Windows.Forms;"))
            {
                globalUsingTree = GetSyntaxTree(
                    GenerateStaticUsing(),
                    "__globalusing.g.cs",
                    DesignCodeType.GlobalUsing);
            }
            if (withSemantic)
            {
                // Only the designer root is scanned, so the imports gathered below come from the
                // designer file's using directives and never from the user file.
                var root = designerSyntaxTree.GetRootAsync().Result;
                model = GetSemanticModel(
                    userCodeSyntaxTree,
                    designerSyntaxTree,
                    globalUsingTree,
                    resourcesSyntaxTrees);
                UsingDeclarationWalker visitor = new();
                visitor.Visit(root);
                // When the designer file has no usings, Imports is left untouched. Both return
                // paths hand back the same designer tree.
                if (visitor.UsingList.Count <= 0)
                {
                    return designerSyntaxTree;
                }
                // Each directive name becomes one namespace import, added in the order the walker
                // met it.
                foreach (var item in visitor.UsingList)
                {
                    Imports.Add(new CodeNamespaceImport(item));
                }
            }
            return designerSyntaxTree;
        }

        /// <summary>
        /// Emits one line per default import. For example, an entry System.Drawing yields "global
        /// using global::System.Drawing;". The global:: prefix keeps a same-named namespace in the
        /// designed project from taking its place.
        /// </summary>
        protected virtual string GenerateStaticUsing()
        {
            var builder = new StringBuilder();
            foreach (var item in RoslynParser.DefaultImports)
            {
                builder.AppendLine(string.Format("global using global::{0};", item));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Folds modifier tokens into CodeDOM MemberAttributes. Access keywords set the access
        /// bits, and protected and internal merge into FamilyOrAssembly in either order. For
        /// "internal protected", internal first sets Assembly, then protected sees Assembly in the
        /// access mask and swaps the access bits for FamilyOrAssembly. Keywords such as static,
        /// readonly or virtual add nothing.
        /// </summary>
        protected virtual MemberAttributes ConvertMemberAttributes(
            SyntaxTokenList list,
            bool isType)
        {
            var attributes = default(MemberAttributes);
            foreach (var token in list)
            {
                if (token.Kind() == SyntaxKind.PublicKeyword)
                {
                    attributes |= MemberAttributes.Public;
                }
                else if (token.Kind() == SyntaxKind.PrivateKeyword)
                {
                    attributes |= MemberAttributes.Private;
                }
                else if (token.Kind() == SyntaxKind.ProtectedKeyword)
                {
                    attributes = (attributes & MemberAttributes.AccessMask) == MemberAttributes.Assembly
                        ? (attributes & ~MemberAttributes.AccessMask) | MemberAttributes.FamilyOrAssembly
                        : attributes | MemberAttributes.Family;
                }
                else if (token.Kind() == SyntaxKind.InternalKeyword)
                {
                    attributes = (attributes & MemberAttributes.AccessMask) == MemberAttributes.Family
                        ? (attributes & ~MemberAttributes.AccessMask) | MemberAttributes.FamilyOrAssembly
                        : attributes | MemberAttributes.Assembly;
                }
                else if (token.Kind() == SyntaxKind.OverrideKeyword)
                {
                    attributes |= MemberAttributes.Override;
                }
            }
            // Non-type members get Final, CodeDOM's non-virtual scope, unless override was seen.
            // This loop never sets Abstract or Overloaded, so only override keeps a member from
            // Final. Types are left without a scope bit.
            if (!isType && (attributes & (MemberAttributes.Abstract | MemberAttributes.Override | MemberAttributes.Overloaded)) == 0)
            {
                attributes |= MemberAttributes.Final;
            }
            return attributes;
        }

        /// <summary>
        /// Picks the CodeDOM reference node from the bound symbol's kind. Locals and parameters
        /// drop the target, because CodeDOM refers to them by name alone.
        /// </summary>
        protected virtual CodeExpression CreateReferenceExpression(
            ISymbol symbol,
            string name,
            CodeExpression target)
        {
            // A null symbol, which is what a name the compilation could not bind gives, falls
            // through to a field reference on the target, as any unlisted kind does in the switch.
            if (symbol is not null)
            {
                switch (symbol.Kind)
                {
                    case SymbolKind.Property:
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
                    default:
                        return new CodeFieldReferenceExpression(target, name);
                }
            }
            return new CodeFieldReferenceExpression(target, name);
        }

        /// <summary>
        /// Maps C# keyword aliases to CLR type names, so "int" becomes "System.Int32". Any other
        /// text, such as "int?" or "int[]", comes back unchanged.
        /// </summary>
        protected virtual string FormatType(string type)
        {
            switch (type)
            {
                case "byte": return "System.Byte";
                case "sbyte": return "System.SByte";
                case "short": return "System.Int16";
                case "int": return "System.Int32";
                case "long": return "System.Int64";
                case "ushort": return "System.UInt16";
                case "uint": return "System.UInt32";
                case "ulong": return "System.UInt64";
                case "float": return "System.Single";
                case "double": return "System.Double";
                case "decimal": return "System.Decimal";
                case "bool": return "System.Boolean";
                case "char": return "System.Char";
                case "string": return "System.String";
                case "object": return "System.Object";
                case "void": return "System.Void";
                default:
                    return type;
            }
        }

        /// <summary>
        /// Translates an operator token into a CodeDOM binary operator; any unlisted token, such as
        /// a minus or star token, throws. The exclamation mark maps to ValueEquality because a
        /// logical-not is rebuilt as a comparison with false.
        /// </summary>
        protected CodeBinaryOperatorType GetOperatorType(SyntaxToken token)
        {
            switch (token.Kind())
            {
                case SyntaxKind.AmpersandToken: return CodeBinaryOperatorType.BitwiseAnd;
                case SyntaxKind.AmpersandAmpersandToken: return CodeBinaryOperatorType.BooleanAnd;
                case SyntaxKind.BarBarToken: return CodeBinaryOperatorType.BooleanOr;
                case SyntaxKind.BarToken: return CodeBinaryOperatorType.BitwiseOr;
                case SyntaxKind.EqualsEqualsToken: return CodeBinaryOperatorType.IdentityEquality;
                case SyntaxKind.EqualsGreaterThanToken: return CodeBinaryOperatorType.GreaterThanOrEqual;
                case SyntaxKind.ExclamationToken: return CodeBinaryOperatorType.ValueEquality;
                case SyntaxKind.GreaterThanToken: return CodeBinaryOperatorType.GreaterThan;
                case SyntaxKind.LessThanEqualsToken: return CodeBinaryOperatorType.LessThanOrEqual;
                case SyntaxKind.LessThanToken: return CodeBinaryOperatorType.LessThan;
                case SyntaxKind.ExclamationEqualsToken: return CodeBinaryOperatorType.IdentityInequality;
                case SyntaxKind.PlusToken: return CodeBinaryOperatorType.Add;
                case SyntaxKind.BitwiseOrExpression: return CodeBinaryOperatorType.BitwiseOr;
            }
            throw new Exception();
        }

        /// <summary>
        /// Compiles the user, designer, optional global-using and resource trees into one library
        /// compilation with the resolved references, so designer code can bind to members declared
        /// in the user file's part of the class. The designer tree's model is both stored in the
        /// field and returned.
        /// </summary>
        protected virtual SemanticModel GetSemanticModel(
            SyntaxTree userSyntaxTree,
            SyntaxTree designerSyntaxTree,
            SyntaxTree systemTree,
            IEnumerable<SyntaxTree> assemblyResourcesSyntaxTrees)
        {
            IEnumerable<SyntaxTree> syntaxTrees = new[] { userSyntaxTree, designerSyntaxTree };

            // The global-using tree is added only when GetSyntaxTree generated one; a null entry
            // would otherwise reach the compilation.
            if (systemTree is not null)
                syntaxTrees = syntaxTrees.Concat(new[] { systemTree });

            syntaxTrees = syntaxTrees.Concat(assemblyResourcesSyntaxTrees);
            var compilation = CSharpCompilation.Create(
                "DummyCompilation",
                syntaxTrees,
                GetReferences(),
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
            // Only errors located in the designer file stop loading. Errors in user code, global
            // usings or resource trees are tolerated, as long as the designer file still binds.
            var criticalSemanticTreeFiles = new HashSet<string>(new[]
            {
                designerSyntaxTree.FilePath
            });
            this.VerifyDiagnostics(compilation.GetDiagnostics(), criticalSemanticTreeFiles);
            model = compilation.GetSemanticModel(designerSyntaxTree);
            return model;
        }

        /// <summary>
        /// Defining DEBUG makes code under #if DEBUG parse as active, so it is processed like any
        /// other code. The file path is stored on the tree, and VerifyDiagnostics matches
        /// diagnostics to files by that path.
        /// </summary>
        protected override SyntaxTree GetSyntaxTree(
            string code,
            string filePath,
            DesignCodeType codeType)
        {
            return CSharpSyntaxTree.ParseText(
                code,
                new CSharpParseOptions(preprocessorSymbols: new[] { "DEBUG" }),
                filePath,
                Encoding.UTF8);
        }

        /// <summary>
        /// Only the partial keyword is read here. Access and override are handled by
        /// ConvertMemberAttributes, and other modifiers are ignored.
        /// </summary>
        protected virtual void ProcessClassModifiers(
            CodeTypeDeclaration type,
            ClassDeclarationSyntax node)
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
        /// Turns type syntax into a CodeTypeReference. Simple and qualified names are resolved
        /// through the semantic model and keywords through FormatType. An array type reduces to its
        /// element type, so "int[]" yields "System.Int32", which is what
        /// CodeArrayCreateExpression.CreateType is given below. Any other kind, such as a generic
        /// or nullable type, throws.
        /// </summary>
        protected virtual bool ProcessExpression(
            out CodeTypeReference? dest,
            ExpressionSyntax expr)
        {
            switch (expr.Kind())
            {
                case SyntaxKind.IdentifierName:
                case SyntaxKind.QualifiedName:
                    {
                        dest = new CodeTypeReference();
                        dest.BaseType = CSharpUtils.GetTypeName(
                            (TypeSyntax)expr,
                            model);
                        break;
                    }
                case SyntaxKind.ArrayType:
                    {
                        var syntax = (ArrayTypeSyntax)expr;
                        return ProcessExpression(out dest, syntax.ElementType);
                    }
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
        /// Builds the size expression for one array rank. dest starts as a primitive that holds the
        /// rank count, and each explicit size replaces it.
        /// </summary>
        protected virtual bool ProcessExpression(
            out CodeExpression dest,
            ArrayRankSpecifierSyntax syntax)
        {
            var result = true;
            dest = new CodePrimitiveExpression();
            var primitive = (CodePrimitiveExpression)dest;
            primitive.Value = syntax.Rank;
            // For new int[3], the single size 3 is translated into a primitive 3. For new int[] {
            // 1, 2 } the size is omitted, so the result stays a primitive holding the rank, 1, and
            // the initializers carry the contents.
            if (syntax.Sizes.Count > 0)
            {
                if (syntax.Sizes.First() is not OmittedArraySizeExpressionSyntax)
                {
                    foreach (var item in syntax.Sizes)
                    {
                        if (!ProcessExpression(out dest, item))
                        {
                            result = false;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Main expression translator: it recursively maps a Roslyn expression to a CodeDOM
        /// expression and throws for any unhandled kind. Callers attach a child result only when
        /// the call returns true, but every branch that returns here reports true, so trouble
        /// surfaces as an exception rather than as false.
        /// </summary>
        protected virtual bool ProcessExpression(
            out CodeExpression dest,
            ExpressionSyntax expr)
        {
            switch (expr.Kind())
            {
                // Element type, size and initializers are gathered separately. new Button[] { b1,
                // b2 } gets the element type as CreateType, the primitive 1 as SizeExpression and
                // two initializers.
                case SyntaxKind.ArrayCreationExpression:
                    {
                        var syntax = (ArrayCreationExpressionSyntax)expr;
                        dest = new CodeArrayCreateExpression();
                        if (ProcessExpression(out CodeTypeReference createType, syntax.Type))
                        {
                            ((CodeArrayCreateExpression)dest).CreateType = createType;
                        }
                        foreach (var rankSyntax in syntax.Type.RankSpecifiers)
                        {
                            if (ProcessExpression(out var rankExpr, rankSyntax))
                            {
                                ((CodeArrayCreateExpression)dest).SizeExpression = rankExpr;
                            }
                        }
                        // An array creation written without an initializer list adds no
                        // initializers.
                        foreach (var item in syntax.Initializer?.Expressions ?? Enumerable.Empty<ExpressionSyntax>())
                        {
                            if (ProcessExpression(out CodeExpression init, item))
                            {
                                ((CodeArrayCreateExpression)dest).Initializers.Add(init);
                            }
                        }
                        break;
                    }
                // CodeDOM has no logical-not node, so !x becomes x == false: ValueEquality comes
                // from GetOperatorType for the exclamation token, and a primitive false goes on
                // the right.
                case SyntaxKind.LogicalNotExpression:
                    {
                        var syntax = expr as PrefixUnaryExpressionSyntax;
                        var expression = new CodeBinaryOperatorExpression();
                        expression.Operator = GetOperatorType(syntax!.OperatorToken);
                        if (ProcessExpression(out CodeExpression left, syntax.Operand))
                        {
                            expression.Left = left;
                        }
                        var right = new CodePrimitiveExpression();
                        right.Value = false;
                        expression.Right = right;
                        dest = expression;
                        break;
                    }

                // Both operands are translated recursively, so a + b + c nests as (a + b) + c,
                // matching Roslyn's left-leaning tree. The operator comes from GetOperatorType.
                case SyntaxKind.AddExpression:
                case SyntaxKind.LogicalOrExpression:
                case SyntaxKind.LogicalAndExpression:
                case SyntaxKind.BitwiseOrExpression:
                case SyntaxKind.NotEqualsExpression:
                    {
                        var syntax = expr as BinaryExpressionSyntax;
                        var expression = new CodeBinaryOperatorExpression();
                        expression.Operator = GetOperatorType(syntax!.OperatorToken);
                        if (ProcessExpression(out CodeExpression left, syntax.Left))
                        {
                            expression.Left = left;
                        }
                        if (ProcessExpression(out CodeExpression right, syntax.Right))
                        {
                            expression.Right = right;
                        }
                        dest = expression;
                        break;
                    }
                // Token.Value holds the parsed literal: 10 gives an int, 1.5f a float, "abc" the
                // string without quotes and null a null value.
                case SyntaxKind.NumericLiteralExpression:
                case SyntaxKind.StringLiteralExpression:
                case SyntaxKind.CharacterLiteralExpression:
                case SyntaxKind.TrueLiteralExpression:
                case SyntaxKind.FalseLiteralExpression:
                case SyntaxKind.NullLiteralExpression:
                    {
                        var syntax = expr as LiteralExpressionSyntax;
                        dest = new CodePrimitiveExpression();
                        if (syntax is not null)
                        {
                            ((CodePrimitiveExpression)dest).Value = syntax.Token.Value;
                        }
                        break;
                    }
                // The operand type goes through the type overload, so typeof(int) yields a type
                // reference to System.Int32.
                case SyntaxKind.TypeOfExpression:
                    {
                        var type = expr as TypeOfExpressionSyntax;
                        var typeOfExpression = new CodeTypeOfExpression();
                        if (ProcessExpression(out CodeTypeReference codeType, type!.Type))
                        {
                            typeOfExpression.Type = codeType;
                        }
                        dest = typeOfExpression;
                        break;
                    }
                case SyntaxKind.ThisExpression:
                    {
                        dest = new CodeThisReferenceExpression();
                        break;
                    }
                // A bare name that binds to a type becomes a type reference expression. Anything
                // else is treated as a member of this, so button1 becomes this.button1, with the
                // node kind chosen by CreateReferenceExpression.
                case SyntaxKind.IdentifierName:
                case SyntaxKind.GenericName:
                    {
                        var symbolInfo = model.GetSymbolInfo(expr);
                        if (symbolInfo.Symbol is not null && symbolInfo.Symbol.Kind == SymbolKind.NamedType)
                        {
                            dest = new CodeTypeReferenceExpression(
                                CSharpUtils.GetTypeName(expr, model));
                        }
                        else
                        {
                            dest = CreateReferenceExpression(
                                symbolInfo.Symbol,
                                CSharpUtils.GetIdentifierName(expr),
                                new CodeThisReferenceExpression());
                        }
                        break;
                    }
                // The whole access is bound first, and a name such as System.Drawing.Color becomes
                // a single type reference. Otherwise the left side is translated recursively and
                // the right name is bound on its own. Color.Red gives a field reference whose
                // target is a type reference to Color, and this.button1.Text gives a property
                // reference on a field reference on this.
                case SyntaxKind.SimpleMemberAccessExpression:
                    {
                        var syntax = expr as MemberAccessExpressionSyntax;
                        var symbolInfo = model.GetSymbolInfo(syntax);
                        if (symbolInfo.Symbol is not null && symbolInfo.Symbol.Kind == SymbolKind.NamedType)
                        {
                            dest = new CodeTypeReferenceExpression(
                                CSharpUtils.GetTypeName(syntax!, model));
                        }
                        else
                        {
                            // The result of this recursive call is not checked, since it either
                            // yields an expression or throws.
                            ProcessExpression(out CodeExpression target, syntax.Expression);
                            symbolInfo = model.GetSymbolInfo(syntax.Name);
                            dest = CreateReferenceExpression(
                                symbolInfo.Symbol,
                                CSharpUtils.GetIdentifierName(syntax.Name),
                                target);
                        }
                        break;
                    }
                case SyntaxKind.BaseExpression:
                    {
                        dest = new CodeBaseReferenceExpression();
                        break;
                    }
                // Parentheses leave no node of their own, so (a + b) yields the same tree as a +
                // b.
                case SyntaxKind.ParenthesizedExpression:
                    {
                        var syntax = expr as ParenthesizedExpressionSyntax;
                        ProcessExpression(out dest, syntax!.Expression);
                        break;
                    }
                // CodeDOM has no unary minus, so -5 becomes the binary expression 0 - 5, with the
                // operand translated recursively.
                case SyntaxKind.UnaryMinusExpression:
                    {
                        ProcessExpression(out CodeExpression expression, (expr as PrefixUnaryExpressionSyntax)!.Operand);
                        dest = new CodeBinaryOperatorExpression()
                        {
                            Operator = CodeBinaryOperatorType.Subtract,
                            Left = new CodePrimitiveExpression(0),
                            Right = expression
                        };
                        break;
                    }
                // Target type and operand are translated independently, so (int)value yields a
                // cast to System.Int32 around the translated value.
                case SyntaxKind.CastExpression:
                    {
                        var syntax = expr as CastExpressionSyntax;
                        var casting = new CodeCastExpression();
                        if (ProcessExpression(out CodeTypeReference type, syntax!.Type))
                        {
                            casting.TargetType = type;
                        }
                        if (ProcessExpression(out CodeExpression expression, syntax.Expression))
                        {
                            casting.Expression = expression;
                        }
                        dest = casting;
                        break;
                    }
                // Arguments are read from ArgumentList's child nodes. Each ArgumentSyntax with an
                // expression is translated and added in order, so new Size(100, 23) gets two
                // primitive parameters.
                case SyntaxKind.ObjectCreationExpression:
                    {
                        var syntax = expr as ObjectCreationExpressionSyntax;
                        var create = new CodeObjectCreateExpression();
                        if (ProcessExpression(out CodeTypeReference type, syntax!.Type))
                        {
                            create.CreateType = type;
                        }
                        foreach (var item in syntax.ArgumentList.ChildNodes())
                        {
                            if ((item is ArgumentSyntax { Expression: { } _ }) &&
                                ProcessExpression(out CodeExpression parameter, (item as ArgumentSyntax)!.Expression))
                            {
                                create.Parameters.Add(parameter);
                            }
                        }
                        dest = create;
                        break;
                    }

                // Arguments are translated before the callee. A bare name such as
                // InitializeComponent() is called on this. A member access such as
                // this.Controls.Add(x) splits into the method name Add and the target
                // this.Controls, which is translated recursively.
                case SyntaxKind.InvocationExpression:
                    {
                        var syntax = expr as InvocationExpressionSyntax;
                        var invoke = new CodeMethodInvokeExpression();
                        foreach (var item in syntax!.ArgumentList.ChildNodes())
                        {
                            if ((item is ArgumentSyntax { Expression: { } _ }) &&
                                ProcessExpression(out CodeExpression parameter, (item as ArgumentSyntax)!.Expression))
                            {
                                invoke.Parameters.Add(parameter);
                            }
                        }
                        switch (syntax.Expression.Kind())
                        {
                            case SyntaxKind.IdentifierName:
                            case SyntaxKind.GenericName:
                                invoke.Method.MethodName = CSharpUtils.GetIdentifierName(
                                    syntax.Expression as TypeSyntax);
                                invoke.Method.TargetObject = new CodeThisReferenceExpression();
                                break;
                            case SyntaxKind.SimpleMemberAccessExpression:
                                var access = syntax.Expression as MemberAccessExpressionSyntax;
                                invoke.Method.MethodName = CSharpUtils.GetIdentifierName(access!.Name);
                                if (ProcessExpression(out CodeExpression target, access.Expression))
                                {
                                    invoke.Method.TargetObject = target;
                                }
                                break;
                        }
                        dest = invoke;
                        break;
                    }
                default:
                    throw new Exception();
            }
            return true;
        }

        /// <summary>
        /// Builds one CodeMemberField per declarator, so private Button a, b; gives two fields that
        /// share the type and attributes. Outside a class the field is built but not added
        /// anywhere.
        /// </summary>
        protected virtual void ProcessFieldDeclaration(SyntaxNode node)
        {
            var field = (FieldDeclarationSyntax)node;
            if (field is not null)
            {
                // The declared type is taken from the semantic model rather than from the written
                // text, so a short or aliased name becomes the bound type.
                var type = model.GetTypeInfo(field.Declaration.Type);
                // The type is shown with its namespace and containing types, e.g.
                // "System.Windows.Forms.Button" or "Demo.Outer.Inner", as designer files have no usings.
                var fieldType = type.Type.ToDisplayString(
                    new SymbolDisplayFormat(typeQualificationStyle: SymbolDisplayTypeQualificationStyle.NameAndContainingTypesAndNamespaces));
                foreach (var item in field.Declaration.Variables)
                {
                    var fieldName = item.Identifier.Text;
                    var fieldMember = new CodeMemberField(fieldType, fieldName);
                    fieldMember.Attributes = ConvertMemberAttributes(field!.Modifiers, false);
                    // The field is pushed while its initializer is translated and popped
                    // afterwards, even when translation throws. CurrentObject is therefore the
                    // enclosing class again when the field is added below.
                    Push(fieldMember);
                    try
                    {
                        if ((item.Initializer is not null) &&
                            ProcessExpression(out CodeExpression fieldInit, item.Initializer.Value))
                        {
                            fieldMember.InitExpression = fieldInit;
                        }
                    }
                    finally
                    {
                        Pop();
                    }
                    var parent = CurrentObject as CodeTypeDeclaration;
                    if (parent is not null)
                    {
                        parent.Members.Add(fieldMember);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a CodeConstructor or a CodeMemberMethod and routes its statements into
        /// method.Statements by pushing that collection before the body is walked. The finally pop
        /// keeps the statement stack balanced when an unsupported statement throws. The method is
        /// added to the object on top of the stack only if that is a class.
        /// </summary>
        protected virtual void ProcessMethodDeclaration(SyntaxNode node)
        {
            var syntax = (BaseMethodDeclarationSyntax)node;
            if (syntax is not null)
            {
                var method = (syntax is ConstructorDeclarationSyntax) ?
                    new CodeConstructor() : new CodeMemberMethod();
                method.Attributes = ConvertMemberAttributes(syntax.Modifiers, false);
                StatementsPush(method.Statements);
                try
                {
                    // The walker gathers ParameterSyntax nodes from the parameter lists it meets
                    // in the declaration, and they become CodeDOM parameters in that order.
                    var visitor = new MethodDeclarationWalker();
                    visitor.Visit(syntax);
                    method.Name = GetMethodName(syntax);
                    foreach (var item in visitor.Parameters)
                    {
                        ProcessMethodParameter(method, item);
                    }
                    // Every child node, including the body block, then goes through ProcessNode,
                    // whose statement cases append to the collection pushed above.
                    foreach (var item in node!.ChildNodes())
                    {
                        ProcessNode(item);
                    }
                }
                finally
                {
                    StatementsPop();
                }
                var parent = CurrentObject as CodeTypeDeclaration;
                if (parent is not null)
                {
                    parent.Members.Add(method);
                }
            }
        }

        /// <summary>
        /// Parameter types come from the written type name rather than from the semantic model, and
        /// then pass through FormatType, so object becomes System.Object. ref and out set the
        /// direction; in and params are not recorded.
        /// </summary>
        protected virtual void ProcessMethodParameter(
            CodeMemberMethod method,
            ParameterSyntax syntax)
        {
            var typeName = CSharpUtils.GetIdentifierName(syntax.Type);
            var typeRef = new CodeTypeReference();
            typeRef.BaseType = FormatType(typeName);
            var parameterName = syntax.Identifier.Text;
            var parameter = new CodeParameterDeclarationExpression(
                typeRef,
                parameterName);
            foreach (var token in syntax.Modifiers)
            {
                switch (token.Kind())
                {
                    case SyntaxKind.RefKeyword:
                        parameter.Direction = FieldDirection.Ref;
                        break;
                    case SyntaxKind.OutKeyword:
                        parameter.Direction = FieldDirection.Out;
                        break;
                }
            }
            method.Parameters.Add(parameter);
        }

        /// <summary>
        /// Opens a CodeNamespace for a block-scoped namespace and adds it to the compilation unit
        /// before its children are walked. It stays pushed on the object stack while the classes
        /// inside are processed.
        /// </summary>
        protected virtual void ProcessNamespace(SyntaxNode? node)
        {
            var space = node as NamespaceDeclarationSyntax;
            if (space is not null)
            {
                var currentNamespace = new CodeNamespace(
                    CSharpUtils.GetIdentifierName(space.Name));
                CompilationUnit.Namespaces.Add(currentNamespace);
                Push(currentNamespace);
                try
                {
                    foreach (var child in node!.ChildNodes())
                    {
                        ProcessNode(child);
                    }
                }
                finally
                {
                    Pop();
                }
            }
        }

        /// <summary>
        /// Dispatches nodes. Declarations go to their builders and statements to ProcessStatements.
        /// Every other node, such as the compilation unit, using directives or attribute lists, is
        /// recursed into so nested declarations are still found.
        /// </summary>
        protected override void ProcessNode(SyntaxNode? node)
        {
            if (node is not null)
            {
                var kind = node.Kind();
                switch (kind)
                {
                    case SyntaxKind.NamespaceDeclaration:
                        ProcessNamespace(node);
                        break;
                    case SyntaxKind.ClassDeclaration:
                        ProcessTypeDeclaration(node);
                        break;
                    case SyntaxKind.FieldDeclaration:
                        ProcessFieldDeclaration(node);
                        break;
                    case SyntaxKind.MethodDeclaration:
                    case SyntaxKind.ConstructorDeclaration:
                        ProcessMethodDeclaration(node);
                        break;
                    case SyntaxKind.ExpressionStatement:
                        // An expression statement passes only its inner expression, so
                        // ProcessStatements sees an InvocationExpression,
                        // SimpleAssignmentExpression or AddAssignmentExpression directly; any
                        // other expression kind throws there.
                        ProcessStatements((node as ExpressionStatementSyntax)!.Expression);
                        break;
                    case SyntaxKind.LocalDeclarationStatement:
                        ProcessStatements(node as LocalDeclarationStatementSyntax);
                        break;
                    case SyntaxKind.IfStatement:
                        ProcessStatements(node as IfStatementSyntax);
                        break;
                    case SyntaxKind.Block:
                        foreach (var child in node.ChildNodes())
                        {
                            ProcessNode(child);
                        }
                        break;
                    default:
                        foreach (var child in node.ChildNodes())
                        {
                            ProcessNode(child);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Translates one statement or statement-level expression and appends it to
        /// CurrentStatement, the collection on top of the statement stack. If no collection is
        /// pushed, the translated statement is dropped. A null input returns at once, and
        /// unsupported kinds throw.
        /// </summary>
        protected virtual void ProcessStatements(SyntaxNode? syntax)
        {
            if (syntax is null)
            {
                return;
            }
            var kind = syntax.Kind();
            switch (kind)
            {
                case SyntaxKind.Block:
                    foreach (var child in syntax.ChildNodes())
                    {
                        ProcessStatements(child);
                    }
                    break;
                case SyntaxKind.InvocationExpression:
                    {
                        ProcessExpression(out CodeExpression expression, (ExpressionSyntax)syntax);
                        if (CurrentStatement is not null)
                        {
                            CurrentStatement.Add(new CodeExpressionStatement(expression));
                        }
                        break;
                    }
                // this.button1.Text = "OK" becomes a CodeAssignStatement with a property reference
                // on the left and a primitive on the right.
                case SyntaxKind.SimpleAssignmentExpression:
                    {
                        var assignment = syntax as AssignmentExpressionSyntax;
                        var assign = new CodeAssignStatement();
                        if (ProcessExpression(out CodeExpression left, assignment!.Left))
                        {
                            assign.Left = left;
                        }
                        if (ProcessExpression(out CodeExpression right, assignment.Right))
                        {
                            assign.Right = right;
                        }
                        if (CurrentStatement is not null)
                        {
                            CurrentStatement.Add(assign);
                        }
                        break;
                    }
                // += is read as an event subscription. The left side must bind to an event, so
                // that CreateReferenceExpression returns the CodeEventReferenceExpression the cast
                // needs. this.button1.Click += new EventHandler(this.button1_Click) becomes an
                // attach statement whose listener is a delegate creation.
                case SyntaxKind.AddAssignmentExpression:
                    {
                        var attach = syntax as AssignmentExpressionSyntax;
                        var attachment = new CodeAttachEventStatement();
                        if (ProcessExpression(out CodeExpression left, attach!.Left))
                        {
                            attachment.Event = (CodeEventReferenceExpression)left;
                        }
                        if (ProcessExpression(out CodeExpression right, attach.Right))
                        {
                            attachment.Listener = right;
                        }
                        if (CurrentStatement is not null)
                        {
                            CurrentStatement.Add(attachment);
                        }
                        break;
                    }
                case SyntaxKind.LocalDeclarationStatement:
                    {
                        var declaration = (LocalDeclarationStatementSyntax)syntax;
                        // The type text is read once and shared by every declarator, so Button a,
                        // b; gives two declarations of the same type, appended in order.
                        string localType = CSharpUtils.GetIdentifierName(declaration.Declaration.Type);
                        // "var" as a type gives a CodeDOM type named "var". A local without an
                        // initializer gets no init expression.
                        foreach (var variable in declaration.Declaration.Variables)
                        {
                            string localName = variable.Identifier.Text;
                            var localVariable = new CodeVariableDeclarationStatement(localType, localName);
                            if (variable.Initializer is not null &&
                                ProcessExpression(out CodeExpression localInit, variable.Initializer.Value))
                            {
                                localVariable.InitExpression = localInit;
                            }
                            if (CurrentStatement is not null)
                            {
                                CurrentStatement.Add(localVariable);
                            }
                        }
                        break;
                    }
                // The condition node is appended before its branches are filled, so it keeps its
                // place in the enclosing list. The true branch then gets its own pushed
                // collection, and a braced body arrives as a Block that is walked statement by
                // statement.
                case SyntaxKind.IfStatement:
                    {
                        var statement = new CodeConditionStatement();
                        var syntaxIf = syntax as IfStatementSyntax;
                        if (ProcessExpression(out CodeExpression condition, syntaxIf!.Condition))
                        {
                            statement.Condition = condition;
                        }
                        if (CurrentStatement is not null)
                        {
                            CurrentStatement.Add(statement);
                        }
                        StatementsPush(statement.TrueStatements);
                        try
                        {
                            ProcessStatements(syntaxIf.Statement);
                        }
                        finally
                        {
                            StatementsPop();
                        }
                        // When there is no else, ProcessStatements gets null and FalseStatements
                        // stays empty. An else clause passes on its inner statement.
                        StatementsPush(statement.FalseStatements);
                        try
                        {
                            ProcessStatements(syntaxIf.Else?.Statement);
                        }
                        finally
                        {
                            StatementsPop();
                        }
                        break;
                    }
                case SyntaxKind.ExpressionStatement:
                    {
                        ProcessExpression(out CodeExpression expression, (syntax as ExpressionStatementSyntax)!.Expression);
                        if (CurrentStatement is not null)
                        {
                            CurrentStatement.Add(new CodeExpressionStatement(expression));
                        }
                        break;
                    }

                default:
                    throw new Exception();
            }
        }

        /// <summary>
        /// Creates a CodeTypeDeclaration named by the identifier and sets partial and the
        /// attributes before the base types. An explicit base list is translated entry by entry
        /// through the type overload, so a generic entry throws.
        /// </summary>
        protected virtual void ProcessTypeDeclaration(SyntaxNode node)
        {
            var type = node as ClassDeclarationSyntax;
            if (type is not null)
            {
                var classDeclaration = new CodeTypeDeclaration(type.Identifier.Text);
                ProcessClassModifiers(classDeclaration, type);
                classDeclaration.Attributes = ConvertMemberAttributes(type.Modifiers, true);
                if (type.BaseList is not null)
                {
                    foreach (var item in type.BaseList.Types)
                    {
                        if (ProcessExpression(out CodeTypeReference typeReference, item.Type))
                        {
                            classDeclaration.BaseTypes.Add(typeReference);
                        }
                    }
                }
                else
                {
                    // Without a base list, the base comes from the semantic model. A designer
                    // partial class whose base Form is written only in the user file still gets
                    // System.Windows.Forms.Form, and a class with no base anywhere gets
                    // System.Object.
                    var declaredType = model.GetDeclaredSymbol(type);
                    if (declaredType is not null && declaredType.BaseType is not null)
                    {
                        classDeclaration.BaseTypes.Add(
                            new CodeTypeReference(GetTypeSymbolName(declaredType)));
                    }
                }
                // Members and nested classes are processed while this class is on the object
                // stack. After the pop, the class is added to CurrentNamespace.
                Push(classDeclaration);
                try
                {
                    foreach (var child in node.ChildNodes())
                    {
                        ProcessNode(child);
                    }
                }
                finally
                {
                    Pop();
                }
                CurrentNamespace.Types.Add(classDeclaration);
            }
        }

        /// <summary>
        /// Resolves each configured assembly name against the search paths, framework path and base
        /// directory for the target framework. Names that resolve to an empty path are dropped, the
        /// rest are loaded as file references, and the designed component's own assembly reference
        /// is appended. The sequence is lazy and is enumerated when the compilation is created.
        /// </summary>
        protected virtual IEnumerable<MetadataReference> GetReferences()
        {
            var assemblies = ReferencedAssemblies;
            var assemblyResolver = new AssemblyReferenceResolver(assemblies.SearchPaths,
                assemblies.FrameworkPath, assemblies.BaseDirectory);
            return assemblies.AssemblyNames
                .Select(
                    x => assemblyResolver.ResolveReference(x, null, true, assemblies.TargetFramework))
                .Where(x => !string.IsNullOrEmpty(x))
                .Select(
                    x => MetadataReference.CreateFromFile(x))
                .Concat(GetDesignedComponentAssemblyReference());
        }

        /// <summary>
        /// Throws DesignerLoadingCompilerErrorsException when any error-severity diagnostic lies in
        /// a tree whose file path is in criticalSourceFilePaths. Warnings, and diagnostics with no
        /// source tree, never stop loading.
        /// </summary>
        protected void VerifyDiagnostics(
            ImmutableArray<Diagnostic> diagnostics,
            IEnumerable<string> criticalSourceFilePaths)
        {
            var typedErrors = diagnostics.Where(
                    x =>
                        x.Severity == DiagnosticSeverity.Error && x.Location.SourceTree is not null &&
                        criticalSourceFilePaths.Contains(x.Location.SourceTree.FilePath));
            if (typedErrors.Any())
            {
                throw new DesignerLoadingCompilerErrorsException(
                    typedErrors.Select(
                        x =>
                        {
                            // The mapped span follows #line directives. Line and character are
                            // zero-based, as in Roslyn's LinePosition.
                            var linePositionSpan = x.Location.GetMappedLineSpan();
                            return new DesignerCompilerError(
                                linePositionSpan.Path,
                                linePositionSpan.StartLinePosition.Line,
                                linePositionSpan.StartLinePosition.Character,
                                x.GetMessage(null));
                        }));
            }
        }

        /// <summary>
        /// Shows the base type with its namespace and containing types, so the designer can resolve it
        /// without the user file's usings. Callers only pass symbols whose base type is known to be non-null.
        /// </summary>
        private static string GetTypeSymbolName(INamedTypeSymbol declaredType)
        {
            return declaredType.BaseType!.ToDisplayString(
                new SymbolDisplayFormat(typeQualificationStyle:
                    SymbolDisplayTypeQualificationStyle.NameAndContainingTypesAndNamespaces));
        }

        /// <summary>
        /// Returns the declared identifier; for a constructor that is the class name. Any other
        /// method-like declaration, such as an operator, gets an empty name.
        /// </summary>
        private string GetMethodName(BaseMethodDeclarationSyntax method)
        {
            switch (method.Kind())
            {
                case SyntaxKind.ConstructorDeclaration:
                    return (method as ConstructorDeclarationSyntax)!.Identifier.Text;
                case SyntaxKind.DestructorDeclaration:
                    return (method as DestructorDeclarationSyntax)!.Identifier.Text;
                case SyntaxKind.MethodDeclaration:
                    return (method as MethodDeclarationSyntax)!.Identifier.Text;
                default:
                    return string.Empty;
            }
        }

        private partial class CSharpUtils
        {
            /// <summary>
            /// Builds dotted text from an expression. An alias-qualified name keeps only its right
            /// part, so global::System yields "System", and a member access is joined recursively,
            /// so a.b.c yields "a.b.c". Identifier names go to the TypeSyntax overload, and any
            /// other kind returns an empty string.
            /// </summary>
            public static string GetIdentifierName(ExpressionSyntax syntax)
            {
                var kind = syntax.Kind();
                switch (kind)
                {
                    case SyntaxKind.IdentifierName:
                        return GetIdentifierName((TypeSyntax)syntax);
                    case SyntaxKind.AliasQualifiedName:
                        return GetIdentifierName((syntax as AliasQualifiedNameSyntax)!.Name);
                    case SyntaxKind.SimpleMemberAccessExpression:
                        var memberAccess = syntax as MemberAccessExpressionSyntax;
                        return string.Format("{0}.{1}",
                            GetIdentifierName(memberAccess!.Expression),
                            GetIdentifierName(memberAccess.Name));
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Collects the ParameterSyntax nodes of each parameter list met during the walk, in visit
        /// order.
        /// </summary>
        private class MethodDeclarationWalker : CSharpSyntaxWalker
        {
            private IList<ParameterSyntax> parameters = new List<ParameterSyntax>();

            /// <summary>
            /// StructuredTrivia depth lets the walk also descend into structured trivia, such as
            /// preprocessor directives and documentation comments.
            /// </summary>
            public MethodDeclarationWalker()
                : base(SyntaxWalkerDepth.StructuredTrivia)
            {
            }

            public IList<ParameterSyntax> Parameters => parameters;

            public override void VisitParameterList(ParameterListSyntax node)
            {
                base.VisitParameterList(node);
                foreach (var item in node.Parameters)
                {
                    parameters.Add(item);
                }
            }
        }

        /// <summary>
        /// Records the name of each using directive met during the walk, in source order, including
        /// those inside namespace blocks.
        /// </summary>
        private class UsingDeclarationWalker : CSharpSyntaxWalker
        {
            private IList<string> usingList = new List<string>();

            public UsingDeclarationWalker()
                : base(SyntaxWalkerDepth.StructuredTrivia)
            {
            }

            public IList<string> UsingList => usingList;

            /// <summary>
            /// Base traversal runs before the name is added. The name text comes from
            /// CSharpUtils.GetIdentifierName on the directive's Name.
            /// </summary>
            public override void VisitUsingDirective(UsingDirectiveSyntax node)
            {
                base.VisitUsingDirective(node);
                usingList.Add(CSharpUtils.GetIdentifierName(node.Name));
            }
        }
    }
}

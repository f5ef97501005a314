/*
 * The Visual Basic repository: VB blocks for dividers and outlining, VB argument lists for
 * parameter info, and what a member access ('.') lists its members of.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using Microsoft.CodeAnalysis.VisualBasic;
using Microsoft.CodeAnalysis.VisualBasic.Syntax;

namespace Veldevik.Syntax.Parsers.Roslyn.CodeCompletion
{
    using SyntaxNode = Microsoft.CodeAnalysis.SyntaxNode;

    /// <summary>
    /// Code completion repository for Visual Basic.
    /// </summary>
    public class VbRepository : RoslynRepository
    {
        public VbRepository(RoslynParser parser, IRoslynSolution solution, bool caseSensitive)
            : base(parser, solution, caseSensitive)
        {
        }

        public override bool IsContentDivider(SyntaxNode node, out TextSpan span)
        {
            span = node.Span;
            return node is TypeBlockSyntax || node is EnumBlockSyntax || node is MethodBlockBaseSyntax && !(node is AccessorBlockSyntax)
                || node is PropertyBlockSyntax || node is EventBlockSyntax;
        }

        public override bool IsOutlineNode(SyntaxNode node, out TextSpan span)
        {
            span = node.Span;
            return node is NamespaceBlockSyntax || node is TypeBlockSyntax || node is EnumBlockSyntax
                || node is MethodBlockBaseSyntax || node is PropertyBlockSyntax || node is EventBlockSyntax;
        }

        protected override bool FindArguments(SemanticModel model, int position, out IList<IMethodSymbol> methods, out int argumentIndex, out TextSpan span)
        {
            methods = null;
            argumentIndex = 0;
            span = default;
            var token = model.SyntaxTree.GetRoot().FindToken(System.Math.Max(0, position - 1));
            var list = token.Parent?.AncestorsAndSelf().OfType<ArgumentListSyntax>().FirstOrDefault(x => x.OpenParenToken.Span.End <= position
                && (x.CloseParenToken.IsMissing || position <= x.CloseParenToken.SpanStart));
            if (list == null)
                return false;
            span = list.Span;
            argumentIndex = list.Arguments.GetSeparators().Count(x => x.SpanStart < position);
            if (list.Parent is InvocationExpressionSyntax invocation && invocation.Expression != null)
                methods = model.GetMemberGroup(invocation.Expression).OfType<IMethodSymbol>().ToList();
            else if (list.Parent is ObjectCreationExpressionSyntax creation && model.GetTypeInfo(creation).Type is INamedTypeSymbol type)
                methods = type.InstanceConstructors.ToList();
            return methods != null;
        }

        protected override INamespaceOrTypeSymbol GetMemberContainer(SemanticModel model, int position, out bool isStatic)
        {
            isStatic = false;
            var token = model.SyntaxTree.GetRoot().FindToken(System.Math.Max(0, position - 1));
            // Step back over the part of the member name typed after the '.'.
            if (token.IsKind(SyntaxKind.IdentifierToken) && token.Span.End == position)
                token = token.GetPreviousToken();
            if (!token.IsKind(SyntaxKind.DotToken))
                return null;
            ExpressionSyntax left = (token.Parent as MemberAccessExpressionSyntax)?.Expression ?? (ExpressionSyntax)(token.Parent as QualifiedNameSyntax)?.Left;
            if (left == null)
                return null;
            if (model.GetSymbolInfo(left).Symbol is INamespaceOrTypeSymbol named)
            {
                isStatic = true;
                return named;
            }

            return model.GetTypeInfo(left).Type;
        }
    }
}

/*
 * The C# repository: C# declarations for dividers and outlining, C# argument lists for parameter info.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;

namespace Veldevik.Syntax.Parsers.Roslyn.CodeCompletion
{
    using SyntaxNode = Microsoft.CodeAnalysis.SyntaxNode;

    /// <summary>
    /// Code completion repository for C#.
    /// </summary>
    public class CsRepository : RoslynRepository
    {
        public CsRepository(RoslynParser parser, IRoslynSolution solution, bool caseSensitive)
            : base(parser, solution, caseSensitive)
        {
        }

        public override bool IsContentDivider(SyntaxNode node, out TextSpan span)
        {
            span = node.Span;
            return node is BaseTypeDeclarationSyntax || node is DelegateDeclarationSyntax
                || node is BaseMethodDeclarationSyntax || node is BasePropertyDeclarationSyntax;
        }

        public override bool IsOutlineNode(SyntaxNode node, out TextSpan span)
        {
            span = node.Span;
            return node is NamespaceDeclarationSyntax || node is BaseTypeDeclarationSyntax
                || node is BaseMethodDeclarationSyntax || node is BasePropertyDeclarationSyntax || node is AccessorDeclarationSyntax;
        }

        protected override bool FindArguments(SemanticModel model, int position, out IList<IMethodSymbol> methods, out int argumentIndex, out TextSpan span)
        {
            methods = null;
            argumentIndex = 0;
            span = default;
            var token = model.SyntaxTree.GetRoot().FindToken(System.Math.Max(0, position - 1));
            // The innermost argument list that is open at the position: past its '(' and not past its ')'.
            var list = token.Parent?.AncestorsAndSelf().OfType<ArgumentListSyntax>().FirstOrDefault(x => x.OpenParenToken.Span.End <= position
                && (x.CloseParenToken.IsMissing || position <= x.CloseParenToken.SpanStart));
            if (list == null)
                return false;
            span = list.Span;
            argumentIndex = list.Arguments.GetSeparators().Count(x => x.SpanStart < position);
            if (list.Parent is InvocationExpressionSyntax invocation)
                methods = model.GetMemberGroup(invocation.Expression).OfType<IMethodSymbol>().ToList();
            else if (list.Parent is BaseObjectCreationExpressionSyntax creation && model.GetTypeInfo(creation).Type is INamedTypeSymbol type)
                methods = type.InstanceConstructors.Where(x => !x.IsImplicitlyDeclared || x.Parameters.Length == 0).ToList();
            return methods != null;
        }
    }
}

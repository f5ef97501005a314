using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Veldevik.FormDesigner.WinForms
{
    internal partial class CSharpParser
    {
        /// <summary>
        /// Names of type syntax: the text of identifiers and qualified names, and the full CLR name a type
        /// binds to in the semantic model.
        /// </summary>
        private partial class CSharpUtils
        {
            /// <summary>
            /// "a", "a.b.c" for identifiers and qualified names; an alias qualifier is dropped. Other type
            /// syntax (predefined, generic, array ...) gives an empty string.
            /// </summary>
            public static string GetIdentifierName(TypeSyntax syntax)
            {
                switch (syntax?.Kind())
                {
                    case SyntaxKind.IdentifierName:
                        return ((IdentifierNameSyntax)syntax).Identifier.ValueText;
                    case SyntaxKind.QualifiedName:
                        var qualified = (QualifiedNameSyntax)syntax;
                        return GetIdentifierName(qualified.Left) + "." + GetIdentifierName(qualified.Right);
                    case SyntaxKind.AliasQualifiedName:
                        return GetIdentifierName(((AliasQualifiedNameSyntax)syntax).Name);
                }

                return string.Empty;
            }

            /// <summary>
            /// The full CLR name ("System.Windows.Forms.Button", nested "Outer+Inner") of the type the syntax
            /// binds to; the written name when the model cannot bind it.
            /// </summary>
            public static string GetTypeName(ExpressionSyntax syntax, SemanticModel model)
            {
                var type = model?.GetSymbolInfo(syntax).Symbol as ITypeSymbol ?? model?.GetTypeInfo(syntax).Type;
                if (type == null || type.TypeKind == TypeKind.Error)
                    return GetIdentifierName(syntax);

                return GetFullName(type);
            }

            private static string GetFullName(ITypeSymbol type)
            {
                if (type is IArrayTypeSymbol array)
                    return GetFullName(array.ElementType) + "[" + new string(',', array.Rank - 1) + "]";

                if (type.ContainingType != null)
                    return GetFullName(type.ContainingType) + "+" + type.MetadataName;

                var ns = type.ContainingNamespace;
                return ns == null || ns.IsGlobalNamespace ? type.MetadataName : ns.ToDisplayString() + "." + type.MetadataName;
            }
        }
    }
}

using System.CodeDom;
using Veldevik.Common.TypeScript.Types;

namespace Veldevik.FormDesigner.TypeScript
{
    /// <summary>
    /// The declarations half of <see cref="TypeScriptParser" />: classes and method parameters.
    /// </summary>
    internal partial class TypeScriptParser
    {
        /// <summary>
        /// A class becomes a type of the current namespace; its base comes from the extends clause,
        /// and its members are converted while the type is on the stack.
        /// </summary>
        protected virtual void ProcessTypeDeclaration(Node node)
        {
            var typeDeclaration = new CodeTypeDeclaration(node.GetName());
            typeDeclaration.IsClass = true;
            typeDeclaration.TypeAttributes = ConvertTypeAttribuges(node);

            var heritage = node.GetBaseNode();
            if (heritage != null)
            {
                CodeTypeReference baseType;
                if (ProcessExpression(out baseType, heritage.FindNode(SyntaxKind.ExpressionWithTypeArguments, true)))
                    typeDeclaration.BaseTypes.Add(baseType);
            }

            Push(typeDeclaration);
            try
            {
                foreach (var child in node.Children)
                {
                    ProcessNode(child);
                }
            }
            finally
            {
                Pop();
            }

            CurrentNamespace.Types.Add(typeDeclaration);
        }

        /// <summary>
        /// A parameter without a written type is typed as object.
        /// </summary>
        protected virtual void ProcessMethodParameter(CodeMemberMethod method, Node param)
        {
            var type = param.GetTypeName();
            method.Parameters.Add(new CodeParameterDeclarationExpression(
                string.IsNullOrEmpty(type) ? new CodeTypeReference(typeof(object)) : new CodeTypeReference(type),
                param.GetName()));
        }
    }
}

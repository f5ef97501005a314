/*
 * Adds lookup helpers to parsed Python syntax nodes. Each Find method asks FindNode for one Python
 * node type. GetName prefers the value of an identifier attribute over the node's own name.
 * GetSyntaxErrors walks the whole tree depth first and adds every node's errors to the caller's
 * list.
 */
using System.Collections.Generic;
using Veldevik.Syntax.Parsers.Python;
using Veldevik.Syntax;

namespace Veldevik.FormDesigner.Python
{
    public static class NodeExtensions
    {
        public static ISyntaxNode GetBaseNode(this ISyntaxNode node)
        {
            return node.FindNode((int)PythonNodeType.ClassDef);
        }

        public static string GetName(this ISyntaxNode node)
        {
            var nameAttribute = node.FindAttribute(PythonNodeType.Identifier.ToString());
            if(nameAttribute != null)
            {
                return nameAttribute.Value.ToString();
            }
            return node.Name;
        }

        public static ISyntaxNode FindArgumentList(this ISyntaxNode node)
        {
            return node.FindNode((int)PythonNodeType.ArgListExpr);
        }

        public static ISyntaxNode FindSliceList(this ISyntaxNode node)
        {
            var sliceNode = node.FindNode((int)PythonNodeType.SliceList);
            // Falls back to an expression list when no slice list is found, so a null result means
            // neither kind was found.
            return sliceNode ?? node.FindNode((int)PythonNodeType.ExpressionList);
        }

        public static ISyntaxNode FindParamList(this ISyntaxNode node)
        {
            return node.FindNode((int)PythonNodeType.ParamList);
        }

        public static void GetSyntaxErrors(this ISyntaxNode node, IList<ISyntaxError> errors)
        {
            // The null checks let the recursion start from a null node without failing. A node's
            // errors are added before those of its children.
            if (node != null && node.HasErrors)
            {
                foreach (var err in node.ErrorList)
                {
                    errors.Add(err);
                }
            }

            if (node != null && node.HasChildren)
            {
                foreach (var child in node.ChildList)
                {
                    GetSyntaxErrors(child, errors);
                }
            }
        }
    }
}

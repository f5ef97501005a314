/*
 * Finds the symbols a completion request lists from the semantic model. After 'x.' it lists the
 * members of x's type (with its base classes); elsewhere it lists what is visible at the node:
 * block variables, parameters, class members, the module's members, imports and globals, the
 * built-in types and the built-in functions. For a call it gives the called function (or the
 * class's __init__) with the overloads of the same name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Veldevik.Syntax.Parsers.Python.SemanticModel;

namespace Veldevik.Syntax.Parsers.Python.CodeCompletion
{
    public class PythonCodeCompletionService
    {
        private static IPythonSymbol[] builtinFunctions;

        /// <summary>
        /// The symbols to list at <paramref name="position"/>, or null.
        /// </summary>
        public virtual IList<IPythonSymbol> GetContextSymbols(IPythonSemanticModel model, ISyntaxNode node, Point position)
        {
            if (model == null || node == null)
                return null;
            var root = node;
            while (root.Parent != null)
                root = root.Parent;
            var access = FindMemberAccess(root, position);
            if (access != null)
                return GetMembers(model, access.ChildList[0]);
            return GetScopeSymbols(model, node);
        }

        /// <summary>
        /// The functions a call at <paramref name="node"/> may call, or null.
        /// </summary>
        public virtual IList<IPythonSymbol> GetSignatureSymbols(IPythonSemanticModel model, ISyntaxNode node)
        {
            if (model == null || node == null)
                return null;
            var symbol = model.GetSymbol(node);
            if (symbol == null && node.HasChildren)
                symbol = model.GetSymbol(node.ChildList[0]);
            if (symbol is IPythonAliasSymbol alias)
                symbol = alias.ReferenceSymbol;
            if (symbol is IPythonClassSymbol classSymbol && !(symbol is IPythonModuleSymbol))
                symbol = classSymbol.Constructor;
            var method = symbol as IPythonMethodSymbol;
            if (method == null)
                return null;
            var result = new List<IPythonSymbol>();
            if (method.ContainingSymbol is IPythonClassSymbol owner)
            {
                foreach (var member in owner.Members)
                {
                    if (member is IPythonMethodSymbol && member.Name == method.Name)
                        result.Add(member);
                }
            }
            if (!result.Contains(method))
                result.Add(method);
            return result;
        }

        /// <summary>
        /// The members of the type of <paramref name="target"/> (the expression before the dot).
        /// </summary>
        protected virtual IList<IPythonSymbol> GetMembers(IPythonSemanticModel model, ISyntaxNode target)
        {
            var type = model.GetSymbolType(target, out bool isStatic) as IPythonClassSymbol;
            if (type == null)
                return null;
            // Calling a class gives an instance.
            if (target.NodeType == (int)PythonNodeType.InvocationExpression)
                isStatic = false;
            var result = new List<IPythonSymbol>();
            var names = new HashSet<string>();
            var visited = new HashSet<IPythonClassSymbol>();
            for (var cls = type; cls != null && visited.Add(cls); cls = cls.BaseType)
            {
                foreach (var member in cls.Members)
                {
                    if (member.Name == ".ctor" || names.Contains(member.Name))
                        continue;
                    // .NET types list their static members through the type and the others through an instance.
                    if (cls is IronPythonTypeSymbol && !(member is IPythonTypeSymbol) && member.IsStatic != isStatic)
                        continue;
                    names.Add(member.Name);
                    result.Add(member);
                }
            }
            return result;
        }

        /// <summary>
        /// The symbols visible at <paramref name="node"/>.
        /// </summary>
        protected virtual IList<IPythonSymbol> GetScopeSymbols(IPythonSemanticModel model, ISyntaxNode node)
        {
            var result = new List<IPythonSymbol>();
            var names = new HashSet<string>();
            for (var current = node; current != null; current = current.Parent)
            {
                var symbol = model.GetSymbol(current);
                if (symbol is IPythonBlockSymbol block)
                    AddSymbols(result, names, block.BlockMembers);
                else if (symbol is IPythonMethodSymbol method && current.NodeType == (int)PythonNodeType.Method)
                    AddSymbols(result, names, method.Parameters);
                else if (symbol is IPythonModuleSymbol module && current.Parent == null)
                {
                    AddSymbols(result, names, module.Members);
                    AddSymbols(result, names, module.Imports);
                    foreach (var import in module.Imports)
                        AddSymbols(result, names, import.Declarations.Values.Select(import.FindDeclaration));
                    AddSymbols(result, names, module.GlobalVariables.Values);
                    AddSymbols(result, names, module.GlobalTypes);
                }
                else if (symbol is IPythonClassSymbol cls && current.NodeType == (int)PythonNodeType.Class)
                    AddSymbols(result, names, cls.Members);
            }
            AddSymbols(result, names, new IPythonSymbol[]
            {
                PythonPrimitiveTypeSymbol.IntType, PythonPrimitiveTypeSymbol.FloatType,
                PythonPrimitiveTypeSymbol.BoolType, PythonPrimitiveTypeSymbol.StringType,
                PythonObjectTypeSymbol.ObjectType, PythonObjectTypeSymbol.ListType,
                PythonObjectTypeSymbol.DictType, PythonObjectTypeSymbol.TupleType,
                PythonObjectTypeSymbol.SetType, PythonObjectTypeSymbol.RangeType,
            });
            AddSymbols(result, names, BuiltinFunctions);
            return result;
        }

        /// <summary>
        /// Python's built-in functions (print, len, enumerate ...): the names the classifier colours as functions.
        /// </summary>
        private static IPythonSymbol[] BuiltinFunctions =>
            builtinFunctions ?? (builtinFunctions = PythonClassifier.KnownFunctions.Keys.Select(name => (IPythonSymbol)new PythonMethodSymbol(name, null)).ToArray());

        private static void AddSymbols<T>(IList<IPythonSymbol> result, ISet<string> names, IEnumerable<T> symbols)
            where T : IPythonSymbol
        {
            foreach (var symbol in symbols)
            {
                if (symbol != null && !string.IsNullOrEmpty(symbol.Name) && names.Add(symbol.Name))
                    result.Add(symbol);
            }
        }

        /// <summary>
        /// The innermost attribute access ('x.name') whose name part holds the position.
        /// </summary>
        private static ISyntaxNode FindMemberAccess(ISyntaxNode node, Point position)
        {
            ISyntaxNode result = null;
            if (node.NodeType == (int)PythonNodeType.MemberAccessExpression && node.HasChildren)
            {
                var name = node.FindAttribute(PythonNodeType.Name.ToString());
                var start = name != null ? name.Position : node.ChildList[0].Range.EndPoint;
                var end = node.Range.EndPoint;
                if (Compare(start, position) <= 0 && Compare(position, end) <= 0)
                    result = node;
            }
            if (node.HasChildren)
            {
                foreach (var child in node.ChildList)
                {
                    var found = FindMemberAccess(child, position);
                    if (found != null)
                        return found;
                }
            }
            return result;
        }

        private static int Compare(Point a, Point b)
        {
            return a.Y != b.Y ? a.Y.CompareTo(b.Y) : a.X.CompareTo(b.X);
        }
    }
}

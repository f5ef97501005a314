/*
 * Extension helpers over syntax nodes and symbols that find a node's source file, identifier span
 * and documentation, and build symbol locations from either a node or a symbol. Name spans come
 * from node attributes, falling back to the whole node range. IsValidReference uses these spans to
 * decide whether a position falls on a usable reference.
 */
using System;
using System.Drawing;
using System.IO;
using Veldevik.Common;
using Veldevik.Syntax.Parsers.Python;

namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
    public static class SyntaxNodeExtensions
    {
        public static string GetFileName(this ISyntaxNode node)
        {
            // Climbs parent links to the nearest Unit node and returns its File Specifier
            // attribute; if no Unit is reached, the result is an empty string.
            while (node != null)
            {
                if (node.NodeType == (Int32)PythonNodeType.Unit)
                    return node.GetAttrValue("File Specifier");
                node = node.Parent;
            }
            return string.Empty;
        }

        public static string GetAttrValue(this ISyntaxNode node, string attribute)
        {
            var attr = node.FindAttribute(attribute);
            // Yields null when the attribute or its value is missing.
            return attr?.Value?.ToString();
        }

        public static SymbolLocation CreateSymbolLocation(this ISyntaxNode node, IPythonSymbol symbol)
        {
            var posn = node.GetNameRange();
            // In the point, X is taken as the column and Y as the line.
            return new SymbolLocation
            {
                FileName = node.GetFileName(),
                Column = posn.StartPoint.X,
                Line = posn.StartPoint.Y,
                Symbol = symbol
            };
        }

        public static SymbolLocation CreateSymbolLocation(this IPythonSymbol symbol)
        {
            return new SymbolLocation
            {
                FileName = symbol.ContainingModule?.FileName,
                Column = symbol.Location.X,
                Line = symbol.Location.Y,
                Symbol = symbol
            };
        }

        public static IRange GetNameRange(this ISyntaxNode node)
        {
            var range = node.GetIdentifierRange();
            return range ?? node.Range;
        }

        public static Point GetNamePosition(this ISyntaxNode node)
        {
            var range = node.GetIdentifierRange();
            return range?.StartPoint ?? node.Position;
        }

        public static string GetDescription(this ISyntaxNode node)
        {
            var attr = node.FindAttribute("Doc Comment");
            return attr?.Value.ToString();
        }

        public static string GetReferenceName(this ISyntaxNode node)
        {
            string name = node.Name;
            // Only a qualified name loses a single leading dot, so ".mod" becomes "mod".
            if (node.NodeType == (Int32)PythonNodeType.QualifiedName && name.StartsWith("."))
                return name.Substring(1);
            return name;
        }

        public static bool IsValidReference(this ISyntaxNode node, Point position)
        {
            if (node == null)
                return false;

            if ((PythonNodeType)node.NodeType == PythonNodeType.Unit)
                return false;

            if (IsStatementNode(node))
                return false;

            var identRange = node.GetIdentifierRange();
            // A position inside the node but off its identifier span is rejected, while a position
            // outside the node range entirely still passes.
            if (identRange != null && IsPosInRange(position, node.Range) && !IsPosInRange(position, identRange))
                return false;

            return true;
        }

        #region Private Methods
        private static IRange GetIdentifierRange(this ISyntaxNode node)
        {
            var attr = node.FindAttribute("Qualified Identifier");
            if (attr != null && attr.Value is ISyntaxNode ident)
                return new Range(attr.Position, ident.Range.EndPoint);

            attr = node.FindAttribute(PythonNodeType.Name.ToString());
            if (attr != null)
                return new Range(attr.Position, new Point(attr.Position.X + attr.Value.ToString().Length, attr.Position.Y));

            return null;
        }

        private static bool IsStatementNode(ISyntaxNode node)
        {
            return node.NodeType >= 30 && node.NodeType <= 54;
        }

        private static bool IsPosInRange(Point pt, IRange rng)
        {
            // Both ends are inclusive, and a point on a line strictly between the start and end
            // lines counts regardless of its column.
            if (pt.Y > rng.StartPoint.Y || (pt.Y == rng.StartPoint.Y && pt.X >= rng.StartPoint.X))
            {
                if (pt.Y < rng.EndPoint.Y || (pt.Y == rng.EndPoint.Y && pt.X <= rng.EndPoint.X))
                    return true;
            }
            return false;
        }
        #endregion
    }
}

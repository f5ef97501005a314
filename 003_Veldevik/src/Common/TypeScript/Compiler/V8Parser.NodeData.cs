/*
 * Converts a dynamic JavaScript syntax node from V8 into a NodeData tree, recursing through its
 * children when asked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Veldevik.Common.TypeScript.Types;
using Microsoft.ClearScript.V8;
using Microsoft.ClearScript;
using System.Dynamic;

namespace Veldevik.Common.TypeScript.Compiler
{
    /// <summary>
    /// Represents a TypeScript parser based on V8.
    /// </summary>
    public partial class V8Parser : IDisposable
    {
        static NodeData GetNodeData(dynamic node, bool recursive = true)
        {
            List<NodeData> list = null;
            // When recursive is false, or the node has no children, the children array passed on
            // stays null, not empty.
            if (recursive)
            {
                dynamic children = node.children;
                // ClearScript yields Undefined for a missing JavaScript property, so both checks
                // are needed.
                if (!(children == null || children is Undefined))
                {
                    list = new List<NodeData>();
                    foreach (var child in children)
                        list.Add(GetNodeData(child, recursive));
                }
            }

            // An undefined name becomes an empty string, and the numeric kind is cast to
            // SyntaxKind.
            return new NodeData(
                               node.name is Undefined ? string.Empty : node.name,
                               node.start,
                               node.end,
                               (SyntaxKind)node.kind,
                               node.text,
                               list?.ToArray());
        }
    }
}

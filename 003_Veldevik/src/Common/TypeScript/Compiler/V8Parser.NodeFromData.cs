/*
 * Recursively turns dynamic parse data from the V8 engine into a Node tree, building children
 * before their parent and then linking them back.
 */
using System;
using System.Collections.Generic;
using Veldevik.Common.TypeScript.Types;
using Microsoft.ClearScript.V8;
using System.Runtime.CompilerServices;
using Microsoft.ClearScript;
using System.Collections.Concurrent;

namespace Veldevik.Common.TypeScript.Compiler
{
	public partial class V8Parser : IDisposable
	{
        private static Node MakeNodeFromData(dynamic data)
        {
            List<Node> children = new List<Node>();

            foreach (dynamic  n in data.children)
            {
                children.Add(MakeNodeFromData(n));
            }

            Node.NodeName nodeName = null;

            dynamic name = data.name;

            // A missing name can come back as null or as ClearScript's Undefined, and either one
            // leaves nodeName null.
            if (name != null && !(name is Undefined))
                nodeName = new Node.NodeName(name);

            var result = new Node(data.text, data.start, data.end, (SyntaxKind)data.kind, children, nodeName);

            // Parent links are set only here because each child is built before its parent node
            // exists.
            foreach (var child in children)
                child.Parent = result;

            return result;
        }
	}
}

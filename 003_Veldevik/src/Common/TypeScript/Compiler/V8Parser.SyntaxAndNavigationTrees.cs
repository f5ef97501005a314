/*
 * Forwards per-file queries to the script-side parser object and converts its results into .NET
 * types: structure guide nodes, navigation trees, a syntax tree whose root has no parent, and the
 * source text.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Veldevik.Common.TypeScript.Types;

namespace Veldevik.Common.TypeScript.Compiler
{
    public partial class V8Parser : IDisposable
    {
        public IList<NodeData> GetStructureGuideNode(string fileName)
        {
            var nodes = parser.getStructureGuideNode(fileName);
            // A script null and ClearScript's Undefined are both treated as no result, so the
            // method returns null rather than an empty list.
            if (nodes != null && !(nodes is Microsoft.ClearScript.Undefined))
            {
                var list = new List<NodeData>();
                for (var i = 0; i < nodes.length; i++)
                    list.Add(GetNodeData(nodes[i], false));
                return list;
            }
            return null;
        }

        public async Task<NavigationTree> GetNavigationTreeAsync(string fileName)
        {
            var c = parser.getNavigationTree(fileName);
            return GetNavigationTree(c);
        }

        public NavigationTree GetNavigationTree(string fileName)
        {
            var c = parser.getNavigationTree(fileName);
            return GetNavigationTree(c);
        }

        public Node GetSyntaxTreeData(string fileName)
        {
            var data = parser.getSyntaxTreeData(fileName);
            Node resRoot = MakeNodeFromData(data);
            // The returned root always has a null Parent, whatever MakeNodeFromData assigned.
            resRoot.Parent = null;
            return resRoot;
        }

        public string GetText(string fileName)
        {
            var data = parser.getSourceFile(fileName);
            return data.text;
        }
    }
}

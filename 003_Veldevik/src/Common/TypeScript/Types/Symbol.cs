/*
 * Lazy view of a script-engine symbol held as a dynamic value; its properties read JS members on
 * first use and cache them in private fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Veldevik.Common.TypeScript.Native;

namespace Veldevik.Common.TypeScript.Types
{
    public class Symbol
    {
        private SymbolFlags? flags;
        private Symbol parent;
        private IReadOnlyList<Node> declarations;
        private string escapedName;
        private bool parentEvaluated;

        public Symbol(dynamic jsSymbol)
        {
            JsSymbol = jsSymbol;
        }

        public SymbolFlags Flags
        {
            get
            {
                if (flags == null)
                    flags = (SymbolFlags)(int)JsSymbol.flags;
                return flags.Value;
            }
        }

        public Symbol Parent
        {
            get
            {
                if (!parentEvaluated)
                {
                    var result = JsSymbol.parent;
                    // Undefined leaves parent null, so parentEvaluated, not null, marks the lookup
                    // as done and stops repeat engine calls.
                    if (!(result is Microsoft.ClearScript.Undefined))
                        parent = new Symbol(result);
                    parentEvaluated = true;
                }

                return parent;
            }
        }

        public string EscapedName
        {
            get
            {
                // A null name isn't cached, so it is fetched again on every read.
                if (escapedName == null)
                    escapedName = JsSymbol.escapedName;
                return escapedName;
            }
        }

        public IReadOnlyList<Node> Declarations
        {
            get
            {
                if (declarations == null)
                    declarations = ((IEnumerable<Node>)ParserProxyHelpers.JsArrayToEnumerable(
                        JsSymbol.declarations, new Func<dynamic, Node>(x => new Node(x, null, null)))).ToArray();
                return declarations;
            }
        }

        // ReSharper disable once ReturnTypeCanBeEnumerable.Global
        internal dynamic JsSymbol { get; }
    }
}

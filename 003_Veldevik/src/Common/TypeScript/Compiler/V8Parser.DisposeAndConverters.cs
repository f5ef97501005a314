using Veldevik.Common.TypeScript.Native;
using Veldevik.Common.TypeScript.Types;
using Microsoft.ClearScript.V8;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Veldevik.Common.TypeScript.Compiler
{
    /// <summary>
    /// Provides properties and methods which allow getting information about various syntax code hints: formatting, navigation, etc.
    /// </summary>
    public partial class V8Parser : IDisposable
    {
        /// <summary>
        /// Converts a dynamic array of objects to a list of <see cref="T:Veldevik.Common.TypeScript.Types.TextChange" />.
        /// </summary>
        /// <returns>The list of changes.</returns>
        /// <param name="fileName">The name of the file that must be already present and that the changes are for.</param>
        /// <param name="action">The function that creates the result of the formatting function calls.</param>
        public IEnumerable<TextChange> GetFormattingEditsImplementation(string fileName, Func<dynamic> action)
        {
            // The script call runs once here, and the edits are read from its returned JavaScript
            // array.
            dynamic dynWithEdits = action();

            Func<dynamic, TextChange> func;
            // Each edit keeps the script's span and newText as they are; the span is converted but
            // not adjusted.
            func = x => new TextChange(ParserProxyHelpers.GetTextSpan(x.span), x.newText);

            return ParserProxyHelpers.JsArrayToEnumerable(dynWithEdits, func);
        }

        /// <summary>
        /// Releases all resource used by the <see cref="T:Veldevik.Common.TypeScript.Compiler.V8Parser" /> object.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The parser reference is cleared before the engine is released, so it is not held
                // while the engine is disposed.
                parser = null;
                if (engine != null)
                {
                    engine.Dispose();
                    // Nulling the engine makes a second Dispose call skip the engine.
                    engine = null;
                }
            }
        }

        /// <summary>
        /// Gets the navigation tree of the specified parsed tree.
        /// </summary>
        /// <param name="tree">The parsed tree.</param>
        /// <param name="recursive">The strategy of searching.</param>
        /// <returns>The navigation tree.</returns>
        static NavigationTree GetNavigationTree(dynamic tree, bool recursive = true)
        {
            IEnumerable<NavigationTree> childTrees = null;
            if (recursive)
            {
                Func<dynamic, NavigationTree> func;
                // Each child is built with the same recursive flag, so the whole childItems
                // subtree is converted before this node is returned.
                func = x => (NavigationTree)GetNavigationTree(x, recursive);

                childTrees = ParserProxyHelpers.JsEnumerableToEnumerable(tree.childItems, func);
            }

            Func<dynamic, TextSpan> spanFunc;
            spanFunc = (x =>ParserProxyHelpers.GetTextSpan(x));

            IEnumerable<TextSpan> spans = ParserProxyHelpers.JsEnumerableToEnumerable(tree.spans, spanFunc);
            // Child trees stay null rather than empty when the call is non-recursive, so callers
            // can tell "not searched" apart from "no children".
            return new NavigationTree((string)tree.text, new ScriptElementKind((string)tree.kind), (string)tree.kindModifiers, spans.ToArray(), childTrees == null ? null : childTrees.ToArray());
        }
    }
}

/*
 * Builds a NavigationBarItem from a dynamic JavaScript navigation-bar object, converting its spans
 * with ParserProxyHelpers and, when asked, its child items by calling itself on each.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Runtime.CompilerServices;
using Veldevik.Common.TypeScript.Native;
using Veldevik.Common.TypeScript.Types;

namespace Veldevik.Common.TypeScript.Compiler
{
    public partial class V8Parser : IDisposable
    {
        static NavigationBarItem GetNavigationBarItem(dynamic item, bool recursive = true)
        {
            // When recursive is false this stays null, so the result gets a null child array
            // rather than an empty one.
            IEnumerable<NavigationBarItem> childItems = null;
            // The flag is passed to each nested call, so children are converted at every depth.
            if (recursive)
                childItems = ParserProxyHelpers.JsEnumerableToEnumerable(item.childItems, new Func<dynamic, NavigationBarItem>(x => GetNavigationBarItem(x, recursive)));
            IEnumerable<TextSpan> spans = ParserProxyHelpers.JsEnumerableToEnumerable(item.spans, new Func<dynamic, TextSpan>(x =>
            {
                return ParserProxyHelpers.GetTextSpan(x);
            }));
            var text = (string)item.text;
            var kind = new ScriptElementKind((string)item.kind);
            var kindModifiers = (string)item.kindModifiers;
            // ToArray forces the converted spans and children into arrays here.
            return new NavigationBarItem(text, kind, kindModifiers, spans.ToArray(), childItems != null ? childItems.ToArray() : null, (int)item.indent, (bool)item.bolded, (bool)item.grayed);
        }
    }
}

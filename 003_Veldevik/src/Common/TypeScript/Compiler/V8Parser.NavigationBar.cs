/*
 * Wraps a script-side parser object, turning its navigation-bar results into lists of
 * NavigationBarItem and its smart-format lookup into NodeData or null.
 */
using System;
using System.Collections.Generic;
using Microsoft.ClearScript;
using Microsoft.ClearScript.V8;
using Veldevik.Common.TypeScript.Types;
using System.Threading.Tasks;

namespace Veldevik.Common.TypeScript.Compiler
{
    public partial class V8Parser : IDisposable
    {
        public async Task<IEnumerable<NavigationBarItem>> GetNavigationBarItemsAsync(string fileName)
        {
            // Each script item goes through GetNavigationBarItem into a new list, so callers get
            // converted items rather than the script collection itself.
            var scriptItems = parser.getNavigationBarItems(fileName);
            var items = new List<NavigationBarItem>();
            foreach (var scriptItem in scriptItems)
            {
                items.Add(GetNavigationBarItem(scriptItem));
            }
            return items;
        }

        /// <summary>
        /// Does the same conversion as the async method above, returning the list directly.
        /// </summary>
        public IEnumerable<NavigationBarItem> GetNavigationBarItems(string fileName)
        {
            var scriptItems = parser.getNavigationBarItems(fileName);
            var items = new List<NavigationBarItem>();
            foreach (var scriptItem in scriptItems)
            {
                items.Add(GetNavigationBarItem(scriptItem));
            }
            return items;
        }
        public NodeData GetSmartFormatSymbol(string fileName, int pos)
        {
            var b = parser.getSmartFormatSymbol(fileName, pos);
            // ClearScript can hand back a JavaScript undefined as Undefined, so both it and null
            // yield null; anything else goes to GetNodeData with false.
            return (b != null && !(b is Undefined)) ? GetNodeData(b, false) : null;
        }
    }
}

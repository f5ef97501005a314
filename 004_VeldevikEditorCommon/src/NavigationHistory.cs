using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Veldevik.Editor.Common
{
    /// <summary>
    /// Implements a navigation history in the project.
    /// </summary>
    public class NavigationHistory
    {
        /// <summary>
        /// The menu shows at most this many entries, a window roughly centred on the current one.
        /// </summary>
        private const int MaxVisibleHistory = 13;
        /// <summary>
        /// A value of -1 means there is no current entry.
        /// </summary>
        private int currentHistoryIndex = -1;
        /// <summary>
        /// Nesting depth of BeginUpdate/EndUpdate; while it is above zero, ClearCurrentHistory does
        /// nothing.
        /// </summary>
        private int historyUpdateCount;
        /// <summary>
        /// Newest first: AddToHistory inserts at index 0, so higher indices hold older locations.
        /// </summary>
        private List<KeyValuePair<string, Veldevik.Common.SymbolLocation>> history =
            new List<KeyValuePair<string, Veldevik.Common.SymbolLocation>>();
        /// <summary>
        /// History index of the first menu item, used by relative updates.
        /// </summary>
        private int lastOffset;

        /// <summary>
        /// Gets next history symbol location from the history list.
        /// </summary>
        /// <param name="pair">KeyValuePair with string and location.</param>
        /// <returns>Current history index. -1, if current position is unchanged.</returns>
        public int GetNextHistory(ref KeyValuePair<string, Veldevik.Common.SymbolLocation> pair)
        {
            // Moves to an older entry; returns -1 at the oldest entry or when there is no current
            // entry.
            if (currentHistoryIndex >= 0 && currentHistoryIndex < history.Count - 1)
            {
                pair = history[currentHistoryIndex + 1];
                return currentHistoryIndex + 1;
            }

            return -1;
        }

        /// <summary>
        /// Gets previous history symbol location from the history list.
        /// </summary>
        /// <param name="pair">KeyValuePair with string and location.</param>
        /// <returns>Current history index. -1, if current position is unchanged.</returns>
        public int GetPrevHistory(ref KeyValuePair<string, Veldevik.Common.SymbolLocation> pair)
        {
            // Moves to a newer entry; returns -1 at the newest entry.
            if (currentHistoryIndex > 0 && currentHistoryIndex < history.Count)
            {
                pair = history[currentHistoryIndex - 1];
                return currentHistoryIndex - 1;
            }

            return -1;
        }

        /// <summary>
        /// Adds new item to the history list.
        /// </summary>
        /// <param name="location">Location to add.</param>
        /// <param name="text">Text at the location.</param>
        public void AddToHistory(Veldevik.Common.SymbolLocation location, string text)
        {
            string formattedText = GetFormattedHistoryString(location, text);

            foreach (var pair in history)
            {
                // Duplicates are matched on the formatted text alone, using a culture-sensitive,
                // case-sensitive comparison, so the same file name and line in another folder
                // counts as the same entry.
                if (string.Compare(pair.Key, formattedText) == 0)
                    return; // ignore insert where it already exists.
            }

            // currentHistoryIndex is left unchanged; the menu and buttons change only through
            // UpdateHistory.
            history.Insert(0, new KeyValuePair<string, Veldevik.Common.SymbolLocation>(formattedText, location));
        }

        /// <summary>
        /// Saves current position to the history.
        /// </summary>
        /// <param name="position">Editor position to save.</param>
        /// <param name="fileName">File name of the file to save.</param>
        /// <param name="code">The currenttext line.</param>
        public void SaveCurrentLocationToHistory(Point position, string fileName, string code)
        {
            Veldevik.Common.SymbolLocation location = new Veldevik.Common.SymbolLocation();

            location.Column = position.X;
            location.Line = position.Y;
            location.FileName = fileName;

            // The scan runs down from index 40, which exists since Length > 40. A space at index
            // 35 keeps 35 characters. char.IsSeparator matches spaces but not tabs.
            if (code.Length > 40)
            {
                // attempt to cut on a space, tab or some other punctuation.
                int count = 40;
                for (;count > 0 ;count--)
                {
                    char ch = code[count];
                    if (char.IsSeparator(ch) || char.IsPunctuation(ch))
                        break;
                }

                // A break at index 0 or 1 would leave almost nothing, so the full 40 characters
                // are kept.
                if (count <= 1)
                    count = 40; // words are generally smaller than 40 chars.

                code = code.Substring(0, count).TrimEnd(null);
            }

            AddToHistory(location, code);
        }

        /// <summary>
        /// Clear all history.
        /// </summary>
        /// <param name="items">Navigation menu items.</param>
        /// <param name="backward">Left toolbar button.</param>
        /// <param name="forward">Right toolbar button.</param>
        public void ClearHistory(ToolStripItemCollection items, ToolStripItem backward, ToolStripItem forward)
        {
            history.Clear();
            UpdateHistory(items, -1, backward, forward);
        }

        /// <summary>
        /// Clear current history.
        /// </summary>
        /// <param name="items">Navigation menu items.</param>
        /// <param name="backward">Left toolbar button.</param>
        /// <param name="forward">Right toolbar button.</param>
        public void ClearCurrentHistory(ToolStripItemCollection items, ToolStripItem backward, ToolStripItem forward)
        {
            if (historyUpdateCount > 0)
                return;

            if (currentHistoryIndex <= 0)
                return;

            // Drops every entry newer than the current one. From index 3, entries 2, 1 and 0 go,
            // and the current entry becomes index 0.
            while (currentHistoryIndex > 0)
            {
                history.RemoveAt(currentHistoryIndex - 1);
                currentHistoryIndex--;
            }

            UpdateHistory(items, 0, backward, forward);
        }

        /// <summary>
        /// Updates history and navigation buttons status.
        /// </summary>
        /// <param name="items">Navigation menu items.</param>
        /// <param name="newIndex">New index to use.</param>
        /// <param name="backward">Left toolbar button.</param>
        /// <param name="forward">Right toolbar button.</param>
        public void UpdateHistory(ToolStripItemCollection items, int newIndex, ToolStripItem backward, ToolStripItem forward)
        {
            UpdateHistory(items, newIndex, backward, forward, false);
        }

        /// <summary>
        /// Updates history and navigation buttons status.
        /// </summary>
        /// <param name="items">Navigation menu items.</param>
        /// <param name="newIndex">New index to use.</param>
        /// <param name="backward">Left toolbar button.</param>
        /// <param name="forward">Right toolbar button.</param>
        /// <param name="relative">Use the last known value and add it to the newIndex. This is helpful if the new history list is completely new.</param>
        public void UpdateHistory(ToolStripItemCollection items, int newIndex, ToolStripItem backward, ToolStripItem forward, bool relative)
        {
            // With relative set and lastOffset 5, newIndex 2 becomes 7. The result is clamped to
            // the last entry, and an empty history gives -1.
            currentHistoryIndex = System.Math.Min(((this.lastOffset > 0) & relative) ? lastOffset + newIndex : newIndex, this.history.Count - 1);

            int offset = 0;
            bool refresh = false;

            if (history.Count > MaxVisibleHistory)
            {
                // The window starts 6 entries (13 / 2) before the current one; a current index of
                // 10 shows entries 4 to 16.
                offset = System.Math.Max(0, currentHistoryIndex - (MaxVisibleHistory / 2));
            }

            // A short history is rebuilt only when its count differs from the menu's.
            refresh = (history.Count <= MaxVisibleHistory) && (history.Count != items.Count);

            lastOffset = offset;

            if (history.Count > offset)
            {
                if (items.Count > 0)
                {
                    // The menu is also rebuilt when its first item no longer matches
                    // history[offset]; line, column and file name are compared.
                    KeyValuePair<string, Veldevik.Common.SymbolLocation> pair = history[offset];

                    if (items.Count > 0)
                    {
                        Veldevik.Common.SymbolLocation? firstLocation = items.Count > 0 ? items[0].Tag as Veldevik.Common.SymbolLocation : null;

                        if (firstLocation is not null)
                        {
                            if ((pair.Value.Line != firstLocation.Line) || (pair.Value.Column != firstLocation.Column) || (pair.Value.FileName != firstLocation.FileName))
                            {
                                refresh = true;
                            }
                        }
                    }
                }
            }

            if (refresh)
            {
                items.Clear();
                for (int i = offset; i < history.Count; i++)
                {
                    if (items.Count >= MaxVisibleHistory)
                        break;

                    KeyValuePair<string, Veldevik.Common.SymbolLocation> pair = history[i];
                    ToolStripMenuItem menu = new System.Windows.Forms.ToolStripMenuItem(pair.Key);
                    menu.Tag = pair.Value;
                    items.Add(menu);
                }
            }

            // Update the checks
            for (int i = 0; i < items.Count; i++)
            {
                ((ToolStripMenuItem)items[i]).Checked = (i == (currentHistoryIndex - offset));
            }

            // Backward is enabled when an older entry exists, forward when a newer one does.
            backward.Enabled = history.Count > 0 && currentHistoryIndex < history.Count - 1;
            forward.Enabled = history.Count > 0 && currentHistoryIndex > 0;
        }

        /// <summary>
        /// Disable automatic updates of <see cref="ClearCurrentHistory"/>.
        /// </summary>
        /// <returns>Updates counter.</returns>
        public int BeginUpdate()
        {
            this.historyUpdateCount++;
            return this.historyUpdateCount;
        }

        /// <summary>
        /// Decrements the updates counter.
        /// </summary>
        /// <returns>Updates counter.</returns>
        public int EndUpdate()
        {
            this.historyUpdateCount--;
            return this.historyUpdateCount;
        }

        private string GetFormattedHistoryString(Veldevik.Common.SymbolLocation location, string text)
        {
            string shortFileName = Path.GetFileName(location.FileName);
            // Gives, for example, "Form1.cs:12 - Foo()"; the line is shown as stored, without
            // adjustment.
            return string.Format("{0}:{1} - {2}", shortFileName, location.Line, text.Trim());
        }
    }
}

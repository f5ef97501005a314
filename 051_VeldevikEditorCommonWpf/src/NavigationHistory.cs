/*
 * Keeps a list of visited symbol locations, newest at index 0, with a current index into it, and
 * mirrors a window of that list into a menu's items. Entries come from
 * SaveCurrentLocationToHistory or AddToHistory, and they are labelled and deduplicated by file
 * name, line and text. UpdateHistory sets the current index, rebuilds the menu when needed, checks
 * the current item and enables the backward and forward controls. GetNextHistory and
 * GetPrevHistory read the neighbours without moving the index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using Veldevik.Common;
using Veldevik.Common.Wpf;

namespace Veldevik.Editor.Common.Wpf
{
    public class NavigationHistory
    {
        /// <summary>
        /// Menu cap: a window of six entries before the current one, the current one and six after
        /// fills it exactly.
        /// </summary>
        private const int MaxVisibleHistory = 13;

        /// <summary>
        /// -1 means there is no current entry.
        /// </summary>
        private int currentHistoryIndex = -1;
        private List<KeyValuePair<string, SymbolLocation>> history =
            new List<KeyValuePair<string, SymbolLocation>>();
        private int historyUpdateCount;
        /// <summary>
        /// Window start from the last UpdateHistory, used to turn a relative menu position into a
        /// history index.
        /// </summary>
        private int lastOffset;

        /// <summary>
        /// Sets pair to the entry one index above the current one and returns that index; it is
        /// older, since new entries go in at 0. Returns -1 and leaves pair alone when there is no
        /// current entry or it is the last.
        /// </summary>
        public int GetNextHistory(ref KeyValuePair<string, SymbolLocation> pair)
        {
            if (currentHistoryIndex >= 0 && currentHistoryIndex < history.Count - 1)
            {
                pair = history[currentHistoryIndex + 1];
                return currentHistoryIndex + 1;
            }
            return -1;
        }

        /// <summary>
        /// Sets pair to the newer neighbour at index - 1 and returns that index, or returns -1 with
        /// pair untouched when the current entry is at 0 or unset.
        /// </summary>
        public int GetPrevHistory(ref KeyValuePair<string, SymbolLocation> pair)
        {
            if (currentHistoryIndex > 0 && currentHistoryIndex < history.Count)
            {
                pair = history[currentHistoryIndex - 1];
                return currentHistoryIndex - 1;
            }
            return -1;
        }

        /// <summary>
        /// A label that is already present makes this a no-op, and that entry is not moved to the
        /// front. Because labels use only the file name, the same line and text in two folders
        /// count as one. The current index is not shifted by the insert.
        /// </summary>
        public void AddToHistory(SymbolLocation location, string text)
        {
            string formattedString = GetFormattedHistoryString(location, text);
            foreach (KeyValuePair<string, SymbolLocation> pair in history)
            {
                if (string.Compare(pair.Key, formattedString) == 0)
                {
                    return;
                }
            }

            history.Insert(0, new KeyValuePair<string, SymbolLocation>(
                formattedString, location));
        }

        /// <summary>
        /// X becomes the column and Y the line, unchanged. Code longer than 40 characters is cut at
        /// the nearest separator or punctuation at or below index 40, dropping that character; if
        /// that character is at 35, the label keeps characters 0 to 34. If none is found above
        /// index 1, the cut is at 40, and trailing whitespace is trimmed either way.
        /// </summary>
        public void SaveCurrentLocationToHistory(System.Drawing.Point position,
            string fileName, string code)
        {
            SymbolLocation location = new SymbolLocation();
            location.Column = position.X;
            location.Line = position.Y;
            location.FileName = fileName;

            if (code.Length > 40)
            {
                int pos = 40;
                for (; pos > 0; pos--)
                {
                    char c = code[pos];
                    if (char.IsSeparator(c) || char.IsPunctuation(c)) break;
                }

                pos = pos <= 1 ? 40 : pos;
                code = code.Substring(0, pos).TrimEnd(new char[] { });
            }

            AddToHistory(location, code);
        }

        /// <summary>
        /// Index -1 is clamped to Count - 1, which is also -1 here, so the menu is emptied and all
        /// three controls are disabled.
        /// </summary>
        public void ClearHistory(ItemCollection items,
            UIElement backward, UIElement backwardMenu,
            UIElement forward, RoutedEventHandler action)
        {
            history.Clear();
            UpdateHistory(items, -1, backward, backwardMenu, forward, action);
        }

        /// <summary>
        /// Ignored inside a BeginUpdate/EndUpdate pair or when already at the newest entry.
        /// Otherwise every entry newer than the current one is removed: from index 3 it removes
        /// indices 2, 1 and 0 in turn, leaving the current entry at 0.
        /// </summary>
        public void ClearCurrentHistory(ItemCollection items,
            UIElement backward, UIElement backwardMenu, UIElement forward,
            RoutedEventHandler action)
        {
            if (historyUpdateCount > 0) return;
            if (currentHistoryIndex <= 0) return;
            while (currentHistoryIndex > 0)
            {
                history.RemoveAt(currentHistoryIndex - 1);
                currentHistoryIndex--;
            }
            UpdateHistory(items, 0, backward, backwardMenu, forward, action);
        }

        public void UpdateHistory(ItemCollection items, int newIndex,
            UIElement backward, UIElement backwardMenu, UIElement forward,
            RoutedEventHandler action)
        {
            UpdateHistory(items, newIndex, backward, backwardMenu, forward,
                false, action);
        }

        /// <summary>
        /// When relative is set and the window was scrolled, newIndex is a menu position added to
        /// lastOffset; otherwise it is a history index. Only the upper bound is clamped.
        /// </summary>
        public void UpdateHistory(ItemCollection items, int newIndex,
            UIElement backward, UIElement backwardMenu, UIElement forward,
            bool relative, RoutedEventHandler action)
        {
            currentHistoryIndex = Math.Min((lastOffset > 0 & relative) ?
                lastOffset + newIndex : newIndex, history.Count - 1);
            int offset = 0;
            bool needUpdate = false;
            // With more than 13 entries, the window starts six before the current one. With 20
            // entries and current 10, offset is 4 and the menu shows entries 4 to 16 with the
            // current one at position 6, so a relative click on position 6 maps back to 4 + 6 =
            // 10.
            if (history.Count > MaxVisibleHistory)
                offset = Math.Max(0, currentHistoryIndex - 6);
            // The menu is rebuilt when a history of 13 or fewer differs in count from it, or when
            // its first item's location no longer matches history[offset].
            needUpdate = history.Count <= MaxVisibleHistory &&
                history.Count != items.Count;
            lastOffset = offset;
            if (history.Count > offset && items.Count > 0)
            {
                KeyValuePair<string, SymbolLocation> pair = history[offset];
                SymbolLocation menuTag = items.Count > 0 &&
                    items[0] is MenuItem ? ((MenuItem)items[0]).Tag as
                    SymbolLocation : null;
                if (menuTag != null)
                {
                    if (pair.Value.Line != menuTag.Line || pair.Value.Column !=
                        menuTag.Column || pair.Value.FileName != menuTag.FileName)
                        needUpdate = true;
                }
            }                

            if (needUpdate)
            {
                items.Clear();
                for (int i = offset; i < history.Count; i++)
                {
                    if (items.Count >= MaxVisibleHistory) break;
                    KeyValuePair<string, SymbolLocation> pair = history[i];
                    MenuItem item = new MenuItem();
                    item.Header = pair.Key;
                    item.Tag = pair.Value;
                    items.Add(item);
                    item.Click += action;
                }
            }

            // Every item must be a MenuItem here, or the cast throws.
            for (int i = 0; i < items.Count; i++)
            {
                ((MenuItem)items[i]).IsChecked = i == currentHistoryIndex - offset;
            }
            // Backward is enabled while an older entry exists above the current index, and forward
            // while a newer one exists below it; with index -1 and entries present, only backward
            // is enabled.
            backward.IsEnabled = history.Count > 0 && currentHistoryIndex <
                history.Count - 1;
            backwardMenu.IsEnabled = history.Count > 0 && currentHistoryIndex <
                history.Count - 1;
            forward.IsEnabled = history.Count > 0 && currentHistoryIndex > 0;
        }

        /// <summary>
        /// Nesting counter that only ClearCurrentHistory checks.
        /// </summary>
        public int BeginUpdate()
        {
            historyUpdateCount++;
            return historyUpdateCount;
        }

        /// <summary>
        /// Doesn't stop at zero, so calls need to be paired with BeginUpdate.
        /// </summary>
        public int EndUpdate()
        {
            historyUpdateCount--;
            return historyUpdateCount;
        }

        /// <summary>
        /// Produces a label such as "Main.cs:12 - text": the file name without its folder, the
        /// stored line, then the trimmed text.
        /// </summary>
        private string GetFormattedHistoryString(SymbolLocation location,
            string text)
        {
            string fileName = System.IO.Path.GetFileName(location.FileName);
            string result = string.Format("{0}:{1} - {2}",
                fileName, location.Line, text.Trim());
            return result;
        }
    }
}

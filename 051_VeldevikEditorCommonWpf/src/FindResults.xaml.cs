/*
 * Shows a list of file ranges as rows of file, line and source text, and raises FindResultClick
 * with the chosen range on double-click or from the go-to menu item. Ranges are kept in the
 * references list. The rows in source are rebuilt from it by UpdateContent whenever results are
 * replaced or a column is shown or hidden, while AddFindResult appends a single row. Each row
 * keeps its range in Tag, which selection, navigation and copying read back. A status label shows
 * the stored range count, and headers and menu captions come from StringConsts when the control
 * loads or Localize is called.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Shapes;
using Veldevik.Common;
using Veldevik.Common.Wpf;

namespace Veldevik.Editor.Common.Wpf
{
    public partial class FindResults : UserControl
    {
        /// <summary>
        /// One display row. Each column's text is computed when the row is built, and is an empty
        /// string for a hidden column. Tag holds the range itself for selection, navigation and
        /// copying.
        /// </summary>
        private class ListViewItemData
        {
            public string File { get; set; }
            public string Line { get; set; }
            public object Source { get; set; }
            public object Tag { get; set; }
        }

        /// <summary>
        /// Rows handed to the list view as ItemsSource; they are rebuilt from references rather
        /// than edited in place.
        /// </summary>
        private ObservableCollection<ListViewItemData> source =
            new ObservableCollection<ListViewItemData>();
        private bool showFileNames = true;
        private bool showLineNumbers = true;
        private bool showSourceText = true;
        /// <summary>
        /// Stored ranges; both the row list and the count label are derived from this.
        /// </summary>
        private IRangeList references = new RangeList();

        /// <summary>
        /// Only read when a row is built, so changing it leaves existing rows as they are until the
        /// next rebuild; false shows just the file name without its folder.
        /// </summary>
        public bool ShowFilePath { get; set; } = true;

        public FindResults()
        {
            InitializeComponent();
            // LoadFromResource walks this menu's items, so it has to be attached before the
            // control loads or Localize is called.
            lvFindResults.ContextMenu = lvFindResults.Resources[
                "cmFindResults"] as ContextMenu;
        }

        public event EventHandler<FindResultClickEventArgs> FindResultClick;

        /// <summary>
        /// Each of the three Show properties acts only on a real change, then resizes the columns
        /// and rebuilds every row, because a hidden column's text is stored in the rows as empty
        /// strings.
        /// </summary>
        public bool ShowFileNames
        {
            get
            {
                return showFileNames;
            }

            set
            {
                if (showFileNames != value)
                {
                    showFileNames = value;
                    ColumnsChanged();
                }
            }
        }

        public bool ShowLineNumbers
        {
            get
            {
                return showLineNumbers;
            }

            set
            {
                if (showLineNumbers != value)
                {
                    showLineNumbers = value;
                    ColumnsChanged();
                }
            }
        }

        public bool ShowSourceText
        {
            get
            {
                return showSourceText;
            }

            set
            {
                if (showSourceText != value)
                {
                    showSourceText = value;
                    ColumnsChanged();
                }
            }
        }

        /// <summary>
        /// Range of the primary selected row, or null when nothing is selected or that row carries
        /// no IFileRange.
        /// </summary>
        public IFileRange SelectedRange
        {
            get
            {
                object item = lvFindResults.SelectedItem;
                if (item != null && item is ListViewItemData)
                    return ((ListViewItemData)item).Tag as IFileRange;
                return null;
            }
        }

        /// <summary>
        /// Counts rows on display rather than stored references, so it reads false after Clear.
        /// </summary>
        public bool ResultsAvailable
        {
            get
            {
                return lvFindResults.Items.Count > 0;
            }
        }

        /// <summary>
        /// Removes the stored references and the rows, and detaches the list view.
        /// </summary>
        public void Clear()
        {
            references.Clear();
            source.Clear();
            lvFindResults.ItemsSource = null;
            // references is empty at this point, so the label reads "0 matches found".
            UpdateButtonText(references.Count);
        }

        public void Localize()
        {
            LoadFromResource();
        }

        /// <summary>
        /// Appends one row without rebuilding the others. A range is accepted only when its clone
        /// is an IFileRange; the range passed in, not the clone, is what gets stored and shown.
        /// </summary>
        public virtual void AddFindResult(IFileRange range)
        {
            IFileRange item = range.Clone() as IFileRange;
            if (item != null)
            {
                references.Add(range);
                AddFindResultCore(range);
                // Reattaches the rows, since Clear leaves ItemsSource null.
                lvFindResults.ItemsSource = source;
                UpdateButtonText(references.Count);
            }
        }

        /// <summary>
        /// Stores a clone of each range that clones to an IFileRange, drops the others, then
        /// rebuilds all rows. With preserveExisting false the old results are replaced, and with
        /// true the new ones are appended. The parameter shadows the field, hence this.references.
        /// </summary>
        public virtual void AddFindResults(IRangeList references,
            bool preserveExisting = false)
        {
            if (!preserveExisting)
                this.references.Clear();
            foreach (IRange range in references)
            {
                IFileRange item = range.Clone() as IFileRange;
                if (item != null) this.references.Add(item);
            }
            UpdateContent();
        }

        /// <summary>
        /// Both steps are needed: the widths hide or show a column, while the rebuild fills or
        /// blanks its text.
        /// </summary>
        protected virtual void ColumnsChanged()
        {
            UpdateColumnVisibility();
            UpdateContent();
        }

        protected virtual void AddFindResultCore(IFileRange range)
        {
            if (source != null)
            {
                ListViewItemData newItem = new ListViewItemData();
                newItem.File = ShowFileNames ? (ShowFilePath ? range.FileName
                    : System.IO.Path.GetFileName(range.FileName)) : string.Empty;
                newItem.Line = ShowLineNumbers ?
                    (range.StartPoint.Y + 1).ToString() : string.Empty;
                newItem.Source = ShowSourceText ? range.SourceText.Trim() : string.Empty;
                newItem.Tag = range;
                source.Add(newItem);
            }
        }

        /// <summary>
        /// Rebuilds the rows from references and skips entries that aren't IFileRange, while the
        /// label still counts every stored range.
        /// </summary>
        protected virtual void UpdateContent()
        {
            source.Clear();
            foreach (IRange range in references)
            {
                IFileRange fileRange = range as IFileRange;
                if (fileRange != null) AddFindResultCore(fileRange);
            }

            lvFindResults.ItemsSource = source;
            UpdateButtonText(references.Count);
        }

        /// <summary>
        /// Exactly one match gives the singular wording; zero and all larger counts get the plural.
        /// </summary>
        private void UpdateButtonText(int count)
        {
            sslFindResults.Content = count == 1 ?
                $"Find Symbols Result - {count} match found" :
                $"Find Symbols Results - {count} matches found";
        }

        /// <summary>
        /// A width of 0 hides a column; showing it again restores a fixed width, which replaces any
        /// width the user dragged.
        /// </summary>
        private void UpdateColumnVisibility()
        {
            chFile.Width = ShowFileNames ? 620 : 0;
            chLine.Width = ShowLineNumbers ? 60 : 0;
            chSource.Width = ShowSourceText ? 1000 : 0;
        }

        /// <summary>
        /// Raises FindResultClick only when a handler is attached and the selected row has a range;
        /// otherwise it does nothing.
        /// </summary>
        private void NavigateToRange()
        {
            if (FindResultClick != null)
            {
                IFileRange range = SelectedRange;
                if (range != null)
                {
                    FindResultClickEventArgs args = new FindResultClickEventArgs();
                    args.FileRange = range;
                    FindResultClick(this, args);
                }
            }
        }

        private void FindResultsListView_MouseDoubleClick(object sender,
            MouseButtonEventArgs e)
        {
            NavigateToRange();
        }

        private void CopyContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Each selected row that has a range becomes a three-line block, and each later block
            // starts on a new line. The clipboard is written only when at least one row is
            // selected.
            StringBuilder sb = new StringBuilder();
            if (lvFindResults.SelectedItems.Count > 0)
            {
                for (int i = 0; i < lvFindResults.SelectedItems.Count; i++)
                {
                    ListViewItemData selectedItem =
                        lvFindResults.SelectedItems[i] as ListViewItemData;
                    if (selectedItem != null)
                    {
                        IFileRange range = selectedItem.Tag as IFileRange;
                        if (range != null)
                        {
                            if (sb.Length > 0)
                                sb.AppendLine();
                            // Like the list, this copies the one-based line, so a row shown as
                            // line 5 is copied as 5.
                            sb.Append(string.Format("Code File: {0} \r\n Line: {1} \r\n Source Text: {2}",
                                range.FileName,
                                range.StartPoint.Y + 1,
                                range.SourceText.Trim()));
                        }
                    }
                }

                System.Windows.Clipboard.SetText(sb.ToString());
            }
        }

        private void GoToSymbolContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            NavigateToRange();
        }

        private void ClearAllContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Clear();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadFromResource();
        }

        /// <summary>
        /// Runs on Loaded and from Localize. Menu items are matched by Name, and entries that
        /// aren't MenuItem or have other names keep their headers.
        /// </summary>
        private void LoadFromResource()
        {
            chFile.Header = StringConsts.ColumnHeaderFile;
            chLine.Header = StringConsts.ColumnHeaderLine;
            chSource.Header = StringConsts.ColumnHeaderSource;
            for (int i = lvFindResults.ContextMenu.Items.Count - 1; i >= 0; i--)
            {
                if (lvFindResults.ContextMenu.Items[i] is MenuItem)
                {
                    MenuItem menu = (MenuItem)lvFindResults.ContextMenu.Items[i];
                    switch (menu.Name)
                    {
                        case "cmiCopy":
                            menu.Header = StringConsts.CopyCaption;
                            break;
                        case "miClearAll":
                            menu.Header = StringConsts.ClearAllCaption;
                            break;
                        case "miGoToSymbol":
                            menu.Header = StringConsts.GotoLocationCaption;
                            break;
                    }
                }
            }
        }
    }
}

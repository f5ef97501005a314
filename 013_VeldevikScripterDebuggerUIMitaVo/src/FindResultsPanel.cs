/*
 * Shows a list of file ranges in a list view below a toolbar, one row per range with file name,
 * line number and trimmed source text, and lets the user copy the rows, clear them or jump to one.
 * Ranges passed in are cloned and kept in `references`. The list view is rebuilt from that store
 * when a batch arrives or a column is toggled, while single results are appended as rows directly.
 * Each row carries its range in `Tag`, which selection, copying and the `FindResultClick` event
 * read back. The toolbar title is rewritten with the stored count after each change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Veldevik.Common;
using MitaVo;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    /// <summary>
    /// Represents a panel that paints symbols references.
    /// </summary>
    public class FindResultsPanel : Panel, IDebuggerFindResultsPanel
    {
        /// <summary>
        /// Id of the toolbar text item whose caption `UpdateButtonText` rewrites with the match
        /// count.
        /// </summary>
        private readonly ObjectUniqueId buttonIdFindResults;
        private readonly ToolBar toolBar = new ToolBar() { TextVisible = true, ItemSize = 32 };
        private readonly ListView findResultsListView = new ListView
        {
            View = ListViewView.Details,
            HasBorder = false
        };
        /// <summary>
        /// The three column objects are kept as fields so `UpdateColumnVisibility` can re-add the
        /// same instances, with their titles and widths, after clearing the column collection.
        /// </summary>
        private readonly ListViewColumn columnFile =
            new ListViewColumn("File")
            {
                WidthMode = ListViewColumnWidthMode.Star,
                Width = 30,
                MinAutoWidth = 100
            };
        private readonly ListViewColumn columnLine =
            new ListViewColumn("Line")
            {
                WidthMode = ListViewColumnWidthMode.Star,
                Width = 30,
                MinAutoWidth = 100
            };
        private readonly ListViewColumn columnSource =
            new ListViewColumn("Source")
            {
                WidthMode = ListViewColumnWidthMode.Star,
                Width = 40,
                MinAutoWidth = 100
            };
        private readonly ContextMenuStrip contextMenu = new ContextMenuStrip();
        private readonly MenuItem cmiCopy = new MenuItem();
        private readonly MenuItem cmiGoToSymbol = new MenuItem();
        private readonly MenuItem cmiClearAll = new MenuItem();
        /// <summary>
        /// Panel-owned clones of every shown range. `UpdateContent` rebuilds the rows from this
        /// store, and its Count drives the title.
        /// </summary>
        private readonly IRangeList references = new RangeList();

        /// <summary>
        /// All three flags start true, which matches the three columns the constructor adds.
        /// </summary>
        private bool showFileNames = true;
        private bool showLineNumbers = true;
        private bool showSourceText = true;

        /// <summary>
        /// Has no setter logic, so changing it leaves existing rows as they are. Only rows built
        /// afterwards, by `AddFindResult` or a rebuild, use the new value.
        /// </summary>
        public bool ShowFilePath { get; set; } = true;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="FindResultsPanel"/> class.
        /// </summary>
        public FindResultsPanel()
        {
            Layout = LayoutStyle.Vertical;

            toolBar.Padding = 1;
            toolBar.SetVisibleBorders(false, false, false, true);
            // Only the unique id of the text item is kept; `UpdateButtonText` later uses it to
            // change the item's caption.
            buttonIdFindResults = toolBar.AddTextCore("Find Results").UniqueId;

            toolBar.Parent = this;

            findResultsListView.VerticalAlignment = VerticalAlignment.Fill;
            findResultsListView.Parent = this;
            findResultsListView.Columns.Add(columnFile);
            findResultsListView.Columns.Add(columnLine);
            findResultsListView.Columns.Add(columnSource);
            // The menu items below are added through this property, so the assignment must come
            // first.
            findResultsListView.ContextMenuStrip = contextMenu;
            findResultsListView.ContextMenuStrip.Add(cmiCopy);
            findResultsListView.ContextMenuStrip.Add(cmiGoToSymbol);
            findResultsListView.ContextMenuStrip.Add(cmiClearAll);

            cmiCopy.Click += CopyMenuItem_Click;
            cmiGoToSymbol.Click += GoToSymbolMenuItem_Click;
            cmiClearAll.Click += ClearAllMenuItem_Click;
            findResultsListView.MouseDoubleClick += FindResultsListView_MouseDoubleClick;

            // Replaces the hard-coded column titles "File", "Line" and "Source" with the
            // `StringConsts` captions.
            LoadFromResource();
        }

        /// <summary>
        /// Raised by `NavigateToRange` only when there is a subscriber and the selected row's `Tag`
        /// is an `IFileRange`.
        /// </summary>
        public event EventHandler<FindResultClickEventArgs> FindResultClick;

        public ToolBar ToolBar
        {
            get { return toolBar; }
        }

        /// <summary>
        /// Each of the three setters compares before assigning, so setting the current value again
        /// does not rebuild the columns and rows.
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
        /// Reads only the first selected row. It is null when nothing is selected or that row's
        /// `Tag` is not an `IFileRange`.
        /// </summary>
        public IFileRange SelectedRange
        {
            get
            {
                if (findResultsListView.SelectedItems.Count > 0)
                    return findResultsListView.SelectedItems[0].Tag as IFileRange;
                return null;
            }
        }

        /// <summary>
        /// Counts rows in the view, not entries in `references`.
        /// </summary>
        public bool ResultsAvailable
        {
            get { return findResultsListView.Items.Count > 0; }
        }

        /// <summary>
        /// The parameter shadows the field, hence `this.references`. Without `preserveExisting` the
        /// store is emptied first; for example, 3 stored ranges plus 2 passed give 2 rows and "2
        /// matches found". Clones that are not `IFileRange` are dropped without notice, and the
        /// whole view is then rebuilt.
        /// </summary>
        public virtual void AddFindResults(IRangeList references, bool preserveExisting = false)
        {
            if (!preserveExisting)
                this.references.Clear();

            foreach (var range in references)
            {
                if (range.Clone() is IFileRange rangeClone)
                    this.references.Add(rangeClone);
            }

            UpdateContent();
        }

        /// <summary>
        /// Appends a single row without rebuilding the view. The new row uses the current column
        /// flags and `ShowFilePath`.
        /// </summary>
        public virtual void AddFindResult(IFileRange range)
        {
            if (range.Clone() is IFileRange rangeClone)
            {
                references.Add(rangeClone);

                AddFindResultCore(rangeClone);
                UpdateButtonText(references.Count);
            }
        }

        /// <summary>
        /// Empties both the store and the rows, so the title becomes "Find Symbols Results - 0
        /// matches found".
        /// </summary>
        public void Clear()
        {
            references.Clear();
            findResultsListView.Items.Clear();
            UpdateButtonText(references.Count);
        }

        /// <summary>
        /// Re-applies the column and menu captions only. The toolbar title keeps its fixed English
        /// text from `UpdateButtonText`.
        /// </summary>
        public void Localize()
        {
            LoadFromResource();
        }

        /// <summary>
        /// Columns are reset before the rows are rebuilt, so every new row's cell array matches the
        /// visible columns.
        /// </summary>
        protected virtual void ColumnsChanged()
        {
            UpdateColumnVisibility();
            UpdateContent();
        }

        /// <summary>
        /// Builds the cells under the same flags and in the same order as `UpdateColumnVisibility`,
        /// so cell i lines up with column i.
        /// </summary>
        protected virtual void AddFindResultCore(IFileRange range)
        {
            var data = new List<string>();
            if (ShowFileNames)
                data.Add(ShowFilePath ? $"{range.FileName}" : $"{Path.GetFileName(range.FileName)}");
            if (ShowLineNumbers)
                data.Add($"{range.StartPoint.Y + 1}");
            if (ShowSourceText)
                data.Add($"{range.SourceText.Trim()}");
            var item = new ListViewItem(data.ToArray())
            {
                Tag = range
            };
            findResultsListView.Items.Add(item);
        }

        protected virtual void UpdateContent()
        {
            // The try/finally makes `EndUpdate` run even if building a row throws.
            findResultsListView.BeginUpdate();
            try
            {
                findResultsListView.Items.Clear();
                foreach (var range in references)
                {
                    if (range is IFileRange fileRange)
                        AddFindResultCore(fileRange);
                }
            }
            finally
            {
                findResultsListView.EndUpdate();
            }

            UpdateButtonText(references.Count);
        }

        private void UpdateButtonText(int count)
        {
            // Only a count of 1 uses the singular wording. Zero and any other count use the
            // plural, e.g. "Find Symbols Results - 0 matches found".
            var title = count == 1
                ? $"Find Symbols Result - {count} match found"
                : $"Find Symbols Results - {count} matches found";
            toolBar.SetToolText(buttonIdFindResults, title);
        }

        private void UpdateColumnVisibility()
        {
            // The columns are re-added in the fixed order File, Line, Source, skipping any column
            // that is hidden.
            findResultsListView.Columns.Clear();

            if (ShowFileNames)
                findResultsListView.Columns.Add(columnFile);
            if (ShowLineNumbers)
                findResultsListView.Columns.Add(columnLine);
            if (ShowSourceText)
                findResultsListView.Columns.Add(columnSource);
        }

        private void NavigateToRange()
        {
            // With no subscriber nothing happens, and the selection is not read.
            if (FindResultClick != null)
            {
                var range = SelectedRange;
                if (range != null)
                    FindResultClick(this, new FindResultClickEventArgs { FileRange = range });
            }
        }

        private void FindResultsListView_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            NavigateToRange();
        }

        private void CopyMenuItem_Click(object sender, System.EventArgs e)
        {
            StringBuilder sb = new StringBuilder();

            // Writes one block per selected row whose `Tag` is an `IFileRange`, separated by a
            // newline. Each block always holds the full file name whatever `ShowFilePath` says,
            // the line plus one, and the trimmed text, joined by "\r\n ". With no selection the
            // clipboard is left untouched.
            if (findResultsListView.SelectedItems.Count > 0)
            {
                for (int counter = 0; counter < findResultsListView.SelectedItems.Count; counter++)
                {
                    if (findResultsListView.SelectedItems[counter].Tag is IFileRange range)
                    {
                        if (sb.Length > 0)
                            sb.AppendLine();
                        sb.Append($"Code File: {range.FileName} \r\n Line: {range.StartPoint.Y + 1} \r\n Source Text: {range.SourceText.Trim()}");
                    }
                }

                Clipboard.SetText(sb.ToString());
            }
        }

        private void GoToSymbolMenuItem_Click(object sender, System.EventArgs e)
        {
            NavigateToRange();
        }

        private void ClearAllMenuItem_Click(object sender, System.EventArgs e)
        {
            Clear();
        }

        private void FindResults_Load(object sender, System.EventArgs e)
        {
            LoadFromResource();
        }

        /// <summary>
        /// Titles are set on all three column objects even when they are hidden, so a column
        /// re-added later already carries its localized title.
        /// </summary>
        private void LoadFromResource()
        {
            columnFile.Title = StringConsts.ColumnHeaderFile;
            columnLine.Title = StringConsts.ColumnHeaderLine;
            columnSource.Title = StringConsts.ColumnHeaderSource;

            cmiCopy.Text = StringConsts.CopyCaption;
            cmiClearAll.Text = StringConsts.ClearAllCaption;
            cmiGoToSymbol.Text = StringConsts.GotoLocationCaption;
        }
    }
}

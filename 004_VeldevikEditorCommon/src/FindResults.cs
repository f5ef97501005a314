/*
 * Displays search hits in a details ListView with optional file, line and source-text columns, a
 * match-count label above it, and a context menu to copy, go to a hit or clear all hits. The
 * references list holds the hits. UpdateContent rebuilds every row from it, so clearing or
 * replacing hits and toggling columns all end with the rows matching the stored list. Each row's
 * Tag is its range, which SelectedRange, Copy and navigation read back. Double-click or "Go to
 * Location" raises FindResultClick with the selected range.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Veldevik.Editor.Common
{
    /// <summary>
    /// Represents find results control.
    /// </summary>
    public class FindResults : UserControl
    {
        /// <summary>
        /// Holds the context menu, so Dispose releases it along with this container.
        /// </summary>
        private IContainer? components;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel sslFindResults;
        private ListView lvFindResults;
        private ColumnHeader chFile;
        private ColumnHeader chLine;
        private ColumnHeader chCode;
        private ContextMenuStrip cmFindResults;
        private ToolStripMenuItem cmiCopy;
        private ToolStripMenuItem cmiGoToSymbol;
        private ToolStripMenuItem cmiClearAll;

        /// <summary>
        /// Backing fields for the column toggles. Each setter rebuilds both columns and rows only
        /// when the value actually changes.
        /// </summary>
        private bool showFileNames = true;
        private bool showLineNumbers = true;
        private bool showSourceText = true;
        /// <summary>
        /// The stored hits that rows are rebuilt from; each row's Tag refers to an entry here.
        /// </summary>
        private Veldevik.Common.IRangeList references = new Veldevik.Common.RangeList();

        /// <summary>
        /// Gets or sets a value indicating whether to show full file path in the FileName column.
        /// </summary>
        [DefaultValue(true)]
        public bool ShowFilePath { get; set; } = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="FindResults"/> class.
        /// </summary>
        public FindResults()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Occurs when a user clicks on some find result.
        /// </summary>
        public event EventHandler<FindResultClickEventArgs>? FindResultClick;

        /// <summary>
        /// Gets or sets a value indicating whether show column with file names.
        /// </summary>
        [DefaultValue(true)]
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

        /// <summary>
        /// Gets or sets a value indicating whether show column with line numbers.
        /// </summary>
        [DefaultValue(true)]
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

        /// <summary>
        /// Gets or sets a value indicating whether show column with source text.
        /// </summary>
        [DefaultValue(true)]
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
        /// Gets results control selected range of symbol.
        /// </summary>
        public Veldevik.Common.IFileRange? SelectedRange
        {
            get
            {
                // With several rows selected, only the first one counts.
                if (lvFindResults.SelectedItems.Count > 0)
                    return lvFindResults.SelectedItems[0].Tag as Veldevik.Common.IFileRange;

                return null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether results are available.
        /// </summary>
        public bool ResultsAvailable
        {
            get { return lvFindResults.Items.Count > 0; }
        }

        /// <summary>
        /// Add find results to find results list.
        /// </summary>
        /// <remarks>
        /// Note: this function clears preview results. Not thread-safe.
        /// </remarks>
        /// <param name="references">Find results.</param>
        /// <param name="preserveExisting">If true, we add data to previous result list. Otherwise clear older data.</param>
        public virtual void AddFindResults(Veldevik.Common.IRangeList references, bool preserveExisting = false)
        {
            // Without preserveExisting, the old hits are dropped before the new ones are added.
            if (!preserveExisting)
                this.references.Clear();

            foreach (Veldevik.Common.IRange reference in references)
            {
                // The result of Clone() is stored instead of the caller's object, and entries
                // whose clone is not a file range are skipped.
                if (reference.Clone() is Veldevik.Common.IFileRange fileRange)
                    this.references.Add(fileRange);
            }

            UpdateContent();
        }

        /// <summary>
        /// Add find result to find results list.
        /// </summary>
        /// <remarks>
        /// Note: this function does not clear previous results. Not thread-safe.
        /// </remarks>
        /// <param name="range">Find result.</param>
        public virtual void AddFindResult(Veldevik.Common.IFileRange range)
        {
            // Appends one row without rebuilding the others, then refreshes the count label.
            if (range.Clone() is Veldevik.Common.IFileRange)
            {
                references.Add(range);
                AddFindResultCore(range);
                UpdateButtonText(references.Count);
            }
        }

        /// <summary>
        /// Clears results.
        /// </summary>
        public void Clear()
        {
            references.Clear();
            lvFindResults.Items.Clear();
            // With everything cleared, the label reads "0 matches found".
            UpdateButtonText(references.Count);
        }

        /// <summary>
        /// Reloads resources.
        /// </summary>
        public void Localize()
        {
            LoadFromResource();
        }

        /// <summary>
        /// Releases the resources used by the control.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Call this when columns should be updated.
        /// </summary>
        protected virtual void ColumnsChanged()
        {
            // Columns are rebuilt before rows so that each row's sub-items line up with the
            // visible columns.
            UpdateColumnVisibility();
            UpdateContent();
        }

        /// <summary>
        /// Adds result to <see cref="lvFindResults"/>.
        /// </summary>
        /// <param name="range">Find result.</param>
        protected virtual void AddFindResultCore(Veldevik.Common.IFileRange range)
        {
            IList<string> itemList = new List<string>();

            // Sub-items are added in the same File, Line, Code order that UpdateColumnVisibility
            // uses for the columns.
            if (ShowFileNames)
                itemList.Add(ShowFilePath ? string.Format("{0}", range.FileName) : string.Format("{0}", Path.GetFileName(range.FileName)));

            // Rows show 1-based line numbers: StartPoint.Y of 0 is shown as "1".
            if (ShowLineNumbers)
                itemList.Add(string.Format("{0}", range.StartPoint.Y + 1));

            if (ShowSourceText)
                itemList.Add(string.Format("{0}", range.SourceText.Trim()));

            ListViewItem item = new ListViewItem(itemList.ToArray());
            item.Tag = range;
            lvFindResults.Items.Add(item);
        }

        /// <summary>
        /// Updates found references list.
        /// </summary>
        protected virtual void UpdateContent()
        {
            // Redrawing is suspended while rows are rebuilt, and the finally block makes sure it
            // resumes even if adding a row throws.
            lvFindResults.BeginUpdate();
            try
            {
                lvFindResults.Items.Clear();
                foreach (Veldevik.Common.IRange reference in references)
                {
                    var range = reference as Veldevik.Common.IFileRange;
                    if (range is not null)
                    {
                        AddFindResultCore(range);
                    }
                }
            }
            finally
            {
                lvFindResults.EndUpdate();
            }

            UpdateButtonText(references.Count);
        }

        private void UpdateButtonText(int count)
        {
            // The singular wording is used only for exactly one match; 0 gives "0 matches found".
            sslFindResults.Text = count == 1
                ? string.Format("Find Symbols Result - {0} match found", count)
                : string.Format("Find Symbols Results - {0} matches found", count);
        }

        private void UpdateColumnVisibility()
        {
            // The designer's header objects are reused and re-added in a fixed order, whatever
            // order the flags were toggled in.
            lvFindResults.Columns.Clear();

            if (ShowFileNames)
                lvFindResults.Columns.Add(chFile);

            if (ShowLineNumbers)
                lvFindResults.Columns.Add(chLine);

            if (ShowSourceText)
                lvFindResults.Columns.Add(chCode);
        }

        private void NavigateToRange()
        {
            // Nothing is raised when no handler is attached or no row is selected.
            if (FindResultClick is not null)
            {
                Veldevik.Common.IFileRange? range = SelectedRange;
                if (range != null)
                {
                    FindResultClick(this, new FindResultClickEventArgs()
                    {
                        FileRange = range,
                    });
                }
            }
        }

        private void FindResultsListView_MouseDoubleClick(object? sender, MouseEventArgs e)
        {
            NavigateToRange();
        }

        private void CopyMenuItem_Click(object? sender, EventArgs e)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // Each selected hit becomes a File/Line/Source Text block, and blocks are separated by
            // a line break. The clipboard is left untouched when nothing is selected.
            if (lvFindResults.SelectedItems.Count > 0)
            {
                for (int i = 0; i < lvFindResults.SelectedItems.Count; i++)
                {
                    Veldevik.Common.IFileRange? range = lvFindResults.SelectedItems[i].Tag as Veldevik.Common.IFileRange;
                    if (range is not null)
                    {
                        if (stringBuilder.Length > 0)
                        {
                            stringBuilder.AppendLine();
                        }

                        stringBuilder.Append(
                            string.Format(
                                "Code File: {0} \r\n Line: {1} \r\n Source Text: {2}",
                                range.FileName,
                                range.StartPoint.Y + 1,
                                range.SourceText.Trim()));
                    }
                }

                Clipboard.SetText(stringBuilder.ToString());
            }
        }

        private void GoToSymbolMenuItem_Click(object? sender, EventArgs e)
        {
            NavigateToRange();
        }

        private void ClearAllMenuItem_Click(object? sender, EventArgs e)
        {
            Clear();
        }

        private void FindResults_Load(object? sender, EventArgs e)
        {
            LoadFromResource();
        }

        private void LoadFromResource()
        {
            // Replaces the designer's default captions with resource strings; this runs on Load
            // and again from Localize.
            chCode.Text = Veldevik.Common.StringConsts.ColumnHeaderCode;
            chFile.Text = Veldevik.Common.StringConsts.ColumnHeaderFile;
            chLine.Text = Veldevik.Common.StringConsts.ColumnHeaderLine;
            cmiCopy.Text = Veldevik.Common.StringConsts.CopyCaption;
            cmiClearAll.Text = Veldevik.Common.StringConsts.ClearAllCaption;
            cmiGoToSymbol.Text = Veldevik.Common.StringConsts.GotoLocationCaption;
        }

        /// <summary>
        /// Designer layout: the status strip docks at the top and the list fills the rest. The
        /// context menu is created in components, and it is attached to the list together with its
        /// click handlers.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            statusStrip1 = new StatusStrip();
            sslFindResults = new ToolStripStatusLabel();
            lvFindResults = new ListView();
            chFile = new ColumnHeader();
            chLine = new ColumnHeader();
            chCode = new ColumnHeader();
            cmFindResults = new ContextMenuStrip(components);
            cmiCopy = new ToolStripMenuItem();
            cmiGoToSymbol = new ToolStripMenuItem();
            cmiClearAll = new ToolStripMenuItem();
            statusStrip1.SuspendLayout();
            cmFindResults.SuspendLayout();
            SuspendLayout();

            // statusStrip1
            statusStrip1.Dock = DockStyle.Top;
            statusStrip1.Enabled = false;
            statusStrip1.Items.AddRange(new ToolStripItem[] { sslFindResults });
            statusStrip1.Location = new Point(0, 0);
            statusStrip1.Name = "statusStrip1";
            statusStrip1.Size = new Size(150, 24);
            statusStrip1.TabIndex = 13;
            statusStrip1.Text = "statusStrip1";

            // sslFindResults
            sslFindResults.BackColor = SystemColors.Info;
            sslFindResults.BorderSides = ToolStripStatusLabelBorderSides.All;
            sslFindResults.Name = "sslFindResults";
            sslFindResults.Size = new Size(80, 19);
            sslFindResults.Text = "FindResults 0";

            // lvFindResults
            lvFindResults.Columns.AddRange(new ColumnHeader[] { chFile, chLine, chCode });
            lvFindResults.ContextMenuStrip = cmFindResults;
            lvFindResults.Dock = DockStyle.Fill;
            lvFindResults.FullRowSelect = true;
            lvFindResults.GridLines = true;
            lvFindResults.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            lvFindResults.Location = new Point(0, 24);
            lvFindResults.Name = "lvFindResults";
            lvFindResults.Size = new Size(150, 126);
            lvFindResults.TabIndex = 14;
            lvFindResults.UseCompatibleStateImageBehavior = false;
            lvFindResults.View = View.Details;
            lvFindResults.MouseDoubleClick += FindResultsListView_MouseDoubleClick;

            // chFile
            chFile.Text = "File";
            chFile.Width = 620;

            // chLine
            chLine.Text = "Line";
            chLine.Width = 100;

            // chCode
            chCode.Text = "Code";
            chCode.Width = 1000;

            // cmFindResults
            cmFindResults.Items.AddRange(new ToolStripItem[] { cmiCopy, cmiGoToSymbol, cmiClearAll });
            cmFindResults.Name = "cmFindResults";
            cmFindResults.Size = new Size(153, 70);

            // cmiCopy
            cmiCopy.Name = "cmiCopy";
            cmiCopy.ShortcutKeys = Keys.Control | Keys.C;
            cmiCopy.Size = new Size(152, 22);
            cmiCopy.Text = "Copy";
            cmiCopy.Click += CopyMenuItem_Click;

            // cmiGoToSymbol
            cmiGoToSymbol.Name = "cmiGoToSymbol";
            cmiGoToSymbol.Size = new Size(152, 22);
            cmiGoToSymbol.Text = "Go to Location";
            cmiGoToSymbol.Click += GoToSymbolMenuItem_Click;

            // cmiClearAll
            cmiClearAll.Name = "cmiClearAll";
            cmiClearAll.Size = new Size(152, 22);
            cmiClearAll.Text = "Clear All";
            cmiClearAll.Click += ClearAllMenuItem_Click;

            // FindResults
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(lvFindResults);
            Controls.Add(statusStrip1);
            Name = "FindResults";
            Load += FindResults_Load;
            statusStrip1.ResumeLayout(false);
            statusStrip1.PerformLayout();
            cmFindResults.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}

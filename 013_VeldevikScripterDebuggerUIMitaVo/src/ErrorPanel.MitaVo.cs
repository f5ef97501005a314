/*
 * Shows script compilation diagnostics in a list view whose rows are rebuilt from a private store,
 * filtered by two toolbar toggles for errors and warnings. Assigning Debugger subscribes the panel
 * to its ScriptRun events: a script error normally stops an active debug session and replaces the
 * store, and a successful compile clears it. A nesting update counter, raised by BeginUpdateState
 * or DisableUpdateState and lowered by EndUpdateState or EnableUpdateState, defers refreshes while
 * it is above zero. During that time, incoming errors are appended instead of replacing the store.
 * Double-click and the next and previous menu items select a row and raise ErrorClick with its
 * diagnostic.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Veldevik.Common;
using Veldevik.Drawing;
using Veldevik.Scripter;
using MitaVo;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    /// <summary>
    /// User interface panel displaying list of errors in the script.
    /// </summary>
    public class ErrorsPanel : Panel, IDebuggerErrorsPanel
    {
        /// <summary>
        /// Image index for error rows; it matches the position of the error image, which
        /// CreateSvgImages adds first.
        /// </summary>
        private const int ErrorIndex = 0;

        /// <summary>
        /// Image index for warning rows; the warning image is the second one added in
        /// CreateSvgImages.
        /// </summary>
        private const int WarningIndex = 1;

        /// <summary>
        /// Tool ids returned by AddStickyBtn; they are the only handles used later to change the
        /// buttons' sticky state and captions.
        /// </summary>
        private readonly ObjectUniqueId buttonIdError;
        private readonly ObjectUniqueId buttonIdWarning;
        private readonly ToolBar toolBar = new()
        {
            TextVisible = true,
            ItemSize = 32,
        };

        private readonly ListView errorsListView = new()
        {
            View = ListViewView.Details,
            HasBorder = false,
        };

        /// <summary>
        /// Column widths are percentages: 30 + 30 + 30 + 10 gives 100 across the four columns.
        /// </summary>
        private readonly ListViewColumn columnCode = new(DebuggerStrings.ErrorsPanelColumnCode)
        {
            WidthMode = ListViewColumnWidthMode.FixedInPercent,
            Width = 30,
            MinAutoWidth = 100,
        };

        private readonly ListViewColumn columnDescription = new(DebuggerStrings.ErrorsPanelColumnDescription)
        {
            WidthMode = ListViewColumnWidthMode.FixedInPercent,
            Width = 30,
            MinAutoWidth = 100,
        };

        private readonly ListViewColumn columnFile = new(DebuggerStrings.ErrorsPanelColumnFile)
        {
            WidthMode = ListViewColumnWidthMode.FixedInPercent,
            Width = 30,
            MinAutoWidth = 100,
        };

        private readonly ListViewColumn columnLine = new(DebuggerStrings.ErrorsPanelColumnLine)
        {
            WidthMode = ListViewColumnWidthMode.FixedInPercent,
            Width = 10,
            MinAutoWidth = 100,
        };

        private readonly ContextMenuStrip contextMenu = new();

        private readonly MenuItem cmiPreviousError = new();
        private readonly MenuItem cmiNextError = new();
        private readonly MenuItem cmiCopy = new();
        private readonly MenuItem cmiClearAll = new();

        /// <summary>
        /// Row filters toggled by the toolbar buttons and read by PopulateListBox; both start on,
        /// so every error and warning is listed.
        /// </summary>
        private bool showErrors = true;
        private bool showWarnings = true;

        /// <summary>
        /// Holds every received diagnostic whatever the filters; the list view only ever shows a
        /// filtered rebuild of this list.
        /// </summary>
        private IList<ScriptCompilationDiagnostic> errors = new List<ScriptCompilationDiagnostic>();

        private IScriptDebuggerBase debugger;
        /// <summary>
        /// Nesting depth of update batches; while above zero, UpdateState does nothing and script
        /// errors are appended to the store rather than replacing it.
        /// </summary>
        private int updateCount;

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorsPanel"/> class.
        /// </summary>
        public ErrorsPanel()
        {
            toolBar.Padding = 1;
            toolBar.SetVisibleBorders(false, false, false, true);

            Layout = LayoutStyle.Vertical;

            // Sticky buttons act as on/off toggles; the returned ids are stored in readonly
            // fields, so they must be assigned here in the constructor.
            buttonIdError = toolBar.AddStickyBtn(
                DebuggerStrings.ErrorsPanelButtonErrors,
                KnownColorSvgImages.ImgError,
                null,
                OnErrorsButtonClick);
            buttonIdWarning = toolBar.AddStickyBtn(
                DebuggerStrings.ErrorsPanelButtonWarnings,
                KnownColorSvgImages.ImgWarning,
                null,
                OnWarningButtonClick);

            toolBar.Parent = this;

            errorsListView.VerticalAlignment = VerticalAlignment.Fill;
            errorsListView.Parent = this;
            errorsListView.Columns.Add(columnCode);
            errorsListView.Columns.Add(columnDescription);
            errorsListView.Columns.Add(columnFile);
            errorsListView.Columns.Add(columnLine);
            errorsListView.ContextMenuStrip = contextMenu;
            errorsListView.ContextMenuStrip.Add(cmiCopy);
            errorsListView.ContextMenuStrip.Add(cmiClearAll);
            errorsListView.ContextMenuStrip.AddSeparator();
            errorsListView.ContextMenuStrip.Add(cmiNextError);
            errorsListView.ContextMenuStrip.Add(cmiPreviousError);
            // The image list is built once, sized for the ScaleFactor in effect at construction.
            errorsListView.SmallImageList = CreateSvgImages(ScaleFactor);
            errorsListView.MouseDoubleClick += OnErrorDoubleClick;

            contextMenu.Opening += OnContextMenuOpening;
            cmiCopy.Click += OnErrorCopyClick;
            cmiClearAll.Click += OnClearAllClick;
            cmiNextError.Click += OnNextErrorClick;
            cmiPreviousError.Click += OnPreviousErrorClick;

            // Captions are loaded first; UpdateButtonText then overwrites both button captions
            // with counts, which are zero for the empty store.
            LoadFromResource();
            UpdateButtonText();
        }

        /// <summary>
        /// Occurs when an error is clicked.
        /// </summary>
        public event EventHandler<ErrorClickEventArgs>? ErrorClick;

        /// <summary>
        /// Gets panel's toolbar.
        /// </summary>
        /// <value>
        /// The toolbar.
        /// </value>
        public ToolBar ToolBar => toolBar;

        /// <summary>
        /// Gets or sets the owner <see cref="IScriptDebuggerBase"/>.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(
            DesignerSerializationVisibility.Hidden)]
        public virtual IScriptDebuggerBase? Debugger
        {
            get
            {
                return debugger; // Must return null if not assigned.
            }

            set
            {
                // Assigning the same instance does nothing; otherwise handlers are detached from
                // the old ScriptRun before being attached to the new one, so they are never
                // attached twice.
                if (debugger != value)
                {
                    // Handlers are tied to the ScriptRun object present when Debugger is assigned;
                    // a ScriptRun that is null at that moment gets no subscription.
                    if (debugger != null && debugger.ScriptRun != null)
                    {
                        debugger.ScriptRun.ScriptError -= OnScriptRunScriptError;
                        debugger.ScriptRun.ScriptCompiled -= OnScriptRunScriptCompiled;
                    }

                    debugger = value;

                    if (debugger != null && debugger.ScriptRun != null)
                    {
                        debugger.ScriptRun.ScriptError += OnScriptRunScriptError;
                        debugger.ScriptRun.ScriptCompiled += OnScriptRunScriptCompiled;
                    }
                }
            }
        }

        /// <summary>
        /// Gets selected error in the collection of errors displayed in the panel.
        /// </summary>
        /// <value>
        /// The selected error.
        /// </value>
        [Browsable(false)]
        public ScriptCompilationDiagnostic SelectedError
        {
            // Uses only the first selected row; returns Zero when nothing is selected or the Tag
            // holds no diagnostic, so callers test IsEmpty.
            get
            {
                if (errorsListView.SelectedItems.Count > 0)
                {
                    return (errorsListView.SelectedItems[0].Tag as ScriptCompilationDiagnostic?) ?? ScriptCompilationDiagnostic.Zero;
                }

                return ScriptCompilationDiagnostic.Zero;
            }
        }

        /// <summary>
        /// Gets update count of the panel.
        /// </summary>
        /// <value>
        /// The update count.
        /// </value>
        public int UpdateCount => updateCount;

        /// <inheritdoc/>
        public virtual void Clear(bool onlyInSource = false)
        {
            // Clear has no logic of its own and delegates to Reset with the same flag.
            Reset(onlyInSource);
        }

        /// <inheritdoc/>
        public virtual void Reset(bool onlyInSource = false)
        {
            if (onlyInSource)
            {
                // Keeps entries whose UserData is not the boolean true: UserData null or false is
                // kept, while true is removed.
                errors = errors.Where(err => err.UserData == null || !(err.UserData is bool) || !(bool)err.UserData).ToList();
            }
            else
            {
                errors.Clear();
            }

            // The rows are cleared without a rebuild, so the list view stays empty until the next
            // PopulateListBox, while the captions are recounted from the remaining store.
            errorsListView.Items.Clear();
            UpdateButtonText();
        }

        /// <inheritdoc/>
        public virtual void AddCompilerError(ScriptCompilationDiagnostic error)
        {
            // The File column shows a path relative to the debugger's scope resolution service
            // when one is available, and the raw FileName otherwise.
            var scopeResolutionService = debugger?.ScopeResolutionService;
            string file = scopeResolutionService != null ? scopeResolutionService.GetRelativeFilePath(error.FileName) : error.FileName;
            var nextItem = new ListViewItem(
                new[]
                {
                    $"{error.Code}",
                    $"{error.Message}",
                    $"{file}",
                    $"{(error.Line >= 0 ? (error.Line + 1).ToString() : string.Empty)}",
                })
            {
                // The Tag carries the diagnostic back to SelectedError and the copy handler.
                Tag = error,
            };
            // Kinds other than Error and Warning leave ImageIndex untouched.
            switch (error.Kind)
            {
                case ScriptCompilationDiagnosticKind.Error:
                    nextItem.ImageIndex = ErrorIndex;
                    break;
                case ScriptCompilationDiagnosticKind.Warning:
                    nextItem.ImageIndex = WarningIndex;
                    break;
            }

            // Only adds a row; the store is not touched, so this method is how PopulateListBox
            // turns stored entries into rows.
            errorsListView.Items.Add(nextItem);
        }

        /// <inheritdoc/>
        public virtual void AddCompilerErrors(ScriptCompilationDiagnostic[] errors)
        {
            // Appends without deduplication, so the same diagnostic delivered twice appears twice.
            foreach (var error in errors)
            {
                this.errors.Add(error);
            }

            // The refresh happens only when no update batch is open; otherwise it waits for
            // EndUpdateState to bring the count back to zero.
            UpdateState();
        }

        /// <summary>
        /// Localizes this instance.
        /// </summary>
        public void Localize()
        {
            LoadFromResource();
        }

        /// <summary>
        /// Begins the update state and increases the update count.
        /// </summary>
        public int BeginUpdateState()
        {
            // Returns the new depth; each call must be paired with EndUpdateState, or refreshes
            // stay suppressed.
            updateCount++;
            return updateCount;
        }

        /// <summary>
        /// Ends the update state and decreases the update count.
        /// If update count is 0, state is updated.
        /// </summary>
        public int EndUpdateState()
        {
            updateCount--;
            // Only the call that closes the outermost batch refreshes: with nested depth 2, the
            // first End returns 1 and does nothing, and the second returns 0 and redraws.
            if (updateCount == 0)
            {
                UpdateState();
            }

            return updateCount;
        }

        /// <summary>
        /// Creates images for the error list.
        /// </summary>
        public virtual ImageList CreateSvgImages(double scaleFactor)
        {
            var errorImage = KnownColorSvgImages.ImgError;
            var infoImage = KnownColorSvgImages.ImgInformation;
            var warningImage = KnownColorSvgImages.ImgWarning;
            // The image size is chosen from the scale factor, so the icons match the display
            // scaling.
            var suggestedSize = ImageList.GetSuggestedSize(scaleFactor);
            ImageList imageList = new()
            {
                ImageSize = suggestedSize,
            };
            // Insertion order fixes the indices: error 0, warning 1, information 2.
            imageList.AddSvg(errorImage);
            imageList.AddSvg(warningImage);
            imageList.AddSvg(infoImage);
            return imageList;
        }

        /// <summary>
        /// Disables the update state and increases the update count.
        /// </summary>
        public int DisableUpdateState()
        {
            // Raises the same counter as BeginUpdateState, so it also suppresses UpdateState and
            // switches script errors to append mode.
            updateCount++;
            return updateCount;
        }

        /// <summary>
        /// Enables the update state and decreases the update count.
        /// </summary>
        public virtual int EnableUpdateState()
        {
            // Lowers the counter without refreshing, even at zero; a caller wanting the
            // accumulated entries shown calls UpdateState afterwards.
            updateCount--;
            return updateCount;
        }

        /// <inheritdoc/>
        public virtual void UpdateState()
        {
            // Captions are recounted before the rows are rebuilt; both use the current store and
            // filters.
            if (updateCount == 0)
            {
                UpdateButtonText();
                PopulateListBox();
            }
        }

        /// <summary>
        /// Both paths do their list work inside Invoke; the choice between them is made from
        /// updateCount as read when the event arrives.
        /// </summary>
        private void OnScriptRunScriptError(object? sender, ScriptErrorEventArgs e)
        {
            // Inside a batch, errors accumulate in the store without stopping the debugger or
            // clearing earlier entries.
            if (updateCount > 0)
            {
                Invoke(() =>
                {
                    if (e.Errors != null)
                    {
                        AddCompilerErrors(e.Errors);
                    }
                });
                return;
            }

            Invoke(() =>
            {
                // Outside a batch, a script error ends any running debug session; the returned
                // task is not awaited here.
                if (Debugger?.IsStarted ?? false)
                {
                    Debugger.StopDebuggingAsync();
                }

                if (e.Errors != null)
                {
                    // Redraw is suspended while the rows are cleared and refilled, and the finally
                    // block resumes it even if either step throws.
                    errorsListView.BeginUpdate();
                    try
                    {
                        // Reset clears the store and the rows, and AddCompilerErrors then refills
                        // the store and rebuilds through UpdateState, because the count is zero on
                        // this path.
                        Reset(false);
                        AddCompilerErrors(e.Errors);
                    }
                    finally
                    {
                        errorsListView.EndUpdate();
                    }
                }
            });
        }

        private void OnScriptRunScriptCompiled(object? sender, EventArgs e)
        {
            Invoke(() =>
            {
                // A successful compile clears old diagnostics only outside a batch; inside one,
                // the accumulated entries are kept.
                if (updateCount == 0)
                {
                    Reset(false);
                }
            });
        }

        private void NavigateToError()
        {
            var error = SelectedError;
            // ErrorClick is raised only for a real diagnostic; an empty selection or a row without
            // a diagnostic raises nothing.
            if (!error.IsEmpty)
            {
                ErrorClick?.Invoke(this, new ErrorClickEventArgs()
                {
                    Error = error,
                });
            }
        }

        private void OnErrorDoubleClick(object? sender, EventArgs e)
        {
            NavigateToError();
        }

        private void UpdateButtonText()
        {
            // Re-applies the sticky state so the buttons reflect the filter flags after a reset or
            // a refresh.
            toolBar.SetToolSticky(buttonIdError, showErrors);
            toolBar.SetToolSticky(buttonIdWarning, showWarnings);

            int warningsCount = 0;
            int errorsCount = 0;
            // Counts the whole store regardless of filters, so a hidden kind still shows its true
            // count on its button.
            foreach (var item in errors)
            {
                switch (item.Kind)
                {
                    case ScriptCompilationDiagnosticKind.Error:
                        errorsCount++;
                        break;
                    case ScriptCompilationDiagnosticKind.Warning:
                        warningsCount++;
                        break;
                }
            }

            // Singular format only for exactly one: 1 error uses ErrorText, while 0 or 3 use
            // ErrorsText, and warnings follow the same rule.
            string errorBtnCaption = errorsCount == 1 ? string.Format(StringConsts.ErrorText, errorsCount) : string.Format(StringConsts.ErrorsText, errorsCount);
            toolBar.SetToolText(buttonIdError, errorBtnCaption);
            string warnBtnCaption = warningsCount == 1 ? string.Format(StringConsts.WarningText, warningsCount) : string.Format(StringConsts.WarningsText, warningsCount);
            toolBar.SetToolText(buttonIdWarning, warnBtnCaption);

            toolBar.Enabled = true;
        }

        /// <summary>
        /// Rebuilds every row from the store, listing all warnings first, then all errors, each in
        /// store order. With the store [E1, W1, E2] and both filters on, the rows are W1, E1, E2.
        /// Kinds other than Error and Warning are never listed.
        /// </summary>
        private void PopulateListBox()
        {
            errorsListView.BeginUpdate();try
            {
                errorsListView.Items.Clear();
                if (showWarnings)
                {
                    foreach (var item in errors)
                    {
                        if (item.Kind == ScriptCompilationDiagnosticKind.Warning)
                        {
                            AddCompilerError(item);
                        }
                    }
                }

                if (showErrors)
                {
                    foreach (var item in errors)
                    {
                        if (item.Kind == ScriptCompilationDiagnosticKind.Error)
                        {
                            AddCompilerError(item);
                        }
                    }
                }
            }
            finally
            {
                errorsListView.EndUpdate();
            }
        }

        /// <summary>
        /// Builds one line per selected row that carries a diagnostic, with newlines only between
        /// lines; the clipboard is written whenever a row is selected, even if no line was built.
        /// </summary>
        private void OnErrorCopyClick(object? sender, EventArgs e)
        {
            StringBuilder builder = new StringBuilder();
            if (errorsListView.SelectedItems.Count > 0)
            {
                for (int i = 0; i < errorsListView.SelectedItems.Count; i++)
                {
                    var error = (errorsListView.SelectedItems[i].Tag as ScriptCompilationDiagnostic?) ?? ScriptCompilationDiagnostic.Zero;
                    if (!error.IsEmpty)
                    {
                        // The copied text uses the full FileName rather than the relative path
                        // shown in the File column, and a one-based line.
                        string str = string.Format(StringConsts.ErrorCode, error.Code, error.Message, error.FileName, error.Line + 1);
                        if (builder.Length > 0)
                        {
                            builder.AppendLine();
                        }

                        builder.Append(str);
                    }
                }

                Clipboard.SetText(builder.ToString());
            }
        }

        private void OnClearAllClick(object? sender, EventArgs e)
        {
            Clear();
        }

        /// <summary>
        /// Moves the selection one row down, wrapping: with 3 rows and row 2 selected, row 0 is
        /// selected next; it does nothing without a selection.
        /// </summary>
        private void OnNextErrorClick(object? sender, EventArgs e)
        {
            errorsListView.BeginUpdate();
            try
            {
                if (errorsListView.SelectedItems.Count > 0)
                {
                    var selectedIndex = errorsListView.SelectedIndices[0];
                    // The current row is deselected before the new one is selected, so only the
                    // target row is involved in the move.
                    errorsListView.SetSelected(selectedIndex, false);
                    selectedIndex = (selectedIndex == errorsListView.Items.Count - 1) ? 0 : selectedIndex + 1;
                    errorsListView.SetSelected(selectedIndex, true);
                    NavigateToError();
                }
            }
            finally
            {
                errorsListView.EndUpdate();
            }
        }

        /// <summary>
        /// Moves the selection one row up, wrapping: with 3 rows and row 0 selected, row 2 is
        /// selected next.
        /// </summary>
        private void OnPreviousErrorClick(object? sender, EventArgs e)
        {
            errorsListView.BeginUpdate();
            try
            {
                if (errorsListView.SelectedItems.Count > 0)
                {
                    var selectedIndex = errorsListView.SelectedIndices[0];
                    errorsListView.SetSelected(selectedIndex, false);
                    selectedIndex = (selectedIndex == 0) ? errorsListView.Items.Count - 1 : selectedIndex - 1;
                    errorsListView.SetSelected(selectedIndex, true);
                    NavigateToError();
                }
            }
            finally
            {
                errorsListView.EndUpdate();
            }
        }

        /// <summary>
        /// Menu availability is recomputed each time the menu opens, from the selection and the row
        /// count at that moment.
        /// </summary>
        private void OnContextMenuOpening(object? sender, CancelEventArgs e)
        {
            cmiCopy.Enabled = !SelectedError.IsEmpty;
            cmiClearAll.Enabled = errorsListView.Items.Count > 0;
            cmiNextError.Enabled = errorsListView.SelectedItems.Count > 0;
            cmiPreviousError.Enabled = errorsListView.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Used by the constructor and Localize. The column titles set here replace those passed to
        /// the column constructors, and the plain button captions set here remain until
        /// UpdateButtonText writes counts.
        /// </summary>
        private void LoadFromResource()
        {
            columnCode.Title = StringConsts.ColumnHeaderCode;
            columnDescription.Title = StringConsts.ColumnHeaderDescription;
            columnFile.Title = StringConsts.ColumnHeaderFile;
            columnLine.Title = StringConsts.ColumnHeaderLine;

            cmiCopy.Text = StringConsts.CopyCaption;
            cmiClearAll.Text = StringConsts.ClearAllCaption;
            cmiNextError.Text = StringConsts.NextErrorCaption;
            cmiPreviousError.Text = StringConsts.PreviousErrorCaption;
            toolBar.SetToolText(buttonIdError, StringConsts.ErrorsCaption);
            toolBar.SetToolText(buttonIdWarning, StringConsts.WarningsCaption);
        }

        /// <summary>
        /// Toggling a filter rebuilds the rows immediately, even inside an update batch; the counts
        /// on the captions are unchanged, because they ignore the filters.
        /// </summary>
        private void OnErrorsButtonClick(object? sender, EventArgs e)
        {
            showErrors = !showErrors;
            toolBar.SetToolSticky(buttonIdError, showErrors);
            PopulateListBox();
        }

        /// <summary>
        /// Same as the errors toggle, but for the warnings filter and its button.
        /// </summary>
        private void OnWarningButtonClick(object? sender, EventArgs e)
        {
            showWarnings = !showWarnings;
            toolBar.SetToolSticky(buttonIdWarning, showWarnings);
            PopulateListBox();
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Veldevik.Common;

namespace Veldevik.Scripter.Debugger.UI
{
    /// <summary>
    /// <para lang="en">
    /// Provides the ability to view errors encountered in
    /// the program being debugged.
    /// </para>
    /// <para lang="ru">
    /// Обеспечивает возможность просмотра ошибок, обнаруженных в отлаживаемой
    /// программе.
    /// </para>
    /// </summary>
    [ToolboxBitmap(typeof(Errors), "Images.Errors.Icon.bmp")]
    public partial class Errors : UserControl, IUpdate
    {
        /// <summary>
        /// Indexes into the list view's small image list; SetScaledImages reads the same two images
        /// by position, so that list's order must match.
        /// </summary>
        private const int ErrorIndex = 0;
        private const int WarningIndex = 1;

        private IScriptDebuggerBase debugger;
        private int updateCount;
        private bool showErrors = true;
        private bool showWarnings = true;
        /// <summary>
        /// All diagnostics received, whatever the filters; the list view shows only the kinds
        /// currently enabled.
        /// </summary>
        private IList<ScriptCompilationDiagnostic> errors =
            new List<ScriptCompilationDiagnostic>();

        /// <summary>
        /// Initializes a new instance of the <see cref="Errors"/> class.
        /// </summary>
        public Errors()
        {
            InitializeComponent();
            // Must follow InitializeComponent: it fills the small image list that the status
            // labels and the item image indices use.
            SetScaledImages();
        }

        /// <summary>
        /// Occurs when user double-clicks an error in a list.
        /// </summary>
        public event EventHandler<ErrorClickEventArgs> ErrorClick;

        /// <summary>
        /// Gets the associated debugger.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(
            DesignerSerializationVisibility.Hidden)]
        public IScriptDebuggerBase Debugger
        {
            get
            {
                return debugger;
            }

            set
            {
                if (debugger != value)
                {
                    // Handlers are removed from the old debugger before attaching to the new one,
                    // so events never reach this panel twice; a debugger without ScriptRun is
                    // skipped.
                    if (debugger != null && debugger.ScriptRun != null)
                    {
                        debugger.ScriptRun.ScriptError -=
                            ScriptRun_ScriptError;
                        debugger.ScriptRun.ScriptCompiled -=
                            ScriptRun_ScriptCompiled;
                    }

                    debugger = value;

                    if (debugger != null && debugger.ScriptRun != null)
                    {
                        debugger.ScriptRun.ScriptError +=
                            ScriptRun_ScriptError;
                        debugger.ScriptRun.ScriptCompiled +=
                            ScriptRun_ScriptCompiled;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the selected error.
        /// </summary>
        [Browsable(false)]
        public ScriptCompilationDiagnostic SelectedError
        {
            get
            {
                if (lvErrorList.SelectedItems.Count > 0)
                {
                    return (ScriptCompilationDiagnostic)lvErrorList
                        .SelectedItems[0].Tag;
                }

                // Returned when nothing is selected; callers test IsEmpty instead of null.
                return ScriptCompilationDiagnostic.Zero;
            }
        }

        /// <summary>
        /// Gets the update counter.
        /// </summary>
        public int UpdateCount
        {
            get
            {
                return updateCount;
            }
        }

        /// <summary>
        /// Removes all errors.
        /// </summary>
        public virtual void Clear()
        {
            Reset();
        }

        /// <summary>
        /// Removes the errors by the specified filter.
        /// </summary>
        /// <param name="getFilterFunc">Checks the conditions of filter.
        /// </param>
        public virtual void Clear(
            Func<ScriptCompilationDiagnostic, bool> getFilterFunc)
        {
            // Walks backwards so RemoveAt does not shift entries not yet visited.
            for (int i = errors.Count - 1; i >= 0; i--)
            {
                var value = errors[i];

                if (getFilterFunc(value))
                {
                    errors.RemoveAt(i);
                }
            }

            // Refreshes even while updates are suspended.
            UpdateButtonText();
            PopulateListbox();
        }

        /// <summary>
        /// <para lang="en">
        /// Removes all errors from this instance of <see cref="Errors"/>
        /// class and updates its status bar.
        /// </para>
        /// <para lang="ru">
        /// Удаляет все ошибки из этого экземпляра класса <see cref="Errors"/>
        /// и обновляет его строку состояния.
        /// </para>
        /// </summary>
        public virtual void Reset()
        {
            errors.Clear();
            lvErrorList.Items.Clear();
            statusStrip1.Enabled = false;
            UpdateButtonText();
        }

        /// <summary>
        /// Adds <see cref="ScriptCompilationDiagnostic"/> to the displayed
        /// list of errors.
        /// </summary>
        /// <param name="error">The <see cref="ScriptCompilationDiagnostic"/>
        /// parameter.
        /// </param>
        public virtual void AddCompilerError(ScriptCompilationDiagnostic error)
        {
            // Shows the path relative to the debugger's scope when a resolver exists; the Tag
            // keeps the full name for navigation and copying.
            var scopeResolver = debugger?.ScopeResolutionService;

            var relativeFile = scopeResolver != null ?
                scopeResolver.GetRelativeFilePath(error.FileName) :
                error.FileName;

            var listViewItem = new ListViewItem(new string[] {
                    string.Format("{0}", error.Code),
                    string.Format("{0}", error.Message),
                    string.Format("{0}", relativeFile),
                    string.Format(
                        "{0}",
                        error.Line >= 0 ?
                        (error.Line + 1).ToString() :
                        string.Empty)});

            listViewItem.Tag = error;

            switch (error.Kind)
            {
                case ScriptCompilationDiagnosticKind.Error:
                    listViewItem.ImageIndex = ErrorIndex;
                    break;
                case ScriptCompilationDiagnosticKind.Warning:
                    listViewItem.ImageIndex = WarningIndex;
                    break;
            }

            // Only the list view gets the item; errors is untouched, so the next PopulateListbox
            // drops anything added directly through this method.
            lvErrorList.Items.Add(listViewItem);
        }

        /// <summary>
        /// Adds an array of <see cref="ScriptCompilationDiagnostic"/> to
        /// a list of errors.
        /// </summary>
        /// <param name="errors">Array of <see cref="ScriptCompilationDiagnostic"/>
        /// parameter.
        /// </param>
        public virtual void AddCompilerErrors(
            ScriptCompilationDiagnostic[] errors)
        {
            // Appends to the existing diagnostics; callers wanting a fresh list call Reset first.
            foreach (var error in errors)
            {
                this.errors.Add(error);
            }

            Update();
        }

        /// <inheritdoc/>
        public void Localize()
        {
            LoadFromResource();
        }

        /// <summary>
        /// Signals the object that initialization is starting.
        /// </summary>
        /// <return>The current number of active suspends.</return>
        public int BeginUpdate()
        {
            // BeginUpdate and DisableUpdate share one counter. Only EndUpdate refreshes on
            // reaching zero: Begin, Begin, End leaves 1 with no refresh, and the next End
            // refreshes.
            updateCount++;

            return updateCount;
        }

        /// <summary>
        /// Signals the object that initialization is complete.
        /// </summary>
        /// <return>The current number of active suspends.</return>
        public int EndUpdate()
        {
            updateCount--;

            if (updateCount == 0)
            {
                Update();
            }

            return updateCount;
        }

        /// <summary>
        /// <para lang="en">
        /// Suspends drawing operations until a call to the
        /// <see cref="EnableUpdate"/> method is made or the control is destroyed.
        /// </para>
        /// <para lang="ru">
        /// Приостанавливает операции рисования до тех пор, пока не будет
        /// выполнен вызово метода <see cref="EnableUpdate"/> или управление будет
        /// уничтожено.
        /// </para>
        /// </summary>
        /// <returns>
        /// <para lang="en">The current number of active suspends.</para>
        /// <para lang="ru">Текущее количество активных приостановок.</para>
        /// </returns>
        public int DisableUpdate()
        {
            updateCount++;

            return updateCount;
        }

        /// <summary>
        /// <para lang="en">
        /// Resumes usual drawing operations.
        /// </para>
        /// <para lang="ru">
        /// Возобновляет обычные операции рисования.
        /// </para>
        /// </summary>
        /// <returns>
        /// <para lang="en">The current number of active suspends.</para>
        /// <para lang="ru">Текущее количество активных приостановок.</para>
        /// </returns>
        public virtual int EnableUpdate()
        {
            // Unlike EndUpdate, reaching zero here does not refresh; call Update afterwards.
            updateCount--;

            return updateCount;
        }

        /// <summary>
        /// Refreshes the status bar and the list of errors when updates
        /// are not suspended.
        /// </summary>
        public virtual void Update()
        {
            // This method hides Control.Update, which is not virtual, so calls through a Control
            // reference run the base method. Nothing is refreshed while the counter is above zero.
            if (updateCount == 0)
            {
                UpdateButtonText();
                PopulateListbox();
            }
        }

        private void SetScaledImages()
        {
            DisplayScalingHelper.SetToolStripImageScaling(statusStrip1);
            ScalingHelper.InitializeScaledImageList(
                lvErrorList,
                "ErrorsImageList");
            // Images 0 and 1 must be the error and warning icons, matching ErrorIndex and
            // WarningIndex.
            sslErrors.Image = lvErrorList.SmallImageList.Images[0];
            sslWarning.Image = lvErrorList.SmallImageList.Images[1];
        }

        private void ScriptRun_ScriptError(object sender, ScriptErrorEventArgs e)
        {
            // While updates are suspended, the diagnostics are appended on the control's thread
            // without Reset and without stopping the debugger; they appear on the final EndUpdate.
            if (updateCount > 0)
            {
                if (e.Errors != null)
                {
                    Invoke(new Action(() => AddCompilerErrors(e.Errors)));
                }

                return;
            }

            // Invoke runs the block on the control's thread and blocks the raising thread until it
            // finishes.
            Invoke(new Action(() =>
            {
                if (Debugger.IsStarted)
                {
                    // The stop request is not awaited, so the list is refilled while stopping may
                    // still be under way.
                    Debugger.StopDebuggingAsync();
                }

                if (e.Errors != null)
                {
                    // Suppresses redrawing between clearing and refilling; PopulateListbox nests
                    // its own BeginUpdate inside this one.
                    lvErrorList.BeginUpdate();
                    try
                    {
                        Reset();
                        AddCompilerErrors(e.Errors);
                    }
                    finally
                    {
                        lvErrorList.EndUpdate();
                    }
                }
            }));
        }

        private void ScriptRun_ScriptCompiled(object sender, EventArgs e)
        {
            Invoke(new Action(() =>
            {
                // A successful compile clears earlier diagnostics, but not while updates are
                // suspended.
                if (updateCount == 0)
                {
                    Reset();
                }
            }));
        }

        private void NavigateToError()
        {
            var error = SelectedError;

            // The Zero value from SelectedError raises no event.
            if (!error.IsEmpty && ErrorClick != null)
            {
                ErrorClick(this, new ErrorClickEventArgs { Error = error });
            }
        }

        private void lvErrorList_DoubleClick(object sender, EventArgs e)
        {
            NavigateToError();
        }

        private void sslErrors_Click(object sender, EventArgs e)
        {
            // Toggles a filter; the counts in the status labels still include hidden diagnostics.
            showErrors = !showErrors;
            UpdateButtonText();
            PopulateListbox();
        }

        private void sslWarning_Click(object sender, EventArgs e)
        {
            showWarnings = !showWarnings;
            UpdateButtonText();
            PopulateListbox();
        }

        private void UpdateButtonText()
        {
            // Info marks a shown kind and Control a hidden one.
            sslErrors.BackColor = showErrors ?
                SystemColors.Info : SystemColors.Control;

            sslWarning.BackColor = showWarnings ?
                SystemColors.Info : SystemColors.Control;

            int warnings = 0;
            int errorKind = 0;

            foreach (var error in errors)
            {
                switch (error.Kind)
                {
                    case ScriptCompilationDiagnosticKind.Error:
                        errorKind++;
                        break;
                    case ScriptCompilationDiagnosticKind.Warning:
                        warnings++;
                        break;
                }
            }

            // Singular text only for exactly one; zero and several use the plural format.
            sslErrors.Text = errorKind == 1 ?
                string.Format(StringConsts.ErrorText, errorKind) :
                string.Format(StringConsts.ErrorsText, errorKind);

            sslWarning.Text = warnings == 1 ?
                string.Format(StringConsts.WarningText, warnings) :
                string.Format(StringConsts.WarningsText, warnings);

            // With no diagnostics the strip is disabled, so the filter labels cannot be clicked.
            statusStrip1.Enabled = errorKind > 0 || warnings > 0;
        }

        private void PopulateListbox()
        {
            lvErrorList.BeginUpdate();
            try
            {
                lvErrorList.Items.Clear();

                // Warnings are listed before errors; within each kind the received order is kept.
                if (showWarnings)
                {
                    foreach (var error in errors)
                    {
                        if (error.Kind == ScriptCompilationDiagnosticKind.Warning)
                        {
                            AddCompilerError(error);
                        }
                    }
                }

                if (showErrors)
                {
                    foreach (var error in errors)
                    {
                        if (error.Kind == ScriptCompilationDiagnosticKind.Error)
                        {
                            AddCompilerError(error);
                        }
                    }
                }
            }
            finally
            {
                lvErrorList.EndUpdate();
            }
        }

        private void cmiCopy_Click(object sender, EventArgs e)
        {
            StringBuilder sb = new StringBuilder();

            if (lvErrorList.SelectedItems.Count > 0)
            {
                for (int i = 0; i < lvErrorList.SelectedItems.Count; i++)
                {
                    var error = (ScriptCompilationDiagnostic)lvErrorList
                        .SelectedItems[i].Tag;

                    if (!error.IsEmpty)
                    {
                        var line = string.Format(
                            StringConsts.ErrorCode,
                            error.Code,
                            error.Message,
                            error.FileName,
                            error.Line + 1);

                        // Entries are separated by newlines, with none after the last.
                        if (sb.Length > 0)
                        {
                            sb.AppendLine();
                        }

                        sb.Append(line);
                    }
                }

                Clipboard.SetText(sb.ToString());
            }
        }

        private void cmiClearAll_Click(object sender, EventArgs e)
        {
            // Removes every diagnostic, including kinds hidden by the filters.
            Clear();
        }

        private void cmiNextError_Click(object sender, EventArgs e)
        {
            lvErrorList.BeginUpdate();
            try
            {
                if (lvErrorList.SelectedItems.Count > 0)
                {
                    int index = lvErrorList.SelectedIndices[0];
                    lvErrorList.Items[index].Selected = false;

                    // Wraps around: with three items, index 2 moves to 0.
                    index = index == lvErrorList.Items.Count - 1 ? 0 : index + 1;
                    lvErrorList.Items[index].Selected = true;

                    NavigateToError();
                }
            }
            finally
            {
                lvErrorList.EndUpdate();
            }
        }

        private void cmiPreviousError_Click(object sender, EventArgs e)
        {
            lvErrorList.BeginUpdate();
            try
            {
                if (lvErrorList.SelectedItems.Count > 0)
                {
                    int index = lvErrorList.SelectedIndices[0];
                    lvErrorList.Items[index].Selected = false;

                    // Wraps around: index 0 moves to the last item.
                    index = index == 0 ? lvErrorList.Items.Count - 1 : index - 1;
                    lvErrorList.Items[index].Selected = true;

                    NavigateToError();
                }
            }
            finally
            {
                lvErrorList.EndUpdate();
            }
        }

        private void cmErrors_Opening(object sender, CancelEventArgs e)
        {
            // Copy depends on the first selected item only; Clear All on the visible items, not on
            // hidden ones.
            cmiCopy.Enabled = !SelectedError.IsEmpty;
            cmiClearAll.Enabled = lvErrorList.Items.Count > 0;
            cmiNextError.Enabled = lvErrorList.SelectedItems.Count > 0;
            cmiPreviousError.Enabled = lvErrorList.SelectedItems.Count > 0;
        }

        private void Errors_Load(object sender, EventArgs e)
        {
            LoadFromResource();
            // Must follow LoadFromResource, which sets the status labels to captions that this
            // replaces with counts.
            UpdateButtonText();
        }

        private void LoadFromResource()
        {
            chCode.Text = StringConsts.ColumnHeaderCode;
            chDescription.Text = StringConsts.ColumnHeaderDescription;
            chFile.Text = StringConsts.ColumnHeaderFile;
            chLine.Text = StringConsts.ColumnHeaderLine;
            cmiCopy.Text = StringConsts.CopyCaption;
            cmiClearAll.Text = StringConsts.ClearAllCaption;
            cmiNextError.Text = StringConsts.NextErrorCaption;
            cmiPreviousError.Text = StringConsts.PreviousErrorCaption;
            // These captions are replaced by counts on the next UpdateButtonText; Localize alone
            // leaves them showing.
            sslErrors.Text = StringConsts.ErrorsCaption;
            sslWarning.Text = StringConsts.WarningsCaption;
        }
    }
}

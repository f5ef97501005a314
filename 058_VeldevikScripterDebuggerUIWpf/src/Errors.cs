using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Veldevik.Common;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    /// <summary>
    /// The diagnostics of the last failed compilation of the debugger's script: a failed compile
    /// stops the session and fills the list (warnings and errors each behind a toggle button that
    /// shows their count), a successful compile empties it; double-click raises ErrorClick.
    /// </summary>
    public class Errors : UserControl, IUpdate
    {
        private readonly ListView lvErrorList = new ListView { Name = "lvErrorList" };
        private readonly ToggleButton sslErrors = new ToggleButton { Name = "sslErrors", IsChecked = true, Margin = new Thickness(0, 0, 4, 0) };
        private readonly ToggleButton sslWarning = new ToggleButton { Name = "sslWarning", IsChecked = true };
        private readonly GridViewColumn chCode = new GridViewColumn { Width = 70, DisplayMemberBinding = new System.Windows.Data.Binding(nameof(ErrorItem.Code)) };
        private readonly GridViewColumn chDescription = new GridViewColumn { Width = 400, DisplayMemberBinding = new System.Windows.Data.Binding(nameof(ErrorItem.Description)) };
        private readonly GridViewColumn chFile = new GridViewColumn { Width = 200, DisplayMemberBinding = new System.Windows.Data.Binding(nameof(ErrorItem.File)) };
        private readonly GridViewColumn chLine = new GridViewColumn { Width = 50, DisplayMemberBinding = new System.Windows.Data.Binding(nameof(ErrorItem.Line)) };

        /// <summary>
        /// All diagnostics received, whatever the filters.
        /// </summary>
        private readonly List<ScriptCompilationDiagnostic> errors = new List<ScriptCompilationDiagnostic>();
        private IScriptDebuggerBase debugger;
        private int updateCount;

        public Errors()
        {
            lvErrorList.View = new GridView { Columns = { chCode, chDescription, chFile, chLine } };
            lvErrorList.MouseDoubleClick += (o, e) => NavigateToError();
            sslErrors.Click += (o, e) => Update();
            sslWarning.Click += (o, e) => Update();

            var statusBar = new StatusBar { Items = { sslErrors, sslWarning } };
            DockPanel.SetDock(statusBar, Dock.Top);
            Content = new DockPanel { Children = { statusBar, lvErrorList } };
            Localize();
        }

        /// <summary>
        /// Occurs when the user double-clicks an error.
        /// </summary>
        public event EventHandler<ErrorClickEventArgs> ErrorClick;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IScriptDebuggerBase Debugger
        {
            get => debugger;
            set
            {
                if (debugger == value)
                    return;
                if (debugger?.ScriptRun != null)
                {
                    debugger.ScriptRun.ScriptError -= ScriptRun_ScriptError;
                    debugger.ScriptRun.ScriptCompiled -= ScriptRun_ScriptCompiled;
                }

                debugger = value;
                if (debugger?.ScriptRun != null)
                {
                    debugger.ScriptRun.ScriptError += ScriptRun_ScriptError;
                    debugger.ScriptRun.ScriptCompiled += ScriptRun_ScriptCompiled;
                }
            }
        }

        /// <summary>
        /// The selected diagnostic, or ScriptCompilationDiagnostic.Zero.
        /// </summary>
        [Browsable(false)]
        public ScriptCompilationDiagnostic SelectedError => (lvErrorList.SelectedItem as ErrorItem)?.Error ?? ScriptCompilationDiagnostic.Zero;

        public int UpdateCount => updateCount;

        /// <summary>
        /// The diagnostics the filters show: warnings first, then errors.
        /// </summary>
        private IEnumerable<ScriptCompilationDiagnostic> VisibleErrors =>
            errors.Where(x => x.Kind == ScriptCompilationDiagnosticKind.Warning && sslWarning.IsChecked == true)
                .Concat(errors.Where(x => x.Kind == ScriptCompilationDiagnosticKind.Error && sslErrors.IsChecked == true));

        public virtual void Clear()
        {
            errors.Clear();
            Update();
        }

        public virtual void AddCompilerErrors(ScriptCompilationDiagnostic[] errors)
        {
            this.errors.AddRange(errors);
            Update();
        }

        public int BeginUpdate()
        {
            return ++updateCount;
        }

        public int EndUpdate()
        {
            if (--updateCount == 0)
                Update();
            return updateCount;
        }

        public int DisableUpdate()
        {
            return ++updateCount;
        }

        /// <summary>
        /// Unlike EndUpdate, reaching zero does not refresh; call Update afterwards.
        /// </summary>
        public int EnableUpdate()
        {
            return --updateCount;
        }

        /// <summary>
        /// Refreshes the counts and the list unless updates are suspended.
        /// </summary>
        public virtual void Update()
        {
            if (updateCount > 0)
                return;

            sslErrors.Content = string.Format("{0} {1}", errors.Count(x => x.Kind == ScriptCompilationDiagnosticKind.Error), StringConsts.ErrorsCaption);
            sslWarning.Content = string.Format("{0} {1}", errors.Count(x => x.Kind == ScriptCompilationDiagnosticKind.Warning), StringConsts.WarningsCaption);

            var scopeResolutionService = debugger?.ScopeResolutionService;
            lvErrorList.ItemsSource = new ObservableCollection<ErrorItem>(VisibleErrors.Select(x => new ErrorItem(x,
                scopeResolutionService != null && x.FileName != null ? scopeResolutionService.GetRelativeFilePath(x.FileName) : x.FileName)));
        }

        public void Localize()
        {
            chCode.Header = StringConsts.ColumnHeaderCode;
            chDescription.Header = StringConsts.ColumnHeaderDescription;
            chFile.Header = StringConsts.ColumnHeaderFile;
            chLine.Header = StringConsts.ColumnHeaderLine;
            Update();
        }

        private void ScriptRun_ScriptError(object sender, ScriptErrorEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                if (Debugger.IsStarted)
                    Debugger.StopDebuggingAsync();

                if (e.Errors != null)
                {
                    errors.Clear();
                    AddCompilerErrors(e.Errors);
                }
            });
        }

        private void ScriptRun_ScriptCompiled(object sender, EventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                if (updateCount == 0)
                    Clear();
            });
        }

        private void NavigateToError()
        {
            var error = SelectedError;
            if (!error.IsEmpty)
                ErrorClick?.Invoke(this, new ErrorClickEventArgs { Error = error });
        }

        /// <summary>
        /// A row: code, message, file (relative to the debugger's scope) and 1-based line.
        /// </summary>
        protected class ErrorItem
        {
            public ErrorItem(ScriptCompilationDiagnostic error, string file)
            {
                Error = error;
                File = file;
            }

            public ScriptCompilationDiagnostic Error { get; }

            public string Code => Error.Code;

            public string Description => Error.Message;

            public string File { get; }

            public string Line => Error.Line >= 0 ? (Error.Line + 1).ToString() : string.Empty;
        }
    }
}

/*
 * Shows a script's compilation diagnostics in a list beneath a toolbar with Errors and Warnings
 * toggle buttons. Diagnostics arrive from the debugger's script run events or from
 * AddCompilerErrors and go into the private errors list. UpdateState then recounts them for the
 * button captions, and PopulateListBox rebuilds the static ErrorList of rows that the
 * CollectionView displays, filtered by the two toggles. Reset empties the displayed rows and all
 * or part of the errors list. Selecting a row updates SelectedItem and SelectedIndex, and the
 * context menu copies the selection, clears everything or raises ErrorClick for it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;

using Veldevik.Common;
using Veldevik.Maui;
using Veldevik.Scripter.Debugger.UI.MitaVo;
using Veldevik.Scripter.UI;

namespace Veldevik.Scripter.Debugger.UI.MAUI
{
    /// <summary>
    /// Control for showing the list of compilation errors and warnings.
    /// </summary>
    public class ErrorsView : ContentView, IDebuggerErrorsPanel
    {
        /// <summary>
        /// List of all errors and warning in the currently compiled script.
        /// </summary>
        public static ObservableCollection<ErrorData> ErrorList { get; private set; } = new();

        /// <summary>
        /// Occurs when user selects an error in a list view.
        /// </summary>
        public event EventHandler<Veldevik.Scripter.Debugger.UI.MitaVo.ErrorClickEventArgs>? ErrorClick;

        /// <summary>
        /// Gets or sets the object that connects ErrorView with debugger.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public IScriptDebuggerBase? Debugger
        {
            get
            {
                return debugger;
            }

            set
            {
                // Handlers are moved only when a different debugger is assigned, so reassigning
                // the same instance does not add the same handlers a second time.
                if (debugger != value)
                {
                    if (debugger is not null && debugger.ScriptRun is not null)
                    {
                        // Detaching from the previous run first keeps its error and compile events
                        // from still resetting or filling this view after the switch.
                        debugger.ScriptRun.ScriptError -= ScriptRun_ScriptError;
                        debugger.ScriptRun.ScriptCompiled -= ScriptRun_ScriptCompiled;
                    }

                    var oldValue = debugger;
                    debugger = value;

                    // A debugger without a ScriptRun is stored but connected to no events, so the
                    // list then changes only through direct calls such as AddCompilerErrors.
                    if (debugger is not null && debugger.ScriptRun is not null)
                    {
                        debugger.ScriptRun.ScriptError += ScriptRun_ScriptError;
                        debugger.ScriptRun.ScriptCompiled += ScriptRun_ScriptCompiled;
                    }

                    // Runs after the new subscriptions are in place, so overrides see the view
                    // already connected to the new debugger.
                    OnDebuggerChanged(oldValue, debugger);
                }
            }
        }

        /// <summary>
        /// Gets last selected error. If there is no selected error, the property returns <see cref="ScriptCompilationDiagnostic.Zero"/>.
        /// </summary>
        public ScriptCompilationDiagnostic SelectedError
        {
            get
            {
                // Reads the list's own selection. No selection, or an item that is not an
                // ErrorData row, yields ScriptCompilationDiagnostic.Zero, which NavigateToError
                // skips through IsEmpty.
                object? selectedItem = errorsCollectionView.SelectedItem;
                if (selectedItem != null
                    && selectedItem is ErrorData item)
                {
                    return item.Error;
                }

                return ScriptCompilationDiagnostic.Zero;
            }
        }

        /// <summary>
        /// Gets the index of the selected item in the internal listbox.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int? SelectedIndex
        {
            get
            {
                return selectedIndex;
            }

            set
            {
                // PropertyChanged is raised only on a real change, so repeated selection events
                // for the same index do not notify listeners again.
                if (selectedIndex != value)
                {
                    selectedIndex = value;
                    OnPropertyChanged(nameof(SelectedIndex));
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected item in the internal listbox.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ErrorData? SelectedItem
        {
            get
            {
                return selectedItem;
            }

            set
            {
                // This property is the binding source for the list's SelectedItem, so raising
                // PropertyChanged here is what lets the list follow a value set in code.
                if (selectedItem != value)
                {
                    selectedItem = value;
                    OnPropertyChanged(nameof(SelectedItem));
                }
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
        /// Clears all errors and warnings.
        /// </summary>
        public virtual void Clear()
        {
            // A call with no arguments binds to this overload rather than the optional-parameter
            // one, and clears every stored diagnostic.
            Reset(false);
        }

        /// <inheritdoc/>
        public virtual void Clear(bool onlyInSource = false)
        {
            Reset(onlyInSource);
        }

        /// <inheritdoc/>
        public virtual void Reset(bool onlyInSource = false)
        {
            if (onlyInSource)
            {
                // Keeps entries whose UserData is null, not a bool, or false, and drops only those
                // marked with boxed true. For example, UserData values null, false, true and "x"
                // keep three of the four.
                errors = errors
                    .Where(err => err.UserData is null || err.UserData is not bool || !(bool)err.UserData)
                    .ToList();
            }
            else
            {
                errors.Clear();
            }

            // The rows are emptied but not rebuilt from the kept entries. After a partial reset
            // those entries are shown again only on the next PopulateListBox, while the button
            // counts below already include them.
            ErrorList.Clear();
            UpdateButtonText();
        }

        /// <inheritdoc/>
        public virtual void AddCompilerError(ScriptCompilationDiagnostic error)
        {
            var resService = debugger?.ScopeResolutionService;
            var filename = resService is null ? error.FileName : resService.GetRelativeFilePath(error.FileName);
            // Copies the display fields out of the diagnostic and keeps the diagnostic itself in
            // Error, which SelectedError and CopyCommand read back.
            var item = new ErrorData()
            {
                Error = error,
                Code = error.Code,
                Description = error.Message,
                File = error.FileName,
                Line = error.Line,
            };

            // Only the displayed rows grow; the errors list and the button counts are unchanged,
            // and the row is dropped by the next PopulateListBox unless the diagnostic is also in
            // errors.
            ErrorList.Add(item);
        }

        /// <inheritdoc/>
        public virtual void UpdateState()
        {
            // While updateCount is non-zero the recount and rebuild are skipped, so diagnostics
            // added meanwhile stay in errors without being shown.
            if (updateCount == 0)
            {
                UpdateButtonText();
                PopulateListBox();
            }
        }

        /// <inheritdoc/>
        public virtual void AddCompilerErrors(ScriptCompilationDiagnostic[] errors)
        {
            // Appends to the existing diagnostics rather than replacing them;
            // ScriptRun_ScriptError calls Reset first when it wants a fresh list.
            foreach (var error in errors)
                this.errors.Add(error);
            UpdateState();
        }

        /// <summary>
        /// Is called when <see cref="Debugger"/> property is changed.
        /// </summary>
        protected virtual void OnDebuggerChanged(IScriptDebuggerBase? oldValue, IScriptDebuggerBase? newValue)
        {
        }

        private readonly CollectionView errorsCollectionView;
        /// <summary>
        /// UpdateState, ScriptRun_ScriptError and ScriptRun_ScriptCompiled rebuild or reset the
        /// list only while this is zero; otherwise incoming errors only accumulate.
        /// </summary>
        private readonly int updateCount = 0;
        /// <summary>
        /// Full set of diagnostics, independent of the toggles; ErrorList holds only the rows
        /// currently shown from it. A partial Reset replaces this list with a filtered copy.
        /// </summary>
        private List<ScriptCompilationDiagnostic> errors = new List<ScriptCompilationDiagnostic>();
        private IScriptDebuggerBase? debugger;
        private ErrorData? selectedItem = null;
        private int? selectedIndex = null;
        /// <summary>
        /// Filters applied by PopulateListBox and flipped by the toolbar buttons; both start on, so
        /// every error and warning is listed.
        /// </summary>
        private bool showErrors = true;
        private bool showWarnings = true;
        private readonly SimpleToolBarView toolBar = new();
        private readonly SimpleToolBarView.IToolBarItem errorButton;
        private readonly SimpleToolBarView.IToolBarItem warningButton;

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorsView"/> class.
        /// </summary>
        public ErrorsView()
        {
            {
                // Sticky buttons keep a pressed state. Their clicks only flip the show flags and
                // rebuild the rows, and UpdateButtonText writes the counts into their captions.
                errorButton = toolBar.AddStickyButton("Errors", "Errors", global::MitaVo.KnownSvgImages.ImgMessageBoxError, null);
                warningButton = toolBar.AddStickyButton("Warnings", "Warnings", global::MitaVo.KnownSvgImages.ImgMessageBoxWarning, null);
                errorButton.ClickedAction = () => ErrorButtonClick();
                warningButton.ClickedAction = () => WarningButtonClick();

                // The context menu is attached to the whole list, and its commands act on the
                // current selection, which the right-click gesture below sets first.
                var flyout = new MenuFlyout
                {
                    new MenuFlyoutItem { Text = "Copy", Command = new Command(() => CopyCommand()) },
                    new MenuFlyoutItem { Text = "Clear All", Command = new Command(() => ClearAllCommand()) },
                    new MenuFlyoutSeparator(),
                    new MenuFlyoutItem { Text = "Next Error", Command = new Command(() => NextErrorCommand()) },
                    new MenuFlyoutItem { Text = "Previous Error", Command = new Command(() => PreviousErrorCommand()) }
                };
                // One recognizer is shared by every row grid the template creates. The sender of
                // Tapped is the tapped grid, whose BindingContext is that row's ErrorData.
                var tapGesture = new TapGestureRecognizer { Buttons = ButtonsMask.Secondary }; // Right-click gesture
                errorsCollectionView = new CollectionView
                {
                    ItemTemplate = new DataTemplate(() =>
                    {
                        // Each row holds the icon in column 0, then code, description, file and
                        // line in columns 1 to 4.
                        var grid = new Grid { Padding = 5 };
                        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                        var icon = new Image
                        {
                            Aspect = Aspect.AspectFill,
                            HeightRequest = 16,
                            WidthRequest = 16,
                        };
                        icon.SetBinding(Image.SourceProperty, static (ErrorData item) => item.ImageUrl);
                        var codeLabel = new Label
                        {
                            FontAttributes = FontAttributes.Bold,
                        };
                        codeLabel.SetBinding(Label.TextProperty, static (ErrorData item) => item.Code);

                        var descriptionLabel = new Label
                        {
                            FontAttributes = FontAttributes.Bold,
                        };
                        descriptionLabel.SetBinding(Label.TextProperty, static (ErrorData item) => item.Description);

                        var fileLabel = new Label
                        {
                            FontAttributes = FontAttributes.Bold,
                        };
                        fileLabel.SetBinding(Label.TextProperty, static (ErrorData item) => item.File);

                        var lineLabel = new Label
                        {
                            FontAttributes = FontAttributes.Bold,
                        };
                        lineLabel.SetBinding(Label.TextProperty, static (ErrorData item) => item.Line);

                        grid.Add(icon);
                        grid.Add(codeLabel, 1, 0);
                        grid.Add(descriptionLabel, 2, 0);
                        grid.Add(fileLabel, 3, 0);
                        grid.Add(lineLabel, 4, 0);
                        grid.GestureRecognizers.Add(tapGesture);
                        return grid;
                    })
                };
                // Because the source is the static collection, every ErrorsView instance displays,
                // and clears, the same rows.
                errorsCollectionView.ItemsSource = ErrorList;
                FlyoutBase.SetContextFlyout(errorsCollectionView, flyout);
                // A right-click selects the row under the pointer, so Copy or Next Error from the
                // context menu works on that row rather than on an earlier selection.
                tapGesture.Tapped += (sender, e) =>
                {
                    if (sender is Microsoft.Maui.Controls.View view
                        && view.BindingContext is ErrorData info)
                    {
                        errorsCollectionView.SelectedItem = info;
                    }
                };
            }

            // Links the list's selection to this view's SelectedItem property, so the selection
            // can be changed from either side.
            errorsCollectionView.SetBinding(CollectionView.SelectedItemProperty, new Binding(nameof(SelectedItem), source: this));
            errorsCollectionView.SelectionChanged += OnSelectionChanged;
            // Single selection means at most one entry is selected, so Copy places no more
            // than one line on the clipboard.
            errorsCollectionView.SelectionMode = SelectionMode.Single;

            // The toolbar sits in an auto-sized first row and the list fills the rest; the toolbar
            // stays in row 0 by default.
            var container = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Star),
                },
            };
            container.Children.Add(this.toolBar);
            container.Children.Add(this.errorsCollectionView);
            Grid.SetRow(this.errorsCollectionView, 1);
            this.Content = container;
            // Sets the first captions from the empty errors list, which gives the plural forms
            // with a count of zero.
            UpdateButtonText();
        }

        private void OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            // In single selection mode CurrentSelection has at most one item; an empty selection
            // sets SelectedIndex to null.
            var item = e.CurrentSelection.FirstOrDefault() as ErrorData;
            if (item is not null)
            {
                // This is an index among the shown rows, so it shifts when a toggle hides the
                // warnings that are listed first.
                SelectedIndex = ErrorList.IndexOf(item);
            }
            else
            {
                SelectedIndex = null;
            }
        }

        private void UpdateButtonText()
        {
            int warnings = 0;
            int errors = 0;

            // Counts come from errors, not from the shown rows, so hiding a kind with its button
            // leaves the captions unchanged. Kinds other than Error and Warning are not counted.
            foreach (var error in this.errors)
            {
                switch (error.Kind)
                {
                    case ScriptCompilationDiagnosticKind.Error:
                        errors++;
                        break;
                    case ScriptCompilationDiagnosticKind.Warning:
                        warnings++;
                        break;
                }
            }

            // The singular format is chosen only for exactly one. For example, 1 error and 3
            // warnings give ErrorText with 1 and WarningsText with 3, and zero uses the plural
            // forms.
            errorButton.Text = errors == 1 ? string.Format(StringConsts.ErrorText, errors)
                : string.Format(StringConsts.ErrorsText, errors);
            warningButton.Text = warnings == 1 ? string.Format(StringConsts.WarningText, warnings)
                : string.Format(StringConsts.WarningsText, warnings);
            toolBar.IsEnabled = true;
        }

        private void PopulateListBox()
        {
            // Rebuilt from scratch on every call, so rows added through AddCompilerError alone are
            // dropped here.
            ErrorList.Clear();

            // Warnings are listed before errors whatever their order in errors. For example, E1,
            // W1, E2 become W1, E1, E2.
            if (showWarnings)
            {
                foreach (var error in errors)
                    if (error.Kind == ScriptCompilationDiagnosticKind.Warning)
                        AddCompilerError(error);
            }

            if (showErrors)
            {
                foreach (var error in errors)
                    if (error.Kind == ScriptCompilationDiagnosticKind.Error)
                        AddCompilerError(error);
            }
        }

        private void ScriptRun_ScriptError(object? sender, ScriptErrorEventArgs e)
        {
            // With a non-zero updateCount the errors are appended without stopping the debugger or
            // dropping earlier entries.
            if (updateCount > 0)
            {
                if (e.Errors is not null)
                    AddCompilerErrors(e.Errors);
                return;
            }

            var debugger = Debugger;

            // A running debug session is stopped when the script reports errors. The returned task
            // is not awaited, so filling the list does not wait for the stop.
            if (debugger?.IsStarted ?? false)
            {
                debugger.StopDebuggingAsync();
            }

            // New errors replace the earlier list rather than adding to it; when Errors is null
            // the earlier list stays shown.
            if (e.Errors is not null)
            {
                Reset(false);
                AddCompilerErrors(e.Errors);
            }
        }

        private void ScriptRun_ScriptCompiled(object? sender, System.EventArgs e)
        {
            // A completed compile clears all stored diagnostics and rows, so earlier errors
            // disappear once the script compiles.
            if (updateCount == 0)
            {
                Reset(false);
            }
        }

        private void NavigateToError()
        {
            var err = SelectedError;
            // Nothing is raised for an empty selection, so ErrorClick handlers receive only
            // diagnostics that are not empty.
            if (!err.IsEmpty)
            {
                ErrorClick?.Invoke(this, new Veldevik.Scripter.Debugger.UI.MitaVo.ErrorClickEventArgs() { Error = err });
            }
        }

        private void CopyCommand()
        {
            var sb = new System.Text.StringBuilder();

            // With nothing selected the clipboard is left untouched, instead of being overwritten
            // with an empty string.
            // The list is in single selection mode, where SelectedItems stays empty: the selection is SelectedItem.
            IList<object> selectedItems = errorsCollectionView.SelectedItem is null ? new List<object>() : new List<object> { errorsCollectionView.SelectedItem };
            if (selectedItems.Count > 0)
            {
                for (var i = 0; i < selectedItems.Count; i++)
                {
                    var item = selectedItems[i] as ErrorData;
                    var err = item is not null ? item.Error : ScriptCompilationDiagnostic.Zero;
                    if (!err.IsEmpty)
                    {
                        var s = string.Format(StringConsts.ErrorCode, err.Code, err.Message, err.FileName, err.Line + 1);
                        if (sb.Length > 0)
                            sb.AppendLine();
                        sb.Append(s);
                    }
                }

                global::MitaVo.Clipboard.SetText(sb.ToString());
            }
        }

        private void ClearAllCommand()
        {
            // Goes through the virtual Clear, so an override also runs for the menu command.
            Clear();
        }

        private void NextErrorCommand()
        {
            // Does nothing without a selection; with one, it raises ErrorClick for the currently
            // selected entry.
            if (errorsCollectionView.SelectedItem is not null)
            {
                NavigateToError();
            }
        }

        private void PreviousErrorCommand()
        {
        }

        private void ErrorButtonClick()
        {
            // Only the shown rows change; the stored diagnostics and the button captions stay as
            // they are.
            showErrors = !showErrors;
            PopulateListBox();
        }

        private void WarningButtonClick()
        {
            showWarnings = !showWarnings;
            PopulateListBox();
        }
    }
}

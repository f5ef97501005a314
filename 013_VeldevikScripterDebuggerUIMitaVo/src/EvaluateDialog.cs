/*
 * Dialog that evaluates a typed debugger expression, shows results in a tree, and can raise
 * WatchAdded for the current expression or open a set-value dialog for a result node. Evaluation
 * and tree filling are delegated to an EvaluationResultsTreeController, built whenever Debugger is
 * set to a new non-null instance; without one, evaluation does nothing. The controller calls
 * UpdateControlsState back, which locks input while an evaluation runs and, once it ends, restores
 * focus and selection per the ExpressionBoxState stored when it began. On load, resource captions
 * are applied and, if EvaluateCurrentException is set, $exception is evaluated at once.
 */
using System;
using System.Threading.Tasks;

using Veldevik.Drawing;
using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using MitaVo;

using Veldevik.Common;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    /// <summary>Expression evaluation dialog.</summary>
    public class EvaluateDialog : DialogWindow
    {
        /// <summary>Indicates whether code completion is enabled in expression text box.</summary>
        public class CodeCompletionOptions
        {
            /// <summary>Initializes a new instance of the <see cref="CodeCompletionOptions"/> class.</summary>
            /// <param name="codeCompletionEnabled">Value for <see cref="CodeCompletionEnabled"/> property.</param>
            private CodeCompletionOptions(bool codeCompletionEnabled)
            {
                // The constructor is private, so Disabled and Enabled are the only instances and
                // can be compared by reference.
                CodeCompletionEnabled = codeCompletionEnabled;
            }

            /// <summary>Gets whether code completion is enabled in expression text box.</summary>
            public bool CodeCompletionEnabled { get; private set; }

            /// <summary>Code completion is disabled.</summary>
            public static readonly CodeCompletionOptions Disabled = new CodeCompletionOptions(false);

            /// <summary>Code completion is enabled.</summary>
            public static readonly CodeCompletionOptions Enabled = new CodeCompletionOptions(true);
        }

        /// <summary>Defines expression box state.</summary>
        [Flags]
        public enum ExpressionBoxState
        {
            /// <summary>No state.</summary>
            None = 0,

            /// <summary>Expression box has focus.</summary>
            Focused = 0x01,

            /// <summary>Expression box text is selected.</summary>
            Selected = 0x02,
        }

        private readonly ObjectUniqueId labelIdStatus;
        private readonly CodeCompletionOptions codeCompletionOptions;
        /// <summary>
        /// Created as an ExpressionTextBox; the constructor casts it to Control to set layout,
        /// parent and TextChanged, and uses the interface for text, selection and focus.
        /// </summary>
        private readonly IExpressionComboBox ExpressionComboBox;
        private IScriptDebuggerBase? debugger;

        /// <summary>
        /// Focus and selection requests saved by EvaluateCurrentExpressionAsync(state) and applied
        /// by the parameterless UpdateControlsState once the controller reports that evaluation has
        /// finished; reset to None after being applied.
        /// </summary>
        private ExpressionBoxState expressionBoxState = ExpressionBoxState.None;
        /// <summary>
        /// Null until a non-null Debugger is set; it fills the results tree and is disposed when
        /// the debugger changes.
        /// </summary>
        private EvaluationResultsTreeController? treeController;
        /// <summary>
        /// Backing delegate for the WatchAdded event, so the add accessor can also enable the Add
        /// Watch button.
        /// </summary>
        private EventHandler<WatchAddedEventArgs>? watchAdded;

        private readonly StackPanel EvaluatePanel = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Top,
            Layout = LayoutStyle.Horizontal,
        };

        private readonly Button EvaluateButton = new Button
        {
            Text = "Evaluate",
            HorizontalAlignment = HorizontalAlignment.Right,
        };

        private readonly Button AddWatchButton = new Button
        {
            Text = "Add Watch",
            HorizontalAlignment = HorizontalAlignment.Right,
        };

        private readonly VirtualTreeControl ResultsTreeView = new VirtualTreeControl
        {
            HasBorder = true,
        };

        private readonly StackPanel ToolBarPanel = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Top,
            Layout = LayoutStyle.Horizontal,
        };

        private readonly Button CloseButton = new Button
        {
            Text = "Close",
            HorizontalAlignment = HorizontalAlignment.Right,
        };

        private readonly ToolBar toolBar = new ToolBar
        {
            TextVisible = true,
            ItemSize = 32,
            VerticalAlignment = VerticalAlignment.Bottom,
        };

        private readonly ContextMenuStrip contextMenu = new ContextMenuStrip();
        private readonly MenuItem SetValueMenuItem = new MenuItem();

        /// <summary>
        /// Backing value of Expression; it changes only through that property, not when the user
        /// types.
        /// </summary>
        private string expression = string.Empty;

        /// <summary>Initializes a new instance of the <see cref="EvaluateDialog"/> class.</summary>
        /// <param name="codeCompletionOptions">Code competion options.</param>
        public EvaluateDialog(CodeCompletionOptions? codeCompletionOptions = null)
        {
            Control expressionControl;

            ExpressionComboBox = new ExpressionTextBox();

            expressionControl = (Control)ExpressionComboBox;

            expressionControl.HorizontalAlignment = HorizontalAlignment.Fill;

            MinWidth = 500;
            Layout = LayoutStyle.Vertical;

            MinChildMargin = 5;

            // Create first horiz. panel.
            EvaluatePanel.MinChildMargin = 5;
            EvaluatePanel.Parent = this;
            expressionControl.Parent = EvaluatePanel;
            EvaluateButton.Parent = EvaluatePanel;
            AddWatchButton.Parent = EvaluatePanel;

            // Starts disabled and is enabled when the first WatchAdded handler is attached.
            AddWatchButton.Enabled = false;

            // Create second panel.
            ResultsTreeView.Margin = new Thickness(10, 10, 10, 5);
            ResultsTreeView.VerticalAlignment = VerticalAlignment.Fill;
            ResultsTreeView.Parent = this;

            // Create third panel.
            ToolBarPanel.Parent = this;
            ToolBarPanel.Margin = 5;
            CloseButton.Parent = ToolBarPanel;
            toolBar.Parent = ToolBarPanel;

            labelIdStatus = toolBar.AddText(string.Empty);

            // Add menu items.
            ResultsTreeView.ContextMenuStrip = contextMenu;
            // Opening records the node under the mouse and decides whether Set Value is enabled
            // before the menu appears.
            contextMenu.Opening += ResultsTreeView_ContextMenuOpening;
            ResultsTreeView.ContextMenuStrip.Add(SetValueMenuItem);

            Load += EvaluateDialog_Load;
            Closing += EvaluateDialog_Closing;
            ResultsTreeView.SelectionChanged += ResultsTreeView_SelectionChanged;
            SetValueMenuItem.Click += SetValueMenuItem_Click;
            expressionControl.TextChanged += ExpressionTextBox_TextChanged;
            EvaluateButton.Click += EvaluateButton_Click;
            AddWatchButton.Click += AddWatchButton_Click;
            CloseButton.Click += CloseButton_Click;

            // Null selects Enabled, so completion is on by default.
            this.codeCompletionOptions = codeCompletionOptions ?? CodeCompletionOptions.Enabled;

            this.Group(new AbstractControl[] { EvaluateButton, AddWatchButton, CloseButton })
                .SuggestedWidthToMax();

            StartLocation = WindowStartLocation.CenterParent;

            ActiveControl = expressionControl;
        }

        /// <summary>Occurs when Watch window has been added.</summary>
        public event EventHandler<WatchAddedEventArgs>? WatchAdded
        {
            add
            {
                watchAdded += value;
                // Removing handlers does not change the button here; UpdateControlsState later
                // requires at least one handler for it to be enabled.
                AddWatchButton.Enabled = true;
            }

            remove
            {
                watchAdded -= value;
            }
        }

        /// <summary>Gets or sets the debugger instance.</summary>
        public IScriptDebuggerBase? Debugger
        {
            get => debugger;

            set
            {
                // Assigning the same instance does nothing, so the existing controller and its
                // results survive.
                if (debugger != value)
                {
                    debugger = value;

                    // The old controller is disposed before a new one is built, and treeController
                    // stays null when the new debugger is null.
                    BaseObject.SafeDispose(ref treeController);

                    if (debugger != null)
                    {
                        // UpdateControlsState is passed as the callback through which the
                        // controller reports state changes.
                        treeController = new EvaluationResultsTreeController(
                            debugger.ExpressionEvaluator,
                            ResultsTreeView,
                            UpdateControlsState);
                    }
                }
            }
        }

        /// <summary>Gets or sets whether to evaluate current exception on load.</summary>
        public bool EvaluateCurrentException { get; set; } = false;

        /// <summary>Gets or sets expression.</summary>
        public string Expression
        {
            get
            {
                return expression;
            }

            set
            {
                if (expression != value)
                {
                    expression = value;
                    ExpressionComboBox.Text = expression;

                    // Selecting all text after setting it lets the user overwrite the expression
                    // by typing.
                    ExpressionComboBox.SelectAllText();
                }
            }
        }

        /// <summary>Gets initial expression.</summary>
        /// <returns>Expression.</returns>
        public string GetInitialExpression()
        {
            // Returns the box's current text, which can differ from Expression once the user has
            // edited it.
            return ExpressionComboBox.Text;
        }

        /// <summary>Evaluates expression.</summary>
        /// <returns>Task.</returns>
        public Task EvaluateCurrentExpressionAsync()
        {
            // Focus is requested back after evaluation only if the box held focus when evaluation
            // started.
            var expressionBoxState = (ExpressionComboBox.CanFocus && ExpressionComboBox.Focused) ?
                ExpressionBoxState.Focused : ExpressionBoxState.None;
            return EvaluateCurrentExpressionAsync(expressionBoxState);
        }

        /// <summary>Localize dialog.</summary>
        public void Localize()
        {
            LoadFromResource();
        }

        /// <summary>Evaluates expression using expression box state.</summary>
        /// <param name="state">Expression box state.</param>
        /// <returns>Task.</returns>
        protected Task EvaluateCurrentExpressionAsync(ExpressionBoxState state)
        {
            // Blank or whitespace input returns immediately, leaving expressionBoxState unchanged.
            if (string.IsNullOrWhiteSpace(ExpressionComboBox.Text))
            {
                return Task.CompletedTask;
            }

            // Stored before evaluation starts so the controller's callback, which runs
            // UpdateControlsState without arguments, can apply it when evaluation ends.
            this.expressionBoxState = state;

            // With no controller the state is stored but nothing is evaluated; the single
            // expression is passed as a one-element array.
            return this.treeController?.EvaluateExpressionsAsync(
                new[] { ExpressionComboBox.Text },
                EvaluationResultsTreeControllerOptions.None) ?? Task.CompletedTask;
        }

        private void EvaluateDialog_Load(object? sender, EventArgs e)
        {
            // Captions from resources replace the texts set in the field initializers.
            LoadFromResource();

            ExpressionComboBox.SetFocusIfPossible();

            if (EvaluateCurrentException)
            {
                // Example: with EvaluateCurrentException true the box shows $exception and
                // evaluation starts with Focused | Selected, so once results arrive the box is
                // refocused with its text selected.
                ExpressionComboBox.Text = "$exception";
                EvaluateCurrentExpressionAsync(ExpressionBoxState.Focused | ExpressionBoxState.Selected);
            }
        }

        private async void EvaluateDialog_Closing(object? sender, WindowClosingEventArgs e)
        {
            // The handler returns to its caller at the await, so closing proceeds while
            // cancellation completes.
            if (treeController != null && treeController.IsEvaluationInProgress)
            {
                await treeController.CancelEvaluationAsync();
            }
        }

        private void AddWatchButton_Click(object? sender, EventArgs e)
        {
            // Raises WatchAdded with the box's current text, not the Expression property value.
            watchAdded?.Invoke(this, new WatchAddedEventArgs
            {
                Expression = ExpressionComboBox.Text,
            });
        }

        private void UpdateControlsState()
        {
            UpdateControlsState(expressionBoxState);
        }

        private void UpdateControlsState(ExpressionBoxState state)
        {
            // Without a controller there is no evaluation state to show, so controls keep their
            // current enabled state.
            if (treeController == null)
            {
                return;
            }

            BaseObject.Invoke(new Action(() =>
            {
                bool isEvaluating = treeController.IsEvaluationInProgress;

                // Evaluate needs idle state and non-blank text; Add Watch further needs a
                // WatchAdded handler, and the expression box and Close are locked while
                // evaluating.
                EvaluateButton.IsEnabled = !isEvaluating &&
                    !string.IsNullOrWhiteSpace(ExpressionComboBox.Text);
                AddWatchButton.IsEnabled = EvaluateButton.IsEnabled && watchAdded != null;
                ExpressionComboBox.Enabled = !isEvaluating;
                CloseButton.IsEnabled = !isEvaluating;

                // Focus and selection are applied only after evaluation ends; the stored state is
                // then cleared so a later callback does not repeat them.
                if (!isEvaluating)
                {
                    if (state.HasFlag(ExpressionBoxState.Selected))
                    {
                        ExpressionComboBox.SelectAllText();
                    }

                    if (state.HasFlag(ExpressionBoxState.Focused))
                    {
                        if (ExpressionComboBox.CanFocus)
                        {
                            ExpressionComboBox.SetFocusIfPossible();
                        }
                    }

                    this.expressionBoxState = ExpressionBoxState.None;
                }
            }));
        }

        private async void CancelEvaluationButton_Click(object? sender, EventArgs e)
        {
            await (treeController?.CancelEvaluationAsync() ?? Task.CompletedTask);
        }

        private void EvaluateButton_Click(object? sender, EventArgs e)
        {
            // Focused | Selected: after results arrive the expression stays focused and fully
            // selected, ready to be replaced.
            EvaluateCurrentExpressionAsync(ExpressionBoxState.Focused | ExpressionBoxState.Selected);
        }

        private void ExpressionTextBox_TextChanged(object? sender, EventArgs e)
        {
            // None is passed so typing only refreshes enabled states and never moves focus or
            // selection.
            UpdateControlsState(ExpressionBoxState.None);
        }

        private void ResultsTreeView_SelectionChanged(object? sender, EventArgs e)
        {
            var selectedItem = ResultsTreeView.SelectedItem;

            if (selectedItem != null)
            {
                var result = this.treeController?.GetResultFromNode(selectedItem);
                if (result != null)
                {
                    // Copies the selected result's expression into the box, so it can be
                    // re-evaluated or added as a watch.
                    ExpressionComboBox.Text = result.Expression;
                }
            }
        }

        private void LoadFromResource()
        {
            Title = StringConsts.EvaluateDlgCaption;
            EvaluateButton.Text = StringConsts.EvaluateCaptionEvaluateDlg;
            AddWatchButton.Text = StringConsts.AddWatchCaptionEvaluateDlg;
            CloseButton.Text = StringConsts.CloseCaptionEvaluateDlg;
        }

        private void ResultsTreeView_ContextMenuOpening(object? sender, EventArgs e)
        {
            // Uses the node under the mouse rather than the selected node; a null node is handled
            // below and leaves Set Value disabled.
            var node = ResultsTreeView.GetNodeAtMouseCursor();

            var debuggerCapabilities = Debugger?.Capabilities ?? DebuggerCapabilities.None;
            // Example: a ValueEvaluationResult node with a debugger lacking SetValue, or with no
            // debugger at all (None), leaves the item disabled.
            SetValueMenuItem.IsEnabled = (node?.Tag is ValueEvaluationResult)
                && debuggerCapabilities.HasFlag(DebuggerCapabilities.SetValue);

            // The node is kept on the menu so the click handler acts on the node from when the
            // menu opened.
            contextMenu.Tag = node;
        }

        private void SetValueMenuItem_Click(object? sender, EventArgs e)
        {
            if (treeController == null)
            {
                return;
            }

            // If contextMenu.Tag is not a TreeControlItem, null is passed to the helper.
            SetValueHelper.ShowSetValueDialog(contextMenu.Tag as TreeControlItem, this, this.treeController);
        }

        private void CloseButton_Click(object? sender, EventArgs e)
        {
            ModalResult = ModalResult.Cancel;
        }
    }
}

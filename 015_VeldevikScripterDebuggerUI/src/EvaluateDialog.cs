/*
 * A dialog form that evaluates one script expression through a debugger and shows the results as a
 * tree. Assigning Debugger builds an EvaluationResultsTreeController over resultsTreeView and, if
 * the options allow, a code completion controller over the text box. Both controllers are disposed
 * when the debugger changes or the form is disposed. The tree controller calls back
 * UpdateControlsState whenever an evaluation starts or ends, and the dialog then enables buttons
 * and applies the focus or selection request stored in expressionBoxState. Debugger must be
 * assigned before any evaluation starts, because the evaluate paths use treeController directly.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Threading.Tasks;
using Veldevik.Scripter.Debugger.UI.Evaluation.CodeCompletion;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Veldevik.Common;

namespace Veldevik.Scripter.Debugger.UI
{
    public partial class EvaluateDialog : Form, EvaluationCodeCompletionControllerBase.ISite
    {
        private IScriptDebuggerBase debugger;
        private readonly CodeCompletionOptions codeCompletionOptions;
        /// <summary>
        /// Focus and selection request to apply once the running evaluation finishes;
        /// UpdateControlsState applies it and resets it to None.
        /// </summary>
        private ExpressionBoxState expressionBoxState;
        /// <summary>
        /// Null while no debugger is assigned.
        /// </summary>
        private EvaluationResultsTreeController treeController;
        /// <summary>
        /// Null when there is no debugger or completion is disabled; while it is non-null,
        /// ExpressionTextBox_KeyDown does not handle Return.
        /// </summary>
        private EvaluationCodeCompletionController codeCompletionController;
        private string expression = string.Empty;

        /// <summary>
        /// Factory signature for a custom completion controller: it receives the dialog as site,
        /// the debugger and the expression text box.
        /// </summary>
        public delegate EvaluationCodeCompletionController CreateCodeCompletionControllerDelegate(EvaluationCodeCompletionControllerBase.ISite site,
            IScriptDebuggerBase debugger,
            TextBox expressionTextBox);

        public EvaluateDialog(CodeCompletionOptions codeCompletionOptions = null)
        {
            InitializeComponent();

            DisplayScalingHelper.SetFont(this, new System.Drawing.Font("Segoe UI", 9f));

            // Null options mean Enabled, so completion with the default controller is on unless
            // Disabled or Custom is passed.
            this.codeCompletionOptions = codeCompletionOptions ?? CodeCompletionOptions.Enabled;
        }

        public event EventHandler<WatchAddedEventArgs> WatchAdded;

        /// <summary>
        /// Gets/sets the debugger object (when the value is changed,
        /// all other expression properties of this object are reset
        /// to be ready for new expression evaluation).
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IScriptDebuggerBase Debugger
        {
            get
            {
                return debugger;
            }
            set
            {
                // Reassigning the same debugger keeps the existing tree, controllers and results.
                if (debugger != value)
                {
                    // The old controllers are disposed before the debugger is swapped, also when
                    // it is cleared, so the tree controller unhooks its tree view handlers and
                    // stops adding nodes for the previous debugger.
                    Utilities.Dispose(ref treeController);
                    Utilities.Dispose(ref codeCompletionController);
                    debugger = value;

                    if (debugger != null)
                    {
                        // UpdateControlsState is passed as the state callback; the method group
                        // binds to the parameterless overload, which uses the stored
                        // expressionBoxState.
                        treeController = new EvaluationResultsTreeController(debugger.ExpressionEvaluator, resultsTreeView, UpdateControlsState);

                        if (codeCompletionOptions.CodeCompletionEnabled)
                        {
                            // A factory supplied through Custom takes precedence; Enabled carries
                            // none, so the default controller is built.
                            var createCodeCompletionController = codeCompletionOptions.CreateCustomControllerFunc
                                ?? CreateDefaultCodeCompletionController;
                            codeCompletionController = createCodeCompletionController(this, debugger, expressionTextBox);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets/sets whether the current expression should be evaluated against the current exception.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool EvaluateCurrentException
        {
            // Read only in OnLoad, so it must be set before the form is shown.
            get;
            set;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Expression
        {
            get
            {
                return expressionTextBox.Text;
            }
            set
            {
                if (expressionTextBox.Text != value)
                {
                    expression = value;
                    // Setting the text raises TextChanged, which refreshes the button state.
                    expressionTextBox.Text = expression;
                }
            }
        }

        /// <summary>
        /// Gets the current state of the expression entry control.
        /// This is a part of <see cref="EvaluationCodeCompletionControllerBase.ISite"/> interface.
        /// </summary>
        public string GetInitialExpression(string key)
        {
            // The key is ignored; the current text box contents are returned.
            return expressionTextBox.Text;
        }

        /// <summary>
        /// Evaluates the current expression from the expression entry control.
        /// </summary>
        public Task EvaluateCurrentExpressionAsync()
        {
            // Focus is restored after evaluation only if the box had focus at the time of the
            // call, and the text is never selected on this path.
            var state = expressionTextBox.CanFocus && expressionTextBox.Focused ? ExpressionBoxState.Focused : ExpressionBoxState.None;
            return EvaluateCurrentExpressionAsync(state);
        }

        public void Localize()
        {
            LoadFromResource();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Captions are reloaded from StringConsts on each load and replace the layout texts.
            LoadFromResource();

            if (EvaluateCurrentException)
            {
                // The evaluation task is not awaited, so OnLoad returns while the evaluation is
                // still running.
                expressionTextBox.Text = "$exception";
                EvaluateCurrentExpressionAsync(ExpressionBoxState.Focused | ExpressionBoxState.Selected);
            }
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Only a plain Escape is handled; Escape with modifiers goes to default processing.
            if ((ModifierKeys == Keys.None) && (keyData == Keys.Escape))
            {
                // don't close when hitting Esc while code completion UI is active

                if (codeCompletionController == null || !codeCompletionController.IsActive)
                {
                    Close();
                    return true;
                }
            }

            return base.ProcessDialogKey(keyData);
        }

        /// <summary>
        /// While an evaluation runs, closing is held back until cancellation finishes, and the
        /// form is then closed again.
        /// </summary>
        protected override async void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // The second Close, called after cancellation, passes this check because the
            // evaluation is no longer in progress.
            if (!e.Cancel && treeController != null && treeController.IsEvaluationInProgress)
            {
                // Cancel is set before the first await, while the handler is still running
                // synchronously, so the caller sees it and the form stays open.
                e.Cancel = true;
                await treeController.CancelEvaluationAsync();
                Close();
            }
        }

        protected Task EvaluateCurrentExpressionAsync(ExpressionBoxState state)
        {
            // Stored so the callback fired at the end of the evaluation applies this focus and
            // selection.
            expressionBoxState = state;
            // A single root expression without PreserveExpandedNodes, so no previously expanded
            // nodes are re-expanded.
            return treeController.EvaluateExpressionsAsync(new[] { expressionTextBox.Text }, EvaluationResultsTreeControllerOptions.None);
        }

        private EvaluationCodeCompletionController CreateDefaultCodeCompletionController(
            EvaluationCodeCompletionControllerBase.ISite site,
            IScriptDebuggerBase debugger,
            TextBox expressionTextBox)
        {
            return new EvaluationCodeCompletionController(site, debugger, expressionTextBox);
        }

        private void AddWatchButton_Click(object sender, EventArgs e)
        {
            // Uses the text box contents, which may differ from the last evaluated expression; the
            // button is enabled only when that text is not blank.
            WatchAdded?.Invoke(this, new WatchAddedEventArgs { Expression = expressionTextBox.Text });
        }

        private void UpdateControlsState()
        {
            UpdateControlsState(expressionBoxState);
        }

        private void UpdateControlsState(ExpressionBoxState state)
        {
            // With no debugger assigned, the control state is left unchanged.
            if (treeController == null)
            {
                return;
            }

            var evaluationInProgress = treeController.IsEvaluationInProgress;
            // The chained assignment enables Evaluate and Add Watch, and shows Evaluate, only when
            // idle and the text is not blank; for example, "  " hides Evaluate. Evaluate and
            // Cancel share the same position, so hiding Evaluate exposes Cancel.
            addWatchButton.Enabled = evaluateButton.Enabled = evaluateButton.Visible = !evaluationInProgress
                && !string.IsNullOrWhiteSpace(expressionTextBox.Text);
            expressionTextBox.Enabled = !evaluationInProgress;
            closeButton.Enabled = !evaluationInProgress;
            // Cancel becomes disabled once cancellation has been requested, so it can take effect
            // at most once per evaluation.
            cancelEvaluationButton.Enabled = evaluationInProgress && !treeController.IsCancellationRequested;

            // Focus and selection are applied only when idle, because the text box is disabled
            // during an evaluation; the stored request is then cleared so later callbacks do not
            // reapply it.
            if (!evaluationInProgress)
            {
                if (state.HasFlag(ExpressionBoxState.Selected))
                {
                    expressionTextBox.SelectAll();
                }

                if (state.HasFlag(ExpressionBoxState.Focused) && expressionTextBox.CanFocus)
                {
                    expressionTextBox.Focus();
                }

                expressionBoxState = ExpressionBoxState.None;
            }
        }

        private async void CancelEvaluationButton_Click(object sender, EventArgs e)
        {
            // Returns at once if nothing is running; otherwise the controller's callbacks update
            // the controls twice, after the request and after completion.
            await treeController.CancelEvaluationAsync();
        }

        private void ExpressionTextBox_TextChanged(object sender, EventArgs e)
        {
            // Typing only refreshes the enabled state, and when idle it also clears any stored
            // focus request.
            UpdateControlsState(ExpressionBoxState.None);
        }

        private void EvaluateButton_Click(object sender, EventArgs e)
        {
            // After evaluation the box is refocused and its text selected, so the next expression
            // replaces it.
            EvaluateCurrentExpressionAsync(ExpressionBoxState.Focused | ExpressionBoxState.Selected);
        }

        private void ResultsTreeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // make node that is currently being expanded the selected node as well
            resultsTreeView.SelectedNode = e.Node;
        }

        private void ResultsTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (resultsTreeView.SelectedNode != null)
            {
                // Selecting a result copies its expression into the box. Because expanding a node
                // also selects it, Add Watch then targets that node's expression.
                var result = treeController.GetResultFromNode(resultsTreeView.SelectedNode);
                if (result != null)
                {
                    expressionTextBox.Text = result.Expression;
                }
            }
        }

        private void ExpressionTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // With a completion controller present, this handler ignores all keys, including
            // Return.
            if (codeCompletionController != null)
            {
                return;
            }

            if (e.KeyData == Keys.Return)
            {
                // Uses the public overload, so focus is restored only if the box currently has
                // focus.
                EvaluateCurrentExpressionAsync();
            }
        }

        private void LoadFromResource()
        {
            Text = StringConsts.EvaluateDlgCaption;
            evaluateButton.Text = StringConsts.EvaluateCaptionEvaluateDlg;
            addWatchButton.Text = StringConsts.AddWatchCaptionEvaluateDlg;
            closeButton.Text = StringConsts.CloseCaptionEvaluateDlg;
        }

        private void TreeViewContextMenu_Opening(object sender, CancelEventArgs e)
        {
            // The target is the node under the mouse, not the selected node; the menu is
            // suppressed unless that node holds a ValueEvaluationResult and the debugger reports
            // the SetValue capability.
            var node = TreeViewHelper.GetNodeAtMouseCursor(resultsTreeView);
            if (!(node?.Tag is ValueEvaluationResult) || !Debugger.Capabilities.HasFlag(DebuggerCapabilities.SetValue))
            {
                e.Cancel = true;
                return;
            }

            // The node is saved on the menu because the click handler runs after the mouse may
            // have moved.
            treeViewContextMenu.Tag = node;
        }

        private async void SetValueMenuItem_Click(object sender, EventArgs e)
        {
            // Uses the node saved when the menu opened.
            await SetValueHelper.ShowSetValueUIAsync(treeViewContextMenu.Tag as TreeNode, this.ParentForm, treeController);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                // Setting Debugger to null goes through the setter, which disposes both
                // controllers and unhooks the tree view handlers.
                Debugger = null;
            }
            base.Dispose(disposing);
        }

        void EvaluationCodeCompletionControllerBase.ISite.Close()
        {
            // Goes through OnClosing, so a running evaluation is cancelled before the dialog
            // closes.
            Close();
        }

        /// <summary>
        /// Immutable; instances come only from Disabled, Enabled or Custom.
        /// </summary>
        public class CodeCompletionOptions
        {
            private CodeCompletionOptions(bool codeCompletionEnabled, CreateCodeCompletionControllerDelegate createCustomControllerFunc)
            {
                CodeCompletionEnabled = codeCompletionEnabled;
                CreateCustomControllerFunc = createCustomControllerFunc;
            }

            public bool CodeCompletionEnabled { get; private set; }

            public CreateCodeCompletionControllerDelegate CreateCustomControllerFunc { get; private set; }

            public static readonly CodeCompletionOptions Disabled = new CodeCompletionOptions(false, null);
            public static readonly CodeCompletionOptions Enabled = new CodeCompletionOptions(true, null);

            public static CodeCompletionOptions Custom(CreateCodeCompletionControllerDelegate createCustomControllerFunc)
            {
                // Custom always enables completion; a null factory falls back to the default
                // controller in the Debugger setter.
                return new CodeCompletionOptions(true, createCustomControllerFunc);
            }
        }

        /// <summary>
        /// Values combine as flags; for example, Focused | Selected equals 3, which requests both
        /// refocus and select-all.
        /// </summary>
        [Flags]
        public enum ExpressionBoxState
        {
            None = 0,

            Focused = 0b0000_0001,
            Selected = 0b0000_0010,
        }
    }
}

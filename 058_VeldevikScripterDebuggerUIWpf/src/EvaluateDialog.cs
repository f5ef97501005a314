/*
 * Hosts an expression evaluation window. The user types an expression, the results tree controller
 * evaluates it asynchronously against the debugger, and the results appear in a tree; an optional
 * code completion controller helps with typing. Setting Debugger builds both controllers, so it
 * has to happen before an evaluation is started, since evaluation goes through the tree
 * controller. The tree controller reports progress back through IHost.OnStateChanged, which
 * enables or disables the buttons and, once evaluation ends, applies the focus and selection
 * request recorded when it started. Selecting a result node copies its expression into the text
 * box, and the context menu offers setting a value through SetValueHelper.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using Veldevik.Common;
using Veldevik.Common.Wpf;

using Veldevik.Scripter.Debugger.UI.Wpf.Evaluation.CodeCompletion;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    public partial class EvaluateDialog
        : Window,
        EvaluationCodeCompletionControllerBase.ISite,
        EvaluationResultsTreeController.IHost
    {
        /// <summary>
        /// Factory shape accepted by CodeCompletionOptions.Custom; it receives this dialog as the
        /// site, the debugger and the expression text box, and returns the controller to use.
        /// </summary>
        public delegate EvaluationCodeCompletionController CreateCodeCompletionControllerDelegate(
            EvaluationCodeCompletionControllerBase.ISite site,
            IScriptDebuggerBase debugger,
            TextBox expressionTextBox);

        /// <summary>
        /// Flag values so requests combine: Focused | Selected (3) asks UpdateControlsState to
        /// select all the text and then focus the box once evaluation is no longer running.
        /// </summary>
        [Flags]
        public enum ExpressionBoxState
        {
            None = 0,
            Focused = 1,
            Selected = 2,
        }

        /// <summary>
        /// The private constructor means Disabled, Enabled and Custom are the only ways to get an
        /// instance; Enabled and Custom both turn completion on, and Custom also carries a factory.
        /// </summary>
        public class CodeCompletionOptions
        {
            public static readonly CodeCompletionOptions Disabled = new CodeCompletionOptions(false, null);

            public static readonly CodeCompletionOptions Enabled = new CodeCompletionOptions(true, null);

            private CodeCompletionOptions(
                bool codeCompletionEnabled,
                CreateCodeCompletionControllerDelegate createCustomControllerFunc)
            {
                CodeCompletionEnabled = codeCompletionEnabled;
                CreateCustomControllerFunc = createCustomControllerFunc;
            }

            public bool CodeCompletionEnabled { get; private set; }
            public CreateCodeCompletionControllerDelegate CreateCustomControllerFunc { get; private set; }

            public static CodeCompletionOptions Custom(CreateCodeCompletionControllerDelegate createCustomControllerFunc)
            {
                return new CodeCompletionOptions(true, createCustomControllerFunc);
            }
        }

        private string expression = string.Empty;

        private IScriptDebuggerBase debugger;

        /// <summary>
        /// Focus and selection request set at the start of an evaluation and reset to None by
        /// UpdateControlsState as soon as it sees no evaluation running.
        /// </summary>
        private ExpressionBoxState expressionBoxState;
        private EvaluationResultsTreeController treeController;

        private EvaluationCodeCompletionController codeCompletionController;
        private CodeCompletionOptions codeCompletionOptions;

        /// <summary>
        /// Ensures OnShown runs at most once per window instance, however often OnContentRendered
        /// is called.
        /// </summary>
        private bool shown;

        public event EventHandler<WatchAddedEventArgs> WatchAdded;

        public EvaluateDialog(CodeCompletionOptions codeCompletionOptions = null)
        {
            InitializeComponent();
            // A null argument means completion is on, using the default controller.
            this.codeCompletionOptions = codeCompletionOptions ?? CodeCompletionOptions.Enabled;
        }

        public IScriptDebuggerBase Debugger
        {
            get
            {
                return debugger;
            }

            set
            {
                // Assigning the same debugger again does nothing, so neither controller is
                // rebuilt.
                if (debugger != value)
                {
                    debugger = value;

                    if (debugger != null)
                    {
                        // The old tree controller is disposed before the new one is created, so
                        // after a debugger switch only one controller drives resultsTreeView.
                        Utilities.Dispose(ref treeController);
                        treeController = new EvaluationResultsTreeController(
                            debugger.ExpressionEvaluator, resultsTreeView, this);

                        Utilities.Dispose(ref codeCompletionController);

                        if (codeCompletionOptions.CodeCompletionEnabled)
                        {
                            // A custom factory takes precedence; without one,
                            // CreateDefaultCodeCompletionController builds the standard
                            // controller.
                            CreateCodeCompletionControllerDelegate creatorFunc =
                                codeCompletionOptions.CreateCustomControllerFunc ??
                                new CreateCodeCompletionControllerDelegate(CreateDefaultCodeCompletionController);

                            codeCompletionController =
                                creatorFunc(this, debugger, expressionTextBox);
                        }
                    }
                    else
                    {
                        // Clearing the debugger disposes only the completion controller; the tree
                        // controller stays in place.
                        Utilities.Dispose(ref codeCompletionController);
                    }
                }
            }
        }

        /// <summary>
        /// When true, the first showing of the window evaluates $exception straight away instead of
        /// waiting for input.
        /// </summary>
        public bool EvaluateCurrentException
        {
            get;
            set;
        }

        public string Expression
        {
            get
            {
                return expression;
            }

            set
            {
                // Only a changed value rewrites the text box and selects all of it, so assigning
                // the same expression keeps the user's current selection.
                if (expression != value)
                {
                    expression = value;
                    expressionTextBox.Text = expression;
                    expressionTextBox.SelectAll();
                }
            }
        }

        public string GetInitialExpression(string key)
        {
            // Reads what is currently typed, which can differ from the stored Expression value
            // after the user edits the box.
            string result = expressionTextBox.Text;
            return result;
        }

        public System.Threading.Tasks.Task EvaluateCurrentExpressionAsync()
        {
            // Focus is restored afterwards only if the box has it now; unlike the Evaluate button,
            // this path does not ask for the text to be selected.
            var hasFocus = expressionTextBox.Focusable && expressionTextBox.IsFocused;
            return EvaluateCurrentExpressionAsync(hasFocus ? ExpressionBoxState.Focused : ExpressionBoxState.None);
        }

        public void Localize()
        {
          LoadFromResource();
        }

        void EvaluationResultsTreeController.IHost.OnStateChanged()
        {
            UpdateControlsState();
        }

        void EvaluationResultsTreeController.IHost.OnNodeExpanded(TreeViewItem node)
        {
            // Selecting the expanded node raises SelectedItemChanged, which copies that node's
            // expression into the text box.
            node.IsSelected = true;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            LoadFromResource();

            expressionTextBox.Focus();
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            // The first content render stands in for a "shown" event, since the base class calls
            // OnContentRendered without saying whether it is the first time.
            if (!shown)
            {
                shown = true;
                OnShown();
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowHelper.HideMinimizeAndMaximizeButtons(this);
            WindowHelper.RemoveIcon(this);
        }

        protected override async void OnClosing(CancelEventArgs e)
        {
            // A running evaluation is cancelled, and that cancellation awaited, before
            // base.OnClosing raises Closing.
            if (treeController != null && treeController.IsEvaluationInProgress)
            {
                await treeController.CancelEvaluationAsync();
            }

            base.OnClosing(e);
        }

        protected System.Threading.Tasks.Task EvaluateCurrentExpressionAsync(ExpressionBoxState state)
        {
            // Stored before evaluation starts so the OnStateChanged callbacks raised later know
            // what to do with the text box.
            expressionBoxState = state;

            // The whole text box content goes to the controller as one expression in a one-element
            // array.
            var expressionToEval = new[] { expressionTextBox.Text };

            return treeController.EvaluateExpressionsAsync(expressionToEval, EvaluationResultsTreeControllerOptions.None);
        }

        private void OnShown()
        {
            if (EvaluateCurrentException)
            {
                // The fixed expression $exception is evaluated, and the box is disabled so it
                // cannot be edited.
                expressionTextBox.Text = "$exception";
                expressionTextBox.IsEnabled = false;

                // The returned task is not awaited; results and control state arrive through the
                // tree controller's callbacks.
                EvaluateCurrentExpressionAsync(ExpressionBoxState.Focused | ExpressionBoxState.Selected);
            }
        }

        private EvaluationCodeCompletionController CreateDefaultCodeCompletionController(
            EvaluationCodeCompletionControllerBase.ISite site, IScriptDebuggerBase debugger, TextBox expressionTextBox)
        {
            EvaluationCodeCompletionController result = new EvaluationCodeCompletionController(
                site, debugger, expressionTextBox);
            return result;
        }

        private void AddWatchButton_Click(object sender, EventArgs e)
        {
            if (WatchAdded != null)
            {
                WatchAdded(this, new WatchAddedEventArgs { Expression = expressionTextBox.Text });
            }
        }

        private void UpdateControlsState()
        {
            UpdateControlsState(expressionBoxState);
        }

        private void UpdateControlsState(ExpressionBoxState state)
        {
            if (treeController == null)
            {
                return;
            }

            bool evaluationInProgress = treeController.IsEvaluationInProgress;

            // Both buttons need an idle controller and non-blank text; for example, text of two
            // spaces disables them.
            addWatchButton.IsEnabled = evaluateButton.IsEnabled =
                !evaluationInProgress && !string.IsNullOrWhiteSpace(expressionTextBox.Text);

            // The same condition also hides the evaluate button, keeping its layout space.
            evaluateButton.Visibility = ((!evaluationInProgress)
                && (!string.IsNullOrWhiteSpace(expressionTextBox.Text))) ? Visibility.Visible : Visibility.Hidden;

            expressionTextBox.IsEnabled = !evaluationInProgress;
            closeButton.IsEnabled = !evaluationInProgress;
            // Cancel is enabled only while evaluating and before a cancel has been requested, so
            // it can be pressed once per evaluation.
            cancelEvaluationButton.IsEnabled = (evaluationInProgress && !treeController.IsCancellationRequested);

            if (!evaluationInProgress)
            {
                if ((state & ExpressionBoxState.Selected) != 0)
                {
                    expressionTextBox.SelectAll();
                }

                if (((state & ExpressionBoxState.Focused) != 0) && (expressionTextBox.Focusable))
                {
                    expressionTextBox.Focus();
                }

                // Cleared so later state updates, such as those triggered by typing, do not
                // reselect the text or steal focus again.
                expressionBoxState = ExpressionBoxState.None;
            }
        }

        private async void CancelEvaluationButton_Click(object sender, RoutedEventArgs e)
        {
            await treeController.CancelEvaluationAsync();
        }

        private void EvaluateButton_Click(object sender, EventArgs e)
        {
            EvaluateCurrentExpressionAsync(ExpressionBoxState.Focused | ExpressionBoxState.Selected);
        }

        private void ExpressionTextBox_TextChanged(object sender, EventArgs e)
        {
            UpdateControlsState();
        }

        private void ResultsTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Only nodes the controller maps to a result change the text box; other selections
            // leave it untouched.
            var node = resultsTreeView.SelectedItem as TreeViewItem;
            if (node != null)
            {
                var result = treeController.GetResultFromNode(node);
                if (result != null)
                {
                    expressionTextBox.Text = result.Expression;
                }
            }
        }

        private void LoadFromResource()
        {
            this.Title = StringConsts.EvaluateDlgCaption;
            evaluateButton.Content = StringConsts.EvaluateCaptionEvaluateDlg;
            addWatchButton.Content = StringConsts.AddWatchCaptionEvaluateDlg;
            closeButton.Content = StringConsts.CloseCaptionEvaluateDlg;
        }

        private void ResultsTreeView_ContextMenuOpening(object sender, RoutedEventArgs e)
        {
            var item = TreeViewUtility.GetItemAtMouseCursor(resultsTreeView);

            // Set Value is enabled only when a ValueEvaluationResult sits under the cursor and the
            // debugger reports the SetValue capability bit.
            setValueMenuItem.IsEnabled = (item?.Tag is Veldevik.Scripter.Debugger.ExpressionEvaluation.ValueEvaluationResult valueResult) &&
                ((this.Debugger.Capabilities & DebuggerCapabilities.SetValue) != 0);

            // contextMenu.Tag is needed to open the set value dialog, as the TreeViewItem is not always selected.
            contextMenu.Tag = item;
        }

        private async void SetValueMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Uses the item captured when the menu opened, not the tree's selection.
            await SetValueHelper.ShowSetValueUIAsync(contextMenu.Tag as TreeViewItem, this, treeController);
        }

        #region EvaluationCodeCompletionControllerBase.ISite

        void EvaluationCodeCompletionControllerBase.ISite.Close()
        {
            // Lets the completion controller close this dialog through its site interface.
            Close();
        }
        #endregion
    }
}

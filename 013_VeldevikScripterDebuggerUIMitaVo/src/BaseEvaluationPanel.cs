using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Veldevik.Common;
using MitaVo;

using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Veldevik.Scripter.Debugger;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    /// <summary>
    /// Evaluation panel containing <see cref="ResultsTreeView"/>.
    /// </summary>
    public abstract class BaseEvaluationPanel : Panel, IDebuggerBaseEvaluationPanel
    {
        /// <summary>
        /// <see cref="IScriptDebugger"/> which is used to get evaluation information.
        /// </summary>
        private IScriptDebuggerBase? debugger;

        private EvaluationResultsTreeController? treeController;

        private readonly MenuItem copyMenuItem = new();

        private readonly MenuItem copyValueMenuItem = new();

        private readonly MenuItem setValueMenuItem = new();

        private readonly MenuItem setValueSeparator = new("-");

        /// <summary>
        /// Its parent is set in the constructor; all evaluation results are shown in this tree.
        /// </summary>
        private readonly VirtualTreeControl treeView = new()
        {
            HasBorder = false
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseEvaluationPanel"/> class.
        /// </summary>
        public BaseEvaluationPanel()
        {
            // The menu items call the Run* methods directly; the Command objects created below are
            // a separate entry point to the same actions.
            this.copyMenuItem.Click += (s, e) => RunCopyCommand();

            this.copyValueMenuItem.Click += (s, e) => RunCopyValueCommand();

            this.setValueMenuItem.Click += (s, e) => RunSetValueCommand();

            Layout = LayoutStyle.Vertical;

            this.treeView.VerticalAlignment = VerticalAlignment.Fill;
            // Added to the panel before the context-menu Opening handler is attached to it.
            this.treeView.Parent = this;

            ResultsTreeView.ContextMenu.Opening += OnContextMenuOpening;

            CopyCommand = CreateCommand(RunCopyCommand, CanRunCopyCommand);
            // Copy Value uses the Copy check, so it can be enabled on a node whose result has no
            // value string; RunCopyValueCommand then does nothing.
            CopyValueCommand = CreateCommand(RunCopyValueCommand, CanRunCopyCommand);
            SetValueCommand = CreateCommand(RunSetValueCommand, CanRunSetValueCommand);
        }

        /// <summary>
        /// Gets a command to copy the selected expression.
        /// </summary>
        /// <remarks>
        /// This is the command associated with the "Copy" context menu item.
        /// </remarks>
        public virtual Command CopyCommand { get; }

        /// <summary>
        /// Gets a command to copy the value of the selected expression.
        /// </summary>
        /// <remarks>
        /// This is the command associated with the "Copy Value" context menu item.
        /// </remarks>
        public virtual Command CopyValueCommand { get; }

        /// <summary>
        /// Gets a command to set the value of the selected variable.
        /// </summary>
        /// <remarks>
        /// This is the command associated with the "Set Value" context menu item.
        /// </remarks>
        public virtual Command SetValueCommand { get; }

        /// <summary>
        /// Gets whether the "Set Value" context menu item
        /// is visible and allows changing variable values.
        /// </summary>
        public virtual bool IsSetValueCommandVisible
        {
            // With no debugger the capabilities count as 0, so the item stays hidden.
            get => (Debugger?.Capabilities ?? 0).HasFlag(DebuggerCapabilities.SetValue);
        }

        /// <summary>
        /// Gets a menu item for "Copy" command.
        /// </summary>
        public MenuItem CopyMenuItem => copyMenuItem;

        /// <summary>
        /// Gets a menu item for "Copy Value" command.
        /// </summary>
        public MenuItem CopyValueMenuItem => copyValueMenuItem;

        /// <summary>
        /// Gets a menu item for "Set Value..." command.
        /// </summary>
        public MenuItem SetValueMenuItem => setValueMenuItem;

        /// <summary>
        /// Gets a separator for <see cref="SetValueMenuItem"/>.
        /// </summary>
        public MenuItem SetValueSeparator => setValueSeparator;

        /// <summary>
        /// Gets <see cref="VirtualTreeControl"/> which displays debugger evaluation results.
        /// </summary>
        public VirtualTreeControl ResultsTreeView => treeView;

        /// <summary>
        /// Gets the currently expression in the list of evaluated expressions.
        ///
        /// Returns<c>null</c> if no expression is selected.
        /// </summary>
        [Browsable(false)]
        public virtual string? SelectedWatch
        {
            get
            {
                var selectedNode = ResultsTreeView.SelectedItem;
                if (selectedNode == null)
                    return null;

                // Goes through TreeController, so this is null whenever no debugger has been
                // assigned, even if a node is selected.
                var evaluationResult = TreeController?.GetResultFromNode(selectedNode);
                if (evaluationResult == null)
                    return null;

                return evaluationResult.Expression;
            }
        }

        /// <summary>
        /// Gets the currently selected evaluation result in the list of evaluated expressions.
        ///
        /// Returns<c>null</c> if no expression is selected.
        /// </summary>
        [Browsable(false)]
        public virtual EvaluationResult? SelectedResult
        {
            get
            {
                var selectedNode = ResultsTreeView.SelectedItem;
                if (selectedNode == null)
                    return null;

                // Unlike SelectedWatch, this does not depend on TreeController being present.
                return EvaluationResultsTreeHelper.GetResultFromNode(selectedNode);
            }
        }

        /// <summary>
        /// Gets the string of currently selected node. Returns <c>null</c> if no node is selected.
        /// </summary>
        [Browsable(false)]
        public string? SelectedText
        {
            get
            {
                var selectedNode = ResultsTreeView.SelectedItem;
                if (selectedNode == null)
                    return null;

                return selectedNode.Text;
            }
        }

        /// <summary>
        /// Gets or sets <see cref="IScriptDebugger"/> to use for evaluation of variables.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual IScriptDebuggerBase? Debugger
        {
            get
            {
                return debugger;
            }

            set
            {
                // Only a real change triggers OnDebuggerChanged, so event subscriptions are never
                // doubled.
                if (debugger != value)
                {
                    var oldValue = debugger;
                    debugger = value;
                    OnDebuggerChanged(oldValue, value);
                }
            }
        }

        /// <summary>
        /// Gets the tree controller which handles expanding child nodes.
        /// </summary>
        public EvaluationResultsTreeController? TreeController
        {
            get
            {
                return treeController;
            }

            private set
            {
                treeController = value;
            }
        }

        /// <summary>
        /// Localizes all child items of this toolbar. After localization, you need to redraw UI.
        /// </summary>
        public virtual void Localize()
        {
            this.copyMenuItem.Text = StringConsts.CopyCaption;
            this.copyValueMenuItem.Text = StringConsts.CopyValueCaption;
            this.setValueMenuItem.Text = "Set Value...";
        }

        /// <summary>
        /// Evaluates given list of variable names and updates watches list.
        /// </summary>
        /// <param name="variableNames">List of variable names to evaluate.</param>
        public virtual async Task EvaluateVariables(IEnumerable<string> variableNames)
        {
            // Nothing is evaluated until a debugger is assigned and started; TreeController exists
            // only after a non-null debugger was set.
            if (Debugger == null || !Debugger.IsStarted || TreeController == null)
                return;

            await UpdateResultsTreeView(async () =>
            {
                // PreserveExpandedNodes keeps the user's expanded nodes across repeated
                // evaluations.
                await TreeController.EvaluateExpressionsAsync(
                    variableNames, EvaluationResultsTreeControllerOptions.PreserveExpandedNodes);
            });
        }

        /// <summary>
        /// Copy the selected expression.
        /// </summary>
        public virtual void RunCopyCommand()
        {
            var watch = SelectedWatch;
            // Null or empty expressions leave the clipboard unchanged.
            if (!string.IsNullOrEmpty(watch))
            {
                Clipboard.SetText(watch);
            }
        }

        /// <summary>
        /// Copy the value of the selected expression.
        /// </summary>
        public virtual void RunCopyValueCommand()
        {
            var result = SelectedResult;
            if (result != null)
            {
                // Only value results have a value string; other result kinds copy nothing.
                if (result is ValueEvaluationResult valueResult)
                {
                    if (!string.IsNullOrEmpty(valueResult.ValueString))
                    {
                        Clipboard.SetText(valueResult.ValueString);
                    }
                }
            }
        }

        /// <summary>
        /// Executes <see cref="RunCopyCommand"/> when <see cref="SelectedWatch"/> is not empty.
        /// </summary>
        /// <returns>true if <see cref="RunCopyCommand"/> can be executed.</returns>
        public virtual bool CanRunCopyCommand()
        {
            return !string.IsNullOrEmpty(SelectedWatch);
        }

        /// <summary>
        /// Determines whether the "Set Value..." command can be executed at the mouse
        /// location at which the context menu was opened.
        /// </summary>
        /// <returns>true if the "Set Value..." command can be executed.</returns>
        public virtual bool CanRunSetValueCommand()
        {
            // Uses the node under the mouse, not the selection, so it is only meaningful while the
            // context menu opened there is in use.
            return ResultsTreeView.GetNodeAtMouseCursor()?.Tag is ValueEvaluationResult;
        }

        /// <summary>
        /// Executes the "Set Value..." command for the value at the mouse
        /// location at which the context menu was opened.
        /// Displays a dialog to enter the new value and updates the result.
        /// </summary>
        public virtual void RunSetValueCommand()
        {
            var node = ResultsTreeView.ContextMenu.Tag as TreeControlItem ?? ResultsTreeView.GetNodeAtMouseCursor();

            // Needs a parent window for the dialog and a tree controller to apply the value; if
            // either is missing it does nothing.
            if (ParentWindow == null || TreeController == null || node == null)
                return;

            SetValueHelper.ShowSetValueDialog(node, ParentWindow, TreeController);
        }

        /// <summary>
        /// Cancels evaluation request. Has effect only for asynchronous operations.
        /// </summary>
        /// <returns></returns>
        public Task CancelEvaluationAsync()
        {
            // With no tree controller this returns a completed task, so awaiting is always valid.
            return TreeController?.CancelEvaluationAsync() ?? Task.CompletedTask;
        }

        /// <summary>
        /// Handles setting menu item visibility and editing items in response to
        /// the context menu being opened.
        /// </summary>
        protected virtual void OnContextMenuOpening(object? sender, CancelEventArgs e)
        {
            // Enabled states are computed each time the menu opens, because the selection and the
            // debugger may have changed since it was last shown.
            this.copyMenuItem.Enabled = this.copyValueMenuItem.Enabled = CanRunCopyCommand();
            this.setValueMenuItem.Enabled = CanRunSetValueCommand();
            // The separator is shown and hidden together with Set Value so it never stands alone.
            this.setValueMenuItem.Visible = this.setValueSeparator.Visible = IsSetValueCommandVisible;

            // Remember node at which the context menu was opened
            this.ResultsTreeView.ContextMenu.Tag = this.ResultsTreeView.GetNodeAtMouseCursor();
        }

        /// <summary>
        /// Called when debugger has been changed.
        /// </summary>
        /// <param name="oldVal">Old value of the debugger.</param>
        /// <param name="newVal">New value of the debugger.</param>
        protected virtual void OnDebuggerChanged(
            IScriptDebuggerBase? oldVal,
            IScriptDebuggerBase? newVal)
        {
            // Moves the DebuggingStopped subscription from the old debugger to the new one so
            // stopping a debugger no longer in use does not clear the tree.
            if (oldVal != null)
                oldVal.DebuggingStopped -= OnDebuggingStopped;

            if (newVal != null)
                newVal.DebuggingStopped += OnDebuggingStopped;

            // The old tree controller is disposed before any new one is built, so a null debugger
            // leaves TreeController null.
            BaseObject.SafeDispose(ref treeController);

            if (newVal == null || ResultsTreeView == null)
                return;

            // Bound to the new debugger's evaluator; the empty callback means the controller
            // raises no notification back into this panel.
            TreeController = new EvaluationResultsTreeController(
                newVal.ExpressionEvaluator, ResultsTreeView, () => { });
        }

        /// <summary>
        /// Called when any debugging has stopped.
        /// </summary>
        /// <param name="sender">The debugger which changed state.</param>
        /// <param name="e">The event occurrence arguments.</param>
        protected virtual void OnDebuggingStopped(object? sender, DebuggingStoppedEventArgs e)
        {
            // Skipped before the handle exists; otherwise clearing is marshalled with Invoke
            // because the event may come from a debugger thread.
            if (IsHandleCreated)
            {
                BaseObject.Invoke((Action)(() => ResultsTreeView.Clear()));
            }
        }

        /// <summary>
        /// Runs bock while suspending updates to tree view.
        /// </summary>
        /// <param name="action">Action to call.</param>
        protected async Task UpdateResultsTreeView(Func<Task> action)
        {
            // Only guards a missing tree; updates are not actually suspended, the action just
            // runs.
            if (ResultsTreeView == null)
            {
                return;
            }

            await action();
        }

        private Command CreateCommand(Action execute, Func<bool> canExecute)
        {
            // The command parameter is ignored; both delegates act on the current selection or
            // mouse position.
            return new Command(parameter => execute(), parameter => canExecute());
        }
    }
}

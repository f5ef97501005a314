/*
 * A watch panel that keeps an ordered list of expression strings and re-evaluates the whole list
 * into the tree after each add, edit or delete. Watches are added or edited through a text-input
 * dialog, deleted from the menu or with the Delete key, and added by dropping string data while
 * the debugger is started. Menu items are enabled each time the context menu opens, from the
 * debugger's break state and the current selection. currentExpression holds an expression to
 * select after the next evaluation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MitaVo;

using Veldevik.Scripter.Debugger.ExpressionEvaluation;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    /// <summary>
    /// Represents a panel with a tree that displays the results of the watched expressions.
    /// </summary>
    public class WatchesPanel : BaseEvaluationPanel, IDebuggerWatchesPanel
    {
        private readonly MenuItem clearAllMenuItem = new();
        private readonly MenuItem addWatchMenuItem = new();
        private readonly MenuItem editWatchMenuItem = new();
        private readonly MenuItem deleteWatchMenuItem = new();
        /// <summary>
        /// Holds the watched expressions. Duplicates are allowed, and their order is the order
        /// passed to EvaluateVariables.
        /// </summary>
        private readonly List<string> watches = new();
        /// <summary>
        /// Set by AddWatch when selectAdded is true; SelectCurrent uses it once and then resets it.
        /// </summary>
        private string currentExpression = string.Empty;

        public WatchesPanel()
        {
            ResultsTreeView.ContextMenuStrip.Add(CopyMenuItem);
            ResultsTreeView.ContextMenuStrip.Add(CopyValueMenuItem);
            ResultsTreeView.ContextMenuStrip.Add(clearAllMenuItem);
            ResultsTreeView.ContextMenuStrip.Add(addWatchMenuItem);
            ResultsTreeView.ContextMenuStrip.Add(editWatchMenuItem);
            ResultsTreeView.ContextMenuStrip.Add(deleteWatchMenuItem);
            ResultsTreeView.ContextMenuStrip.Add(SetValueSeparator);
            ResultsTreeView.ContextMenuStrip.Add(SetValueMenuItem);

            clearAllMenuItem.Click += (s, e) =>
            {
                Clear();
            };

            addWatchMenuItem.Click += (s, e) =>
            {
                RunAddWatchCommand();
            };

            editWatchMenuItem.Click += (s, e) =>
            {
                RunEditWatchCommand();
            };

            deleteWatchMenuItem.Click += async (s, e) =>
            {
                await DeleteSelectedWatch();
            };

            ResultsTreeView.KeyDown += WatchesTreeView_KeyDown;

            // The effect is recomputed on enter and on every move, so a drop shows as a copy only
            // while the debugger is started.
            ResultsTreeView.DragEnter += (o, e) =>
            {
                e.Effect = CanDrag() ? DragDropEffects.Copy : DragDropEffects.None;
            };

            ResultsTreeView.DragOver += (o, e) =>
            {
                e.Effect = CanDrag() ? DragDropEffects.Copy : DragDropEffects.None;
            };

            ResultsTreeView.DragDrop += async (o, e) =>
            {
                // Checked again at drop time; data that is not a string is ignored.
                if (CanDrag())
                {
                    if (e.Data.GetData(DataFormats.StringFormat) is string expression)
                    {
                        await AddWatch(expression);
                    }
                }
            };

            ResultsTreeView.AllowDrop = true;

            Localize();
        }

        /// <summary>
        /// With checkIfExists false the expression is always appended, even if already present.
        /// With true and a match, nothing is evaluated. currentExpression is set after any
        /// evaluation here, so it is picked up by the SelectCurrent of the next
        /// EvaluateWatchExpressions.
        /// </summary>
        public virtual async Task AddWatch(string expression, bool checkIfExists, bool selectAdded)
        {
            if (!checkIfExists || !watches.Contains(expression))
            {
                watches.Add(expression);
                await EvaluateWatchExpressions();
            }

            if (selectAdded)
            {
                currentExpression = expression;
            }
        }

        /// <summary>
        /// Appends without a duplicate check.
        /// </summary>
        public virtual async Task AddWatch(string expression)
        {
            watches.Add(expression);
            await EvaluateWatchExpressions();
        }

        public virtual async Task EvaluateWatchExpressions()
        {
            await EvaluateVariables(watches);
            SelectCurrent();
        }

        /// <summary>
        /// Looks at the tree's top-level items, not at the watches list.
        /// </summary>
        public virtual bool CanClear()
        {
            return ResultsTreeView.RootItem.Items.Count > 0;
        }

        /// <summary>
        /// Empties both the list and the tree directly, with no re-evaluation.
        /// </summary>
        public virtual void Clear()
        {
            watches.Clear();
            ResultsTreeView.Clear();
        }

        public override void Localize()
        {
            base.Localize();
            clearAllMenuItem.Text = Veldevik.Common.StringConsts.ClearAllCaption;
            addWatchMenuItem.Text = Veldevik.Common.StringConsts.AddWatchCaption;
            editWatchMenuItem.Text = Veldevik.Common.StringConsts.EditWatchCaption;
            deleteWatchMenuItem.Text = Veldevik.Common.StringConsts.DeleteWatchCaption;
        }

        /// <summary>
        /// A null selection returns at once. List.Remove drops only the first equal entry, so with
        /// duplicates one copy stays and is evaluated again.
        /// </summary>
        public virtual async Task DeleteSelectedWatch()
        {
            string? expr = SelectedWatch;
            if (expr == null) return;
            watches.Remove(expr);
            await EvaluateWatchExpressions();
        }

        public virtual bool CanDeleteWatch()
        {
            return HasSelectedWatch();
        }

        /// <summary>
        /// Edit and delete need the debugger stopped at a break and a non-empty selection; adding
        /// needs only the break state.
        /// </summary>
        public virtual bool HasSelectedWatch()
        {
            return Debugger != null
                && Debugger.State == DebuggerState.Break
                && !string.IsNullOrEmpty(SelectedWatch);
        }

        public virtual bool CanEditWatch()
        {
            return HasSelectedWatch();
        }

        public virtual bool CanAddWatch()
        {
            return Debugger != null
                && Debugger.State == DebuggerState.Break;
        }

        public virtual void RunAddWatchCommand()
        {
            ShowWatchDialog(null, true);
        }

        public virtual void RunEditWatchCommand()
        {
            ShowWatchDialog(SelectedWatch, false);
        }

        /// <summary>
        /// An edit with no expression does nothing; an add passes null as the default value. In
        /// OnApply a null result changes nothing. An edit replaces the first matching entry in
        /// place, keeping its position, then re-evaluates: editing "b" in ["a","b"] to "c" gives
        /// ["a","c"].
        /// </summary>
        public virtual void ShowWatchDialog(string? expression, bool addWatch)
        {
            if (expression == null && !addWatch) return;

            var Params = new TextFromUserParams()
            {
                Title = "Watch",
                Message = "Watch expression",
                DefaultValue = expression,
                OnApply = async (s) =>
                {
                    if (s == null) return;
                    string? newExpression = s;
                    if (addWatch)
                    {
                        await AddWatch(newExpression);
                    }
                    else
                    {
                        if (expression == null) return;
                        ChangeWatch(expression, newExpression);
                        await EvaluateWatchExpressions();
                    }
                }
            };

            // Not awaited; the entered text arrives later through OnApply.
            DialogFactory.GetTextFromUserAsync(Params);
        }

        /// <summary>
        /// Only top-level items are compared, and the first one whose result expression matches is
        /// selected. currentExpression is cleared whether or not a match was found, so a request
        /// applies once.
        /// </summary>
        protected virtual void SelectCurrent()
        {
            if (!string.IsNullOrEmpty(currentExpression))
            {
                foreach (var item in ResultsTreeView.RootItem.Items)
                {
                    EvaluationResult? result = TreeController?.GetResultFromNode(item);
                    if (result != null && result.Expression == currentExpression)
                    {
                        ResultsTreeView.SelectedItem = item;
                        break;
                    }
                }

                currentExpression = string.Empty;
            }
        }

        /// <summary>
        /// The base handling runs first, then each watch item is enabled from its own check.
        /// </summary>
        protected override void OnContextMenuOpening(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            base.OnContextMenuOpening(sender, e);
            addWatchMenuItem.Enabled = CanAddWatch();
            editWatchMenuItem.Enabled = CanEditWatch();
            deleteWatchMenuItem.Enabled = CanDeleteWatch();
            clearAllMenuItem.Enabled = CanClear();
        }

        /// <summary>
        /// Returns false when the old expression is not in the list. ShowWatchDialog re-evaluates
        /// whatever this returns.
        /// </summary>
        private bool ChangeWatch(string oldExpression, string newExpression)
        {
            int index = watches.IndexOf(oldExpression);
            if (index == -1) return false;
            watches[index] = newExpression;
            return true;
        }

        private async void WatchesTreeView_KeyDown(object? sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                // The delete is awaited, so the key handler returns while evaluation runs.
                await DeleteSelectedWatch();
            }
        }

        /// <summary>
        /// Dropping needs only a started debugger, while the menu add also needs the break state.
        /// </summary>
        private bool CanDrag()
        {
            return Debugger?.IsStarted ?? false;
        }
    }
}

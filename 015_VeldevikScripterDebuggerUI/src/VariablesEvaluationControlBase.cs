using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Forms;
using Veldevik.Common;

namespace Veldevik.Scripter.Debugger.UI
{
    /// <summary>
    /// Base of the panels that show evaluation results in a tree (Locals, Watches): holds the
    /// debugger and the tree controller that evaluates into <see cref="ResultsTreeView"/>.
    /// </summary>
    [ToolboxItem(false)]
    public class VariablesEvaluationControlBase : UserControl
    {
        private IScriptDebuggerBase debugger;
        private EvaluationResultsTreeController treeController;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IScriptDebuggerBase Debugger
        {
            get => debugger;
            set
            {
                if (debugger == value)
                    return;
                var oldValue = debugger;
                debugger = value;
                OnDebuggerChanged(oldValue, value);
            }
        }

        /// <summary>
        /// Evaluates into <see cref="ResultsTreeView"/>; null while there is no debugger.
        /// </summary>
        [Browsable(false)]
        public EvaluationResultsTreeController TreeController => treeController;

        /// <summary>
        /// The tree the results are shown in (a designer cannot instantiate an abstract class, so
        /// this is virtual).
        /// </summary>
        protected virtual TreeView ResultsTreeView => null;

        /// <summary>
        /// Cancels a running evaluation.
        /// </summary>
        public Task CancelEvaluationAsync()
        {
            return treeController?.CancelEvaluationAsync() ?? Task.CompletedTask;
        }

        /// <summary>
        /// Rebuilds the tree controller for the new debugger's evaluator.
        /// </summary>
        protected virtual void OnDebuggerChanged(IScriptDebuggerBase oldValue, IScriptDebuggerBase newValue)
        {
            Utilities.Dispose(ref treeController);
            if (newValue != null && ResultsTreeView != null)
                treeController = new EvaluationResultsTreeController(newValue.ExpressionEvaluator, ResultsTreeView, () => { });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Utilities.Dispose(ref treeController);
            base.Dispose(disposing);
        }
    }
}

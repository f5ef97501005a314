/*
 * Supplies the default evaluate commands. Both open a modal EvaluateDialog on the bound debugger
 * with a custom code completion controller, and they differ only in whether the current exception
 * is evaluated.
 */
using Veldevik.Scripter.Debugger.UI.Evaluation.CodeCompletion;

namespace Veldevik.Scripter.Debugger.UI
{
    public class DefaultDebuggerUICommands : BaseDefaultDebuggerUICommands
    {
        public DefaultDebuggerUICommands(IScriptDebuggerBase debugger)
            : base(debugger)
        {
        }

        public override bool EvaluateExpression()
        {
            return this.EvaluateCore(false);
        }

        public override bool EvaluateCurrentException()
        {
            return this.EvaluateCore(true);
        }

        /// <summary>
        /// Returns false without a debugger, so the call counts as unhandled. Otherwise the dialog
        /// is shown and disposed on close, and true is returned however it was closed.
        /// </summary>
        private bool EvaluateCore(bool evaluateCurrentException)
        {
            if (this.Debugger == null)
                return false;

            using (var dlg = new EvaluateDialog(EvaluateDialog.CodeCompletionOptions.Custom((s, d, tb) =>
               new EvaluationCodeCompletionController(s, d, tb))) { Debugger = this.Debugger, EvaluateCurrentException = evaluateCurrentException })
            {
                dlg.ShowDialog();
            }
            return true;
        }
    }
}

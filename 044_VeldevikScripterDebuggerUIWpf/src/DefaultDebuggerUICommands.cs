/*
 * Supplies the evaluation commands for the default handler. Evaluating an expression and
 * evaluating the current exception open the same modal evaluate dialog and differ only in one
 * flag. The dialog receives a factory that builds a code completion controller bound to the
 * debugger and the dialog's text box.
 */
using System.Windows.Controls;
using Veldevik.Scripter.Debugger.UI.Wpf.Evaluation.CodeCompletion;

namespace Veldevik.Scripter.Debugger.UI.Wpf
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
        /// Returns false without a debugger, so the caller knows nothing was done. Otherwise
        /// ShowDialog blocks until the dialog closes, and true is returned whatever the user did
        /// there.
        /// </summary>
        private bool EvaluateCore(bool evaluateCurrentException)
        {
            if (this.Debugger == null)
                return false;

            // The factory builds a new completion controller for each site, debugger and text box
            // the dialog passes in.
            var options = EvaluateDialog.CodeCompletionOptions.Custom(delegate(EvaluationCodeCompletionControllerBase.ISite site, IScriptDebuggerBase debugger, TextBox textBox)
            {
                return new EvaluationCodeCompletionController(site, debugger, textBox);
            });

            EvaluateDialog evaluateDialog = new EvaluateDialog(options)
            {
                Debugger = this.Debugger,
                EvaluateCurrentException = evaluateCurrentException
            };

            evaluateDialog.ShowDialog();

            return true;
        }
    }
}

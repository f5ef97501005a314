using System.Windows.Forms;
using Veldevik.Scripter;

namespace Veldevik.Scripter.Debugger.UI
{
    /// <summary>
    /// Provides default implementation of the debugger UI commands.
    /// </summary>
    public class DefaultDebuggerUICommands : BaseDefaultDebuggerUICommands
    {
        /// <summary>
        /// Creates new instance of the <see cref="DefaultDebuggerUICommands"/> class.
        /// </summary>
        /// <param name="debugger">Debugger for the current debugger UI commands.</param>
        public DefaultDebuggerUICommands(IScriptDebuggerBase debugger)
            : base(debugger)
        {
        }

        public override bool EvaluateExpression()
        {
            return EvaluateCore(false);
        }

        /// <summary>
        /// Evaluates the current debugger exception, if any.
        /// </summary>
        public override bool EvaluateCurrentException()
        {
            return EvaluateCore(true);
        }
        
        /// <summary>
        /// Evaluates expression or current exception.
        /// </summary>
        protected virtual bool EvaluateCore(bool evaluateCurrentException)
        {
            // Returns false with no debugger, so the caller knows no dialog was shown.
            if (Debugger == null)
                return false;

            // The completion controller is created by the dialog through this callback from the
            // arguments it passes in.
            EvaluateDialog dlg = new EvaluateDialog(EvaluateDialog.CodeCompletionOptions.Custom((s, d, tb) =>
        {
                return new Evaluation.CodeCompletion.EvaluationCodeCompletionController(s, d, tb);
            }));

            dlg.Debugger = Debugger;
            dlg.EvaluateCurrentException = evaluateCurrentException;

            // The dialog is modal and is disposed as soon as it closes.
            using (dlg)
            {
                dlg.ShowDialog();
            }

            // Returns true whenever the dialog was shown, whatever the user did in it.
            return true;
        }
    }
}

using System;

using MitaVo;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    /// <summary>
    /// Default implementation of <see cref="IDebuggerUICommands"/>.
    /// </summary>
    public class DefaultDebuggerUICommands : BaseDefaultDebuggerUICommands
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultDebuggerUICommands"/> class.
        /// </summary>
        /// <param name="debugger">Debugger controller.</param>
        public DefaultDebuggerUICommands(IScriptDebuggerBase? debugger)
            : base(debugger)
        {
        }

        /// <summary>
        /// Occurs when a new watch is added.
        /// </summary>
        public event EventHandler<WatchAddedEventArgs>? WatchAdded;

        /// <summary>
        /// Shows <see cref="EvaluateDialog"/> dialog.
        /// </summary>
        /// <returns>
        /// <c>true</c> if dialog if dialog has been displayed, otherwise <c>false</c>.
        /// </returns>
        public override bool EvaluateExpression()
        {
            // false means the dialog does not start on the current exception.
            return EvaluateCore(false);
        }

        /// <summary>
        /// Shows <see cref="EvaluateDialog"/> dialog.
        /// </summary>
        /// <returns>
        /// <c>true</c> if dialog if dialog has been displayed, otherwise <c>false</c>.
        /// </returns>
        public override bool EvaluateCurrentException()
        {
            return EvaluateCore(true);
        }

        /// <summary>
        /// Shows <see cref="EvaluateDialog "/> dialog.
        /// </summary>
        /// <param name="evaluateCurrentException">Value which should be by default
        /// set to <see cref="EvaluateDialog.EvaluateCurrentException"/>.</param>
        /// <returns>
        /// <c>true</c> if dialog if dialog has been displayed, otherwise <c>false</c>.
        /// </returns>
        protected virtual bool EvaluateCore(bool evaluateCurrentException)
        {
            // With no debugger no dialog is created and false is returned, so the caller knows
            // nothing was shown.
            if (Debugger == null)
                return false;

            EvaluateDialog dialog;

            dialog = new EvaluateDialog(null!)
            {
                Debugger = Debugger,
                EvaluateCurrentException = evaluateCurrentException,
            };

            // Re-raises the dialog's WatchAdded with this object as sender so subscribers do not
            // need the dialog.
            dialog.WatchAdded += (s, e) => WatchAdded?.Invoke(this, e);

            // Not awaited: the method returns true as soon as the dialog is shown, before it is
            // closed.
            dialog.ShowDialogAsync();

            return true;
        }
    }
}

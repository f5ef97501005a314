using Veldevik.Common;
using MitaVo;

using Veldevik.Scripter.Debugger.UI.MitaVo;

namespace Veldevik.Scripter.Debugger.UI.MAUI
{
    /// <summary>
    /// Represents default debugger commands UI.
    /// </summary>
    public class DefaultDebuggerUICommands : BaseDefaultDebuggerUICommands
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultDebuggerUICommands"/> class.
        /// </summary>
        /// <param name="debugger">
        /// Optional debugger instance.
        /// </param>
		public DefaultDebuggerUICommands(IScriptDebuggerBase? debugger)
			: base(debugger)
        {
        }

        /// <inheritdoc />
        public override bool EvaluateExpression()
        {
            // Evaluates the expression rather than the current exception.
            return EvaluateCore(false);
        }

        /// <inheritdoc />
        public override bool EvaluateCurrentException()
        {
            // Evaluates the current exception rather than an expression.
            return EvaluateCore(true);
        }

        /// <summary>
		/// Evaluates the current expression or exception.
        /// </summary>
        /// <param name="evaluateCurrentException">
        /// if set to <c>true</c> evaluates the current exception instead of the expression.
        /// </param>
        /// <returns>
        /// <c>true</c> if a debugger is assigned; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool EvaluateCore(bool evaluateCurrentException)
        {
            // Without a debugger the command is reported as unhandled.
            if (Debugger == null)
                return false;

            return true;
        }
    }
}

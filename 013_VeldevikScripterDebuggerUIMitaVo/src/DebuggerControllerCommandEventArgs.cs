using MitaVo;
using DCC = Veldevik.Scripter.Debugger.UI.MitaVo.DebuggerControllerCommandKind;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    /// <summary>
    /// Represents a result of <see cref="DebuggerController.ProcessShortcut" /> method.
    /// </summary>
    public class DebuggerControllerCommandEventArgs : BaseEventArgs
    {
        private DCC command;

        /// <summary>
        /// The command can be changed later through the settable Command property.
        /// </summary>
        public DebuggerControllerCommandEventArgs(DCC value)
        {
            command = value;
        }

        /// <summary>
        /// Gets command executed by the debugger UI controller.
        /// </summary>
        public virtual DCC Command
        {
            // The getter and setter are virtual so subclasses can change how the command is
            // stored.
            get => command;
            set => command = value;
        }
    }
}

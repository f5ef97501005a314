using System.Threading.Tasks;
using Veldevik.Scripter.TypeScript;
using BaristaLabs.ChromeDevTools.Runtime.Debugger;

namespace Veldevik.Scripter.Debugger.TypeScript
{
    /// <summary>
    /// Represents a script debugger that can control and interact with a running script.
    /// </summary>
    public interface IScriptDebugger : IScriptDebuggerBase
    {
        /// <summary>
        /// Gets run that is debugged.
        /// </summary>
        IScriptRun ScriptRun { get; }

        /// <summary>
        /// Adds a breakpoint.
        /// </summary>
        /// <param name="breakpoint">Breakpoint to add.</param>
        Task AddBreakpointAsync(Breakpoint breakpoint);

        /// <summary>
        /// Removes a breakpoint.
        /// </summary>
        /// <param name="breakpoint">Breakpoint to remove.</param>
        Task RemoveBreakpointAsync(Breakpoint breakpoint);

        /// <summary>
        /// Enables or disables a breakpoint.
        /// </summary>
        /// <param name="breakpoint">Breakpoint to enable.</param>
        /// <param name="enable">Pass <see langword="true"/> to enable or <see
        /// langword="false"/> to disable breakpot.</param>
        void EnableBreakpointAsync(Breakpoint breakpoint, bool enable);
    }
}

using System;
using System.Collections.Generic;
using Veldevik.Common;

namespace Veldevik.Scripter.Debugger
{
    /// <summary>
    /// The breakpoints of a debugger.
    /// </summary>
    public interface IScriptBreakpoints : IUpdate
    {
        event EventHandler Changed;

        event EventHandler<BreakpointEventArgs> BreakpointAdded;

        event EventHandler<BreakpointEventArgs> BreakpointRemoved;

        event EventHandler<BreakpointEventArgs> BreakpointStateChanged;

        Breakpoint[] Breakpoints { get; }

        void AddBreakpoint(string filePath, int lineNumber);

        bool RemoveBreakpoint(Breakpoint breakpoint);

        void RemoveBreakpoints(IList<Breakpoint> breakpoints);

        void Clear();

        void EnableBreakpoint(Breakpoint breakpoint, bool enable);
    }
}

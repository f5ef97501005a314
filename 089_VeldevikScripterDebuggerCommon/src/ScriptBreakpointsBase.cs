using System;
using System.Collections.Generic;
using System.Linq;
using Veldevik.Common;

namespace Veldevik.Scripter.Debugger
{
    /// <summary>
    /// The breakpoint list of a debugger. Breakpoints are kept under a lock and handed out as
    /// array snapshots. While a session is started (running or paused) each add, remove and
    /// enable change is passed to the debugger through the *Internal methods. Each change raises
    /// its per-breakpoint event first, then Changed; Changed is held back while the update count
    /// is above zero, and an EndUpdate that brings it back to zero raises one Changed.
    /// </summary>
    public abstract class ScriptBreakpointsBase : IScriptBreakpoints, IUpdate
    {
        private readonly List<Breakpoint> breakpoints = new List<Breakpoint>();
        private int updateCount;

        protected ScriptBreakpointsBase(IScriptDebuggerBase debugger)
        {
            Debugger = debugger;
        }

        public event EventHandler Changed;

        public event EventHandler<BreakpointEventArgs> BreakpointAdded;

        public event EventHandler<BreakpointEventArgs> BreakpointRemoved;

        public event EventHandler<BreakpointEventArgs> BreakpointStateChanged;

        /// <summary>
        /// Gets the debugger these breakpoints belong to.
        /// </summary>
        public IScriptDebuggerBase Debugger { get; }

        public int UpdateCount => updateCount;

        /// <summary>
        /// Gets a snapshot of the breakpoints.
        /// </summary>
        public Breakpoint[] Breakpoints
        {
            get
            {
                lock (breakpoints)
                    return breakpoints.ToArray();
            }
        }

        /// <summary>
        /// Adds a breakpoint; the same file and line may be added twice.
        /// </summary>
        public void AddBreakpoint(string filePath, int lineNumber)
        {
            var breakpoint = new Breakpoint(this, filePath, lineNumber);
            lock (breakpoints)
                breakpoints.Add(breakpoint);

            if (IsDebuggerStarted)
                AddBreakpointInternal(breakpoint);

            OnBreakpointAdded(breakpoint);
            OnChanged();
        }

        /// <summary>
        /// Removes the first stored breakpoint at the same file and line; false when there is none.
        /// </summary>
        public bool RemoveBreakpoint(Breakpoint breakpoint)
        {
            Breakpoint target;
            lock (breakpoints)
            {
                target = breakpoints.FirstOrDefault(x => x.LineNumber == breakpoint.LineNumber && x.FilePath == breakpoint.FilePath);
                if (target == null)
                    return false;
                breakpoints.Remove(target);
            }

            if (IsDebuggerStarted)
                RemoveBreakpointInternal(target);

            OnBreakpointRemoved(target);
            OnChanged();
            return true;
        }

        public void RemoveBreakpoints(IList<Breakpoint> breakpoints)
        {
            foreach (var breakpoint in breakpoints.ToArray())
                RemoveBreakpoint(breakpoint);
        }

        public void Clear()
        {
            foreach (var breakpoint in Breakpoints)
                RemoveBreakpoint(breakpoint);
        }

        /// <summary>
        /// Called by <see cref="Breakpoint.Enabled"/>: tells a started debugger and raises the events.
        /// </summary>
        public void EnableBreakpoint(Breakpoint breakpoint, bool enable)
        {
            if (IsDebuggerStarted)
                EnableBreakpointInternal(breakpoint, enable);

            OnBreakpointStateChanged(breakpoint);
            OnChanged();
        }

        public int BeginUpdate()
        {
            return ++updateCount;
        }

        /// <summary>
        /// An EndUpdate that reaches zero raises Changed once (the count never goes below zero).
        /// </summary>
        public int EndUpdate()
        {
            if (--updateCount <= 0)
            {
                updateCount = 0;
                Update();
            }

            return updateCount;
        }

        /// <summary>
        /// Holds back Changed like BeginUpdate, but the matching EnableUpdate raises nothing.
        /// </summary>
        public int DisableUpdate()
        {
            return ++updateCount;
        }

        public int EnableUpdate()
        {
            return --updateCount;
        }

        public virtual void Update()
        {
            OnChanged();
        }

        /// <summary>
        /// Gets a value indicating whether changes are passed to the debugger now.
        /// </summary>
        protected virtual bool IsDebuggerStarted => Debugger != null && Debugger.IsStarted;

        /// <summary>
        /// Passes an added breakpoint to the started debugger.
        /// </summary>
        protected virtual void AddBreakpointInternal(Breakpoint breakpoint)
        {
        }

        /// <summary>
        /// Passes a removed breakpoint to the started debugger.
        /// </summary>
        protected virtual void RemoveBreakpointInternal(Breakpoint breakpoint)
        {
        }

        /// <summary>
        /// Passes an enabled or disabled breakpoint to the started debugger.
        /// </summary>
        protected virtual void EnableBreakpointInternal(Breakpoint breakpoint, bool enable)
        {
        }

        protected virtual void OnChanged()
        {
            if (updateCount <= 0)
                Changed?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnBreakpointAdded(Breakpoint breakpoint)
        {
            BreakpointAdded?.Invoke(this, new BreakpointEventArgs(breakpoint));
        }

        protected virtual void OnBreakpointRemoved(Breakpoint breakpoint)
        {
            BreakpointRemoved?.Invoke(this, new BreakpointEventArgs(breakpoint));
        }

        protected virtual void OnBreakpointStateChanged(Breakpoint breakpoint)
        {
            BreakpointStateChanged?.Invoke(this, new BreakpointEventArgs(breakpoint));
        }
    }
}

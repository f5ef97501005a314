/*
 * Keeps the debugger's breakpoints in a list guarded by lock(this) and hands out only array
 * snapshots, which ScriptDebugger reads on every traced line to test for hits. Adding, removing or
 * re-enabling a breakpoint raises a per-breakpoint event first, then Changed. Changed is held back
 * while the update counter is above zero. An EndUpdate that brings the counter back to zero raises
 * a single Changed through Update.
 */
using System;
using Veldevik.Common;
using System.Linq;
using System.Collections.Generic;

namespace Veldevik.Scripter.Debugger.IronPython
{
    /// <summary>
    /// Represents a class that manages a list of breakpoints for a Python script debugger.
    /// </summary>
    public class ScriptBreakpoints : IScriptBreakpoints, IUpdate
    {
        /// <summary>
        /// Nesting counter shared by BeginUpdate/EndUpdate and DisableUpdate/EnableUpdate. For
        /// example, Begin, Begin, End leaves 1 and raises nothing; the second End drops it to 0 and
        /// raises Changed once.
        /// </summary>
        private int updateCount;
        /// <summary>
        /// Read and written under lock(this); callers never get this list itself, only copies from
        /// the Breakpoints property.
        /// </summary>
        private List<Breakpoint> breakpoints = new List<Breakpoint>();

        /// <summary>
        /// Initializes the <see cref="ScriptBreakpoints"/> object.
        /// </summary>
        /// <param name="debugger">This breakpoint list's script debugger.</param>
        public ScriptBreakpoints(ScriptDebugger debugger)
        {
            Debugger = debugger;
        }

        /// <summary>
        /// Event that is raised when breakpoints were changed.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// Event that is raised when a breakpoint is added.
        /// </summary>
        public event EventHandler<BreakpointEventArgs> BreakpointAdded;

        /// <summary>
        /// Event that is raised when a breakpoint is removed.
        /// </summary>
        public event EventHandler<BreakpointEventArgs> BreakpointRemoved;

        /// <summary>
        /// Event that is raised when a breakpoint is enabled or disabled.
        /// </summary>
        public event EventHandler<BreakpointEventArgs> BreakpointStateChanged;

        /// <summary>
        /// See <see cref="IBreakpoints.Debugger" />.
        /// </summary>
        public ScriptDebugger Debugger
        {
            get;
            private set;
        }

        /// <summary>
        /// See <see cref="IUpdate.UpdateCount" />.
        /// </summary>
        public int UpdateCount
        {
            get
            {
                return updateCount;
            }
        }

        /// <summary>
        /// See <see cref="IBreakpoints.Breakpoints" />.
        /// </summary>
        public Breakpoint[] Breakpoints
        {
            get
            {
                lock (this)
                {
                    // Copies under the lock so callers can enumerate the array while another
                    // thread adds or removes breakpoints.
                    return breakpoints.ToArray();
                }
            }
        }

        /// <summary>
        /// See <see cref="IScriptBreakpoints.AddBreakpoint(string, int)" />.
        /// </summary>
        public void AddBreakpoint(string filePath, int lineNumber)
        {
            // No duplicate check: the same file and line can be added twice, and each copy is then
            // a separate entry.
            var breakpoint = new Breakpoint(this, filePath, lineNumber);
            lock (this)
            {
                breakpoints.Add(breakpoint);
            }

            // Events are raised after the lock is released; BreakpointAdded always fires, Changed
            // only when no update is in progress.
            OnBreakpointAdded(breakpoint);
            OnChanged();
        }

        /// <summary>
        /// See <see cref="IBreakpoints.RemoveBreakpoint(Breakpoint)" />.
        /// </summary>
        public bool RemoveBreakpoint(Breakpoint breakpoint)
        {
            // Matches by location, not by reference, so a new Breakpoint with the same file and
            // line removes the stored one. The path comparison is ordinal and case-sensitive, and
            // only the first match goes, so duplicates need one call each.
            Breakpoint target;
            lock (this)
            {
                target = breakpoints.FirstOrDefault(
                    x => x.LineNumber == breakpoint.LineNumber && x.FilePath == breakpoint.FilePath);
                if (target == null)
                {
                    return false;
                }

                breakpoints.Remove(target);
            }

            // The event carries the stored instance, not the argument that was passed in.
            OnBreakpointRemoved(target);
            OnChanged();

            return true;
        }

        /// <summary>
        /// See <see cref="IBreakpoints.RemoveBreakpoints(IList{Breakpoint})" />.
        /// </summary>
        public void RemoveBreakpoints(IList<Breakpoint> breakpoints)
        {
            // lock(this) is reentrant on one thread, so the locks taken inside RemoveBreakpoint do
            // not block; holding it across the loop keeps other threads' adds out mid-batch. Each
            // removal still raises Changed unless BeginUpdate is active.
            lock (this)
            {
                foreach (var breakpoint in breakpoints)
                {
                    RemoveBreakpoint(breakpoint);
                }
            }
        }

        /// <summary>
        /// Begins the update.
        /// </summary>
        /// <returns>Update reference count.</returns>
        public int BeginUpdate()
        {
            updateCount++;

            return updateCount;
        }

        /// <summary>
        /// Ends the update.
        /// </summary>
        /// <returns>Update reference count.</returns>
        public int EndUpdate()
        {
            updateCount--;

            // Clamps so an extra EndUpdate cannot push the counter below zero; any EndUpdate that
            // reaches zero raises Changed, even if nothing changed.
            if (updateCount <= 0)
            {
                updateCount = 0;
                Update();
            }

            return updateCount;
        }

        /// <summary>
        /// Disables the update.
        /// </summary>
        /// <returns>Update reference count.</returns>
        public int DisableUpdate()
        {
            // Shares the counter with BeginUpdate, but the matching EnableUpdate never calls
            // Update, so changes made in between produce no Changed at all.
            updateCount++;

            return updateCount;
        }

        /// <summary>
        /// Enables the update.
        /// </summary>
        /// <returns>Update reference count.</returns>
        public int EnableUpdate()
        {
            // Decrements without clamping or calling Update; OnChanged fires whenever the counter
            // is zero or less.
            updateCount--;

            return updateCount;
        }

        /// <summary>
        /// See <see cref="IUpdate.Update" />.
        /// </summary>
        public virtual void Update()
        {
            OnChanged();
        }

        /// <summary>
        /// See <see cref="IBreakpoints.Clear" />.
        /// </summary>
        public void Clear()
        {
            lock (this)
            {
                // Enumerates the snapshot from Breakpoints, not the live list, so removing inside
                // the loop does not break the enumeration; each removal raises BreakpointRemoved
                // and Changed.
                foreach (var breakpoint in Breakpoints)
                {
                    RemoveBreakpoint(breakpoint);
                }
            }
        }

        /// <summary>
        /// This method used only internally, to notify bound editor that breakpoint state changed.
        /// </summary>
        public void EnableBreakpoint(Breakpoint breakpoint, bool enable)
        {
            // Only raises notifications and does not touch the list.
            OnBreakpointStateChanged(breakpoint);
            OnChanged();
        }

        private void OnChanged()
        {
            // The single gate that BeginUpdate and DisableUpdate use to suppress Changed; the
            // per-breakpoint events are never suppressed.
            if (updateCount <= 0)
            {
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        private void OnBreakpointAdded(Breakpoint breakpoint)
        {
            BreakpointAdded?.Invoke(this, new BreakpointEventArgs(breakpoint));
        }

        private void OnBreakpointRemoved(Breakpoint breakpoint)
        {
            BreakpointRemoved?.Invoke(this, new BreakpointEventArgs(breakpoint));
        }

        private void OnBreakpointStateChanged(Breakpoint breakpoint)
        {
            BreakpointStateChanged?.Invoke(this, new BreakpointEventArgs(breakpoint));
        }
    }
}

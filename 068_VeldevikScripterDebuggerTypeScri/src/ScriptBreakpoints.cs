/*
 * Keeps the breakpoints of one ScriptDebugger in an ordered list, and passes each add, remove and
 * enable change to the debugger only while it reports IsStarted. Each change raises its own
 * breakpoint event and then Changed. The per-breakpoint events always fire, but Changed is held
 * back whenever the shared updateCount is above zero. BeginUpdate/EndUpdate and
 * DisableUpdate/EnableUpdate both move that counter, so callers batch edits by raising it first
 * and lowering it afterwards. Only EndUpdate raises the held-back Changed once the counter reaches
 * zero.
 */
#nullable disable annotations // Imported from Nullable Reference Types project
using System;
using System.Collections.Generic;
using System.Linq;
using Veldevik.Common;

namespace Veldevik.Scripter.Debugger.TypeScript
{
    /// <summary>
    /// Contains a collection of <see cref="Breakpoint"/> objects.
    /// Implements <see cref="IUpdate"/> interface to optimize changing.
    /// </summary>
    /// <remarks>
    /// <para>
    /// If <see cref="ScriptDebugger"/> is not started, breakpoints are not effective
    /// by any programming language.
    /// </para>
    /// <para>
    /// Breakpoints allow you to stop execution code when it is debugging.
    /// Breakpoint is a 'hole' in code continuum. It signals an environment in which
    /// program is being executed that
    /// an execution of program should be suspended so that the programmer examines code and
    /// state of the debugged program.
    /// You set a breakpoint in a code when you know that there is need to examine code at the place
    /// where breakpoint is set. The execution stops when program's counter reaches an address of code
    /// which is set to break. There are also other conditions which can break the execution
    /// irregularly.
    /// </para>
    /// </remarks>
    /// <example>
    /// <code source="..\TypeScriptDebugger\Sample.cs" region="GettingLocalsDoc"/>
    /// </example>
    public class ScriptBreakpoints : IScriptBreakpoints, IUpdate
    {
        /// <summary>
        /// Nesting depth of update locks, shared by BeginUpdate, EndUpdate, DisableUpdate and
        /// EnableUpdate; OnChanged raises Changed only while it is zero or below. EnableUpdate can
        /// take it below zero, and then one later BeginUpdate only brings it back to zero, which
        /// still lets Changed through.
        /// </summary>
        private int updateCount;

        /// <summary>
        /// Breakpoints in insertion order. AddBreakpoint makes no duplicate check, so two entries
        /// may share a file path and line, and RemoveBreakpoint then removes only the first of
        /// them.
        /// </summary>
        private List<Breakpoint> breakpoints = new List<Breakpoint>();

        /// <summary>
        /// Initializes a new instance of <see cref="ScriptBreakpoints"/> class.
        /// </summary>
        /// <param name="debugger">The value for <see cref="Debugger"/> property.</param>
        public ScriptBreakpoints(ScriptDebugger debugger)
        {
            Debugger = debugger;
        }

        /// <summary>
        /// Occurs when <see cref="Update"/> method is called.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// Occurs when <see cref="Breakpoint"/> is added to <see cref="Breakpoints"/> collection.
        /// </summary>
        public event EventHandler<BreakpointEventArgs> BreakpointAdded;

        /// <summary>
        /// Occurs when <see cref="Breakpoint"/> is removed from <see cref="Breakpoints"/> collection.
        /// </summary>
        public event EventHandler<BreakpointEventArgs> BreakpointRemoved;

        /// <summary>
        /// Occurs when <see cref="Breakpoint.Enabled"/> state of <see cref="Breakpoint"/> object is changed.
        /// </summary>
        public event EventHandler<BreakpointEventArgs> BreakpointStateChanged;

        /// <summary>
        /// Gets a <see cref="ScriptDebugger"/> object for those to this collection belongs.
        /// </summary>
        public ScriptDebugger Debugger
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the counter of number of times this object's update is locked.
        /// </summary>
        /// <remarks>
        /// To check if changing is locked, call <see cref="HasUpdateLocked(IUpdate)"/> method.
        /// </remarks>
        public int UpdateCount
        {
            get
            {
                return updateCount;
            }
        }

        /// <summary>
        /// Gets all <see cref="Breakpoint"/> objects in this collection.
        /// </summary>
        public Breakpoint[] Breakpoints
        {
            get
            {
                // Returns a copy, so callers cannot change the internal list and can remove
                // breakpoints while looping over the result, as Clear does.
                return breakpoints.ToArray();
            }
        }

        /// <summary>
        /// Adds a new breakpoint to <see cref="Breakpoints"/> collection.
        /// </summary>
        /// <param name="filePath">The value of path of file which contains executed code.</param>
        /// <param name="lineNumber">The zero-based index of the line which contains the code about to be executed.</param>
        public void AddBreakpoint(string filePath, int lineNumber)
        {
            var breakpoint = new Breakpoint(this, filePath, lineNumber);

            breakpoints.Add(breakpoint);

            // Without a started session the breakpoint is only stored here, and nothing is sent to
            // the debugger.
            if (Debugger.IsStarted)
            {
                Debugger.AddBreakpointAsync(breakpoint);
            }

            // BreakpointAdded is raised whatever the value of updateCount; only the Changed that
            // follows is held back during a batch.
            OnBreakpointAdded(breakpoint);
            OnChanged();
        }

        /// <summary>
        ///  Removes the specified breakpoint from <see cref="Breakpoints"/> collection.
        /// </summary>
        /// <param name="breakpoint">The breakpoint object to be removed.</param>
        /// <returns>
        /// True if specified breakpoint is mentioned in <see cref="Breakpoints"/> collection,
        /// otherwise false.
        /// </returns>
        public bool RemoveBreakpoint(Breakpoint breakpoint)
        {
            // Matches by line number and file path rather than by reference, so a different
            // Breakpoint object at the same location removes the stored one, and the stored
            // instance is what BreakpointRemoved reports.
            var result = breakpoints
            .FirstOrDefault(x => x.LineNumber == breakpoint.LineNumber && x.FilePath == breakpoint.FilePath);

            if (result == null)
            {
                return false;
            }

            breakpoints.Remove(result);

            if (Debugger.IsStarted)
            {
                Debugger.RemoveBreakpointAsync(breakpoint);
            }

            OnBreakpointRemoved(result);
            OnChanged();

            return true;
        }

        /// <summary>
        ///  Removes specified breakpoints from <see cref="Breakpoints"/> collection.
        /// </summary>
        /// <param name="breakpoints">List of breakpoints to be removed.</param>
        public void RemoveBreakpoints(IList<Breakpoint> breakpoints)
        {
            // Each item goes through RemoveBreakpoint, so items that are not found are skipped
            // silently and each removal raises its own events; wrap the call in
            // BeginUpdate/EndUpdate to get a single Changed.
            foreach (var bp in breakpoints)
            {
                RemoveBreakpoint(bp);
            }
        }

        /// <summary>
        /// Locks <see cref="Update"/> method and increases <see cref="UpdateCount"/> property by 1.
        /// </summary>
        /// <returns>
        /// Returns new value of <see cref="UpdateCount"/> property.
        /// </returns>
        public int BeginUpdate()
        {
            updateCount++;
            return updateCount;
        }

        /// <summary>
        /// Unlocks <see cref="Update"/> method and decrements <see cref="UpdateCount"/> property by 1.
        /// </summary>
        /// <returns>
        /// Returns new value of <see cref="UpdateCount"/> property.
        /// </returns>
        /// <remarks>
        /// It calls Update method if the value of UpdateCount property after decrement is:
        /// <list type="bullet">
        /// <item>
        /// <description>
        /// Equal to 0 (contructor or<see cref="BeginUpdate"/> method incrementend it even once).
        /// </description>
        /// </item>
        /// <item>
        /// <description>
        /// Less then 0 because <see cref="BeginUpdate"/> call was mismatched with EndUpdate() call.
        /// </description>
        /// </item>
        /// </list>
        /// </remarks>
        public int EndUpdate()
        {
            // Example: after two BeginUpdate calls the counter is 2; the first EndUpdate leaves 1
            // and raises nothing, and the second reaches 0 and calls Update, raising Changed once.
            // An unmatched call at 0 gives -1, which is clamped back to 0 and still calls Update.
            updateCount--;
            if (updateCount <= 0)
            {
                updateCount = 0;
                Update();
            }

            return updateCount;
        }

        /// <summary>
        /// Locks <see cref="Update"/> method and increases <see cref="UpdateCount"/> property by 1.
        /// </summary>
        /// <returns>
        /// Returns new value of <see cref="UpdateCount"/> property.
        /// </returns>
        public int DisableUpdate()
        {
            updateCount++;
            return updateCount;
        }

        /// <summary>
        /// Unlocks <see cref="Update"/> method and decrements <see cref="UpdateCount"/> property by 1.
        /// </summary>
        /// <returns>
        /// Returns new value of <see cref="UpdateCount"/> property.
        /// </returns>
        public int EnableUpdate()
        {
            // Unlike EndUpdate, this never calls Update and does not clamp at zero, so edits made
            // while updates were disabled produce no Changed event when the lock is released.
            updateCount--;
            return updateCount;
        }

        /// <summary>
        /// Raises <see cref="Changed"/> event.
        /// </summary>
        public virtual void Update()
        {
            // Goes through OnChanged, so calling Update while the counter is above zero raises
            // nothing.
            OnChanged();
        }

        /// <summary>
        /// Removes all breakpoints.
        /// </summary>
        public void Clear()
        {
            // Iterates the copied array from Breakpoints, because RemoveBreakpoint modifies the
            // underlying list and enumerating that list directly would throw. Each removal raises
            // BreakpointRemoved and, outside a batch, Changed.
            foreach (var breakpoint in Breakpoints)
            {
                RemoveBreakpoint(breakpoint);
            }
        }

        /// <summary>
        /// Enables or disables the specified breakpoint.
        /// </summary>
        /// <param name="breakpoint">Breakpoint to be enabled or disabled.</param>
        /// <param name="enable">
        /// If true, the specified breakpoint should be enabled;
        /// if false, the specified breakpoint should be disabled.
        /// </param>
        /// <remarks>
        /// This method is a part of <see cref="IScriptBreakpoints"/> interface.
        /// </remarks>
        public void EnableBreakpoint(Breakpoint breakpoint, bool enable)
        {
            // Only forwards the request to a started debugger, and this method keeps no enable
            // flag itself. The state-changed events fire whether or not a session is running.
            if (Debugger.IsStarted)
            {
                Debugger.EnableBreakpoint(breakpoint, enable);
            }

            OnBreakpointStateChanged(breakpoint);
            OnChanged();
        }

        private void OnChanged()
        {
            // Zero or below means no update lock is held. Any positive count drops the event
            // rather than queuing it, and EndUpdate is what raises Changed afterwards.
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

using System.Collections.Generic;
using Xunit;

namespace Veldevik.Scripter.Debugger.Common.Tests
{
    public class ScriptBreakpointsBaseTests
    {
        private class Breakpoints : ScriptBreakpointsBase
        {
            public readonly List<string> Forwarded = new List<string>();

            public Breakpoints(IScriptDebuggerBase debugger) : base(debugger) { }

            protected override void AddBreakpointInternal(Breakpoint b) => Forwarded.Add("add " + b.LineNumber);

            protected override void RemoveBreakpointInternal(Breakpoint b) => Forwarded.Add("remove " + b.LineNumber);

            protected override void EnableBreakpointInternal(Breakpoint b, bool enable) => Forwarded.Add("enable " + b.LineNumber + " " + enable);
        }

        private static (Breakpoints, List<string>) Create(DebuggerState state)
        {
            var (debugger, _) = FakeDebugger.Create(state);
            var breakpoints = new Breakpoints(debugger);
            var events = new List<string>();
            breakpoints.BreakpointAdded += (s, e) => events.Add("added " + e.Breakpoint.LineNumber);
            breakpoints.BreakpointRemoved += (s, e) => events.Add("removed " + e.Breakpoint.LineNumber);
            breakpoints.BreakpointStateChanged += (s, e) => events.Add("state " + e.Breakpoint.LineNumber);
            breakpoints.Changed += (s, e) => events.Add("changed");
            return (breakpoints, events);
        }

        [Fact]
        public void ToggleAddRemoveEnable_WhilePaused_ReachDebuggerAndRaiseEvents()
        {
            var (breakpoints, events) = Create(DebuggerState.Break);

            breakpoints.AddBreakpoint("a.py", 3);
            breakpoints.Breakpoints[0].Enabled = false;
            breakpoints.Breakpoints[0].Enabled = false;
            // Removal matches by file and line, not by instance.
            Assert.True(breakpoints.RemoveBreakpoint(new Breakpoint(null, "a.py", 3)));
            Assert.False(breakpoints.RemoveBreakpoint(new Breakpoint(null, "a.py", 3)));

            Assert.Equal(new[] { "add 3", "enable 3 False", "remove 3" }, breakpoints.Forwarded);
            Assert.Equal(new[] { "added 3", "changed", "state 3", "changed", "removed 3", "changed" }, events);
            Assert.Empty(breakpoints.Breakpoints);
        }

        [Fact]
        public void ChangesWithoutSession_StayInList_AndUpdateBatchesChanged()
        {
            var (breakpoints, events) = Create(DebuggerState.None);

            breakpoints.BeginUpdate();
            breakpoints.AddBreakpoint("a.py", 1);
            breakpoints.AddBreakpoint("a.py", 2);
            breakpoints.EndUpdate();
            breakpoints.DisableUpdate();
            breakpoints.Clear();
            breakpoints.EnableUpdate();

            Assert.Empty(breakpoints.Forwarded);
            Assert.Equal(new[] { "added 1", "added 2", "changed", "removed 1", "removed 2" }, events);
        }
    }
}

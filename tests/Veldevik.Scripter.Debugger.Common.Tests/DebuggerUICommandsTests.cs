using Xunit;

namespace Veldevik.Scripter.Debugger.Common.Tests
{
    public class DebuggerUICommandsTests
    {
        private class Commands : BaseDefaultDebuggerUICommands
        {
            public Commands(IScriptDebuggerBase debugger) : base(debugger) { }

            public override bool EvaluateExpression() => false;

            public override bool EvaluateCurrentException() => false;
        }

        [Theory]
        [InlineData(DebuggerState.None, "Start StartWithoutDebug Compile RunToCursor")]
        [InlineData(DebuggerState.Startup, "Stop")]
        [InlineData(DebuggerState.Running, "Stop Break")]
        [InlineData(DebuggerState.Break, "Start Stop StepInto StepOver StepOut EvaluateExpression RunToCursor")]
        [InlineData(DebuggerState.Stopping, "")]
        public void CanExecute_FollowsState(DebuggerState state, string expected)
        {
            var commands = new Commands(FakeDebugger.Create(state).Item1);
            var allowed = new System.Collections.Generic.List<string>();
            foreach (AllowedDebuggerCommands command in System.Enum.GetValues(typeof(AllowedDebuggerCommands)))
            {
                if (command != AllowedDebuggerCommands.None && command != AllowedDebuggerCommands.All && commands.CanExecute(command))
                    allowed.Add(command.ToString());
            }

            Assert.Equal(expected, string.Join(" ", allowed));
            Assert.False(new Commands(null).CanExecute(AllowedDebuggerCommands.Start));
        }

        [Fact]
        public void Commands_RunOnDebuggerOnlyWhenStateAllows()
        {
            var (debugger, fake) = FakeDebugger.Create(DebuggerState.None);
            var commands = new Commands(debugger);

            Assert.False(commands.Continue());
            Assert.False(commands.StepInto());
            fake.Capabilities = DebuggerCapabilities.BreakOnStart;
            Assert.True(commands.StepInto());
            Assert.True(((StartDebuggingOptions)fake.LastArgument).BreakOnStart);

            fake.State = DebuggerState.Break;
            Assert.True(commands.Start());
            Assert.True(commands.StepOut());
            Assert.False(commands.Break());
            Assert.Equal(new[] { "StartDebugging", "Continue", "StepOut" }, fake.Calls);
        }
    }
}

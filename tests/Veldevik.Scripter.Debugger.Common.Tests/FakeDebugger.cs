using System;
using System.Collections.Generic;
using System.Reflection;
using Veldevik.Scripter.Debugger;

namespace Veldevik.Scripter.Debugger.Common.Tests
{
    /// <summary>
    /// An IScriptDebuggerBase whose State, IsStarted, Capabilities and Options the test sets;
    /// every other call is recorded by name.
    /// </summary>
    public class FakeDebugger : DispatchProxy
    {
        public DebuggerState State;
        public DebuggerCapabilities Capabilities;
        public StartDebuggingOptions Options = new StartDebuggingOptions();
        public readonly List<string> Calls = new List<string>();
        public object LastArgument;

        public static (IScriptDebuggerBase, FakeDebugger) Create(DebuggerState state)
        {
            var proxy = DispatchProxy.Create<IScriptDebuggerBase, FakeDebugger>();
            var fake = (FakeDebugger)(object)proxy;
            fake.State = state;
            return (proxy, fake);
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            switch (method.Name)
            {
                case "get_State": return State;
                case "get_IsStarted": return State == DebuggerState.Running || State == DebuggerState.Break;
                case "get_Capabilities": return Capabilities;
                case "get_Options": return Options;
            }

            Calls.Add(method.Name);
            LastArgument = args?.Length > 0 ? args[0] : null;
            return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }
}

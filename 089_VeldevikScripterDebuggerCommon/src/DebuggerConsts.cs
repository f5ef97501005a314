namespace Veldevik.Scripter.Debugger
{
    /// <summary>
    /// Defaults shared by the debugger menus and toolbars.
    /// </summary>
    public static class DebuggerConsts
    {
        /// <summary>
        /// A debug menu offers every command.
        /// </summary>
        public const AllowedDebuggerCommands DefaultAllowedDebuggerCommands = AllowedDebuggerCommands.All;

        /// <summary>
        /// A debug toolbar offers every command but Compile and Run To Cursor, which stay in the menu.
        /// </summary>
        public const AllowedDebuggerCommands DefaultAllowedToolbarCommands =
            AllowedDebuggerCommands.All & ~(AllowedDebuggerCommands.Compile | AllowedDebuggerCommands.RunToCursor);
    }
}

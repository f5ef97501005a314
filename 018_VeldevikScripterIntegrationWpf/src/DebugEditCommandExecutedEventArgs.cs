using System;

namespace Veldevik.Scripter.Integration.Wpf
{
	/// <summary>
	/// Arguments for the event that signals a command was executed in an editor.
	/// </summary>
	public class DebugEditCommandExecutedEventArgs: EventArgs
	{
		/// <param name="editor">Editor instance.</param>
		/// <param name="command">Command to execute.</param>
		public DebugEditCommandExecutedEventArgs(IDebugEdit editor, DebugEditCommand command)
		{
			// Both properties have public setters, so handlers can change the editor or command
			// after construction.
			DebugEdit = editor;
			Command = command;
		}

		/// <summary>
		/// Gets the editor, where the command should be executed.
		/// </summary>
		public IDebugEdit DebugEdit { get; set; }

		/// <summary>
		/// Gets the command to execute in editor.
		/// </summary>
		public DebugEditCommand Command { get; set; }
	}
}

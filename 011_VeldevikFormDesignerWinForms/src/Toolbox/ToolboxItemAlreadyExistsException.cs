/*
 * Plain exception type that only passes its message on to Exception.
 */
using System;

namespace Veldevik.FormDesigner.WinForms.Toolbox
{
	public class ToolboxItemAlreadyExistsException : Exception
	{
		public ToolboxItemAlreadyExistsException(string message)
			: base(message)
		{
		}
	}
}

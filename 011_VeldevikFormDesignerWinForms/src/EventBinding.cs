/*
 * Plain record pairing a component and event name with a handler name.
 */
namespace Veldevik.FormDesigner.WinForms
{
	public class EventBinding
	{
		public string ComponentName { get; set; }

		public string EventName { get; set; }

		public string HandlerName { get; set; }
	}
}

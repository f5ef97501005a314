using System;
using System.Reflection;

namespace Veldevik.TsTypedefsGenerator.Core.TsModels
{
	/// <summary>
	/// An event declared as a read-only property: scripts reach a CLR event as an event source
	/// object (connect/disconnect), typed as any.
	/// </summary>
	public class EventPropertyInfo : FakePropertyInfo
	{
		private readonly EventInfo eventInfo;

		public EventPropertyInfo(EventInfo eventInfo)
		{
			this.eventInfo = eventInfo;
		}

		public override Type PropertyType => typeof(object);

		public override bool CanWrite => false;

		public override string Name => eventInfo.Name;

		public override Type DeclaringType => eventInfo.DeclaringType;

		public override bool IsStatic => (eventInfo.AddMethod ?? eventInfo.RemoveMethod)?.IsStatic == true;
	}
}

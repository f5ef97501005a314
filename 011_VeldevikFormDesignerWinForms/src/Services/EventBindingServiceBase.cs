using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// Event binding over a form's user code: each event of a component shows as a property whose value
    /// is the handler's name. Setting a name binds the handler and lets the language add it to the user
    /// code (<see cref="UseMethod"/>); the language lists the handlers an event can take
    /// (<see cref="GetCompatibleMethods"/>). Showing code is handed to the caller's navigation function.
    /// </summary>
    public abstract class EventBindingServiceBase : IEventBindingServiceExtended
    {
        private readonly Func<Stream> openStreamForReadingFunc;
        private readonly Func<NavigateToUserMethodRequestedEventArgs, bool> showUserCodeFunc;
        private readonly Dictionary<object, Dictionary<string, string>> handlers =
            new Dictionary<object, Dictionary<string, string>>();

        protected EventBindingServiceBase(
            IServiceProvider provider,
            InsertTextIntoCodeDelegate insertTextIntoCodeFunc,
            Func<Stream> openStreamForReadingFunc,
            string userFileName,
            string designedClassName,
            Func<NavigateToUserMethodRequestedEventArgs, bool> showUserCodeFunc)
        {
            Provider = provider;
            InsertTextIntoCodeFunc = insertTextIntoCodeFunc;
            this.openStreamForReadingFunc = openStreamForReadingFunc;
            UserFileName = userFileName;
            DesignedClassName = designedClassName;
            this.showUserCodeFunc = showUserCodeFunc;
        }

        protected IServiceProvider Provider { get; }

        protected InsertTextIntoCodeDelegate InsertTextIntoCodeFunc { get; }

        protected string UserFileName { get; }

        protected string DesignedClassName { get; }

        public abstract ICollection GetCompatibleMethods(EventDescriptor e);

        /// <summary>
        /// Makes sure the user code holds a handler named <paramref name="methodName"/> for the event.
        /// </summary>
        protected abstract void UseMethod(object component, EventDescriptor e, string methodName);

        /// <summary>
        /// Called when a handler is unbound; the handler stays in the user code.
        /// </summary>
        protected virtual void FreeMethod(object component, EventDescriptor e, string methodName)
        {
        }

        protected string ReadUserCode()
        {
            if (openStreamForReadingFunc == null)
                return string.Empty;

            using (var reader = new StreamReader(openStreamForReadingFunc()))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// "componentName_EventName" (the root component uses its class-less site name too); a number is
        /// appended while a user code method already has the name.
        /// </summary>
        public virtual string CreateUniqueMethodName(IComponent component, EventDescriptor e)
        {
            var componentName = component?.Site?.Name ?? TypeDescriptor.GetComponentName(component) ?? "component";
            var baseName = componentName + "_" + e.Name;
            var existing = new HashSet<string>(GetCompatibleMethods(e).Cast<object>().Select(x => x.ToString()));
            foreach (var bound in handlers.Values.SelectMany(x => x.Values))
                existing.Add(bound);

            var name = baseName;
            for (int i = 1; existing.Contains(name); i++)
                name = baseName + "_" + i.ToString(CultureInfo.InvariantCulture);

            return name;
        }

        public EventDescriptor GetEvent(PropertyDescriptor property)
        {
            return (property as EventPropertyDescriptor)?.Event;
        }

        public PropertyDescriptorCollection GetEventProperties(EventDescriptorCollection events)
        {
            var result = new PropertyDescriptor[events.Count];
            for (int i = 0; i < events.Count; i++)
                result[i] = GetEventProperty(events[i]);

            return new PropertyDescriptorCollection(result);
        }

        public PropertyDescriptor GetEventProperty(EventDescriptor e)
        {
            if (e == null)
                throw new ArgumentNullException(nameof(e));

            return new EventPropertyDescriptor(e, this);
        }

        public bool ShowCode()
        {
            return showUserCodeFunc?.Invoke(new NavigateToUserMethodRequestedEventArgs(null, null)) == true;
        }

        public bool ShowCode(int lineNumber)
        {
            return showUserCodeFunc?.Invoke(new NavigateToUserMethodRequestedEventArgs(null, lineNumber)) == true;
        }

        public bool ShowCode(IComponent component, EventDescriptor e)
        {
            var methodName = GetHandlerName(component, e.Name);
            if (string.IsNullOrEmpty(methodName))
                return false;

            return showUserCodeFunc?.Invoke(new NavigateToUserMethodRequestedEventArgs(methodName, null)) == true;
        }

        private string GetHandlerName(object component, string eventName)
        {
            if (component != null && handlers.TryGetValue(component, out var byEvent) && byEvent.TryGetValue(eventName, out var name))
                return name;

            return null;
        }

        private void SetHandlerName(object component, EventDescriptor e, string name)
        {
            if (!handlers.TryGetValue(component, out var byEvent))
                handlers[component] = byEvent = new Dictionary<string, string>();

            if (string.IsNullOrEmpty(name))
                byEvent.Remove(e.Name);
            else
                byEvent[e.Name] = name;
        }

        /// <summary>
        /// An event shown as a string property: its value is the handler's name.
        /// </summary>
        private class EventPropertyDescriptor : PropertyDescriptor
        {
            private readonly EventBindingServiceBase service;

            public EventPropertyDescriptor(EventDescriptor e, EventBindingServiceBase service)
                : base(e, null)
            {
                Event = e;
                this.service = service;
            }

            public EventDescriptor Event { get; }

            public override Type ComponentType => Event.ComponentType;

            public override bool IsReadOnly => false;

            public override Type PropertyType => typeof(string);

            public override TypeConverter Converter => new HandlerNameConverter(this);

            public override bool CanResetValue(object component) => GetValue(component) != null;

            public override object GetValue(object component) => service.GetHandlerName(component, Event.Name);

            public override void ResetValue(object component) => SetValue(component, null);

            public override bool ShouldSerializeValue(object component) => GetValue(component) != null;

            public override void SetValue(object component, object value)
            {
                var oldName = (string)GetValue(component);
                var newName = value as string;
                if (string.IsNullOrEmpty(newName))
                    newName = null;
                if (oldName == newName)
                    return;

                var changeService = service.Provider?.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
                changeService?.OnComponentChanging(component, this);

                service.SetHandlerName(component, Event, newName);
                if (newName != null)
                    service.UseMethod(component, Event, newName);
                if (oldName != null)
                    service.FreeMethod(component, Event, oldName);

                changeService?.OnComponentChanged(component, this, oldName, newName);
                OnValueChanged(component, EventArgs.Empty);
            }

            /// <summary>
            /// Lists the user code methods the event can take.
            /// </summary>
            private class HandlerNameConverter : TypeConverter
            {
                private readonly EventPropertyDescriptor property;

                public HandlerNameConverter(EventPropertyDescriptor property)
                {
                    this.property = property;
                }

                public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) =>
                    sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

                public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) =>
                    value is string text ? text.Trim() : base.ConvertFrom(context, culture, value);

                public override bool GetStandardValuesSupported(ITypeDescriptorContext context) => true;

                public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) =>
                    new StandardValuesCollection(property.service.GetCompatibleMethods(property.Event));
            }
        }
    }
}

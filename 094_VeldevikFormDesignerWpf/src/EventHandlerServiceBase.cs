using System;
using System.IO;
using System.Reflection;
using Veldevik.Common;

namespace Veldevik.FormDesigner.Wpf
{
    /// <summary>
    /// Event handler creation over the code-behind of the designed XAML: the language adds the empty handler
    /// (<see cref="CreateEventHandler(DesignItemProperty, string, out int?)"/>), the base binds it in the XAML
    /// and raises <see cref="FormDesignerControl.NavigateToUserMethodRequested"/>.
    /// </summary>
    public abstract class EventHandlerServiceBase : IEventHandlerService
    {
        protected readonly FormDesignerControl formDesigner;

        protected EventHandlerServiceBase(FormDesignerControl formDesigner)
        {
            Check.NonNull(formDesigner, nameof(formDesigner));
            this.formDesigner = formDesigner;
        }

        public void CreateEventHandler(DesignItemProperty eventProperty)
        {
            Check.NonNull(eventProperty, nameof(eventProperty));
            Check.Verify(eventProperty.IsEvent);

            var methodName = eventProperty.ValueText;
            if (string.IsNullOrEmpty(methodName))
                methodName = GetDefaultMethodName(eventProperty);

            CreateEventHandler(eventProperty, methodName, out int? methodStartLineNumber);

            if (eventProperty.ValueText != methodName)
                eventProperty.SetValue(methodName);

            formDesigner.OnNavigateToUserMethodRequested(
                new NavigateToUserMethodRequestedEventArgs(methodName, methodStartLineNumber));
        }

        /// <summary>
        /// Adds an empty handler named <paramref name="methodName"/> to the code-behind class unless it has
        /// one; <paramref name="methodStartLineNumber"/> is the zero-based line where it was added, or null.
        /// </summary>
        protected abstract void CreateEventHandler(DesignItemProperty eventProperty, string methodName,
            out int? methodStartLineNumber);

        /// <summary>
        /// "name_Event" of the element; an element without a name uses its type name ("Button_Click").
        /// </summary>
        protected virtual string GetDefaultMethodName(DesignItemProperty eventProperty)
        {
            var item = eventProperty.DesignItem;
            var name = string.IsNullOrEmpty(item.Name) ? item.ComponentType.Name : item.Name;
            return name + "_" + eventProperty.Name;
        }

        protected string ReadUserCode()
        {
            using (var reader = new StreamReader(formDesigner.Source.OpenUserCodeStreamForReading()))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// The Invoke method of a delegate type: the signature its handlers have.
        /// </summary>
        protected static MethodInfo GetDelegateMethodInfo(Type delegateType)
        {
            return delegateType.GetMethod("Invoke");
        }
    }
}

namespace Veldevik.FormDesigner.Wpf
{
    /// <summary>
    /// Creates event handlers in the code-behind of the designed XAML and binds them in the XAML.
    /// </summary>
    public interface IEventHandlerService
    {
        /// <summary>
        /// Adds a handler for the event (named by the event property's value, or "name_Event" when it has
        /// none) to the code-behind unless it is there, binds it in the XAML and asks the host to show it.
        /// </summary>
        void CreateEventHandler(DesignItemProperty eventProperty);
    }
}

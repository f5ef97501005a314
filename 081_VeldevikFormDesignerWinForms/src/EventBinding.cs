namespace Veldevik.FormDesigner.WinForms;

/// <summary>
/// Provides interaction between designer and the code editor.
/// Allows designer to create, bind and unbind event handling methods.
/// </summary>
public class EventBinding
{
    /// <summary>
    /// Gets or sets a component name to which the event handler is bound.
    /// </summary>
    public string ComponentName { get; set; }

    /// <summary>
    /// Gets or sets a name of event that should call event handler.
    /// </summary>
    public string EventName { get; set; }

    /// <summary>
    /// Gets or sets an event handler (method) name.
    /// </summary>
    public string HandlerName { get; set; }
}

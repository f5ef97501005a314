/*
 * The trace function the host installs with sys.settrace: it gets the frame, the event name and its
 * argument, and returns the trace function for the frame's next events, or null to stop tracing it.
 */
namespace Veldevik.Scripter.Python
{
    public delegate TracebackDelegate TracebackDelegate(object frame, object @event, object arg);
}

// Stand-in for the dispatcher MitaVo's MAUI bridge gives MAUI on a host without a platform: bound values
// and dispatched actions run through the toolkit's BaseObject.Invoke (at once, on the calling thread).
// Set it with DispatcherProvider.SetCurrent(new ToolkitDispatcherProvider()) before views are made.
using System;
using Microsoft.Maui.Dispatching;

namespace MitaVo.Maui
{
    public class ToolkitDispatcherProvider : IDispatcherProvider
    {
        private static readonly ToolkitDispatcher Dispatcher = new();

        public IDispatcher GetForCurrentThread() => Dispatcher;
    }

    public class ToolkitDispatcher : IDispatcher
    {
        public bool IsDispatchRequired => false;

        public bool Dispatch(Action action)
        {
            BaseObject.Invoke(action);
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            System.Threading.Tasks.Task.Delay(delay).ContinueWith(_ => BaseObject.Invoke(action));
            return true;
        }

        public IDispatcherTimer CreateTimer() => new Timer(this);

        private class Timer : IDispatcherTimer
        {
            private readonly IDispatcher dispatcher;
            private System.Threading.Timer timer;

            public Timer(IDispatcher dispatcher) => this.dispatcher = dispatcher;

            public event EventHandler Tick;

            public TimeSpan Interval { get; set; }

            public bool IsRepeating { get; set; } = true;

            public bool IsRunning => timer != null;

            public void Start()
            {
                Stop();
                timer = new System.Threading.Timer(
                    _ =>
                    {
                        if (!IsRepeating)
                            Stop();
                        dispatcher.Dispatch(() => Tick?.Invoke(this, EventArgs.Empty));
                    },
                    null,
                    Interval,
                    IsRepeating ? Interval : System.Threading.Timeout.InfiniteTimeSpan);
            }

            public void Stop()
            {
                timer?.Dispose();
                timer = null;
            }
        }
    }
}

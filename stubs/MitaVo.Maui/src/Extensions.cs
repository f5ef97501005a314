// Stand-in for the extension methods and helpers of the maker's MAUI bridge of MitaVo: find the page, the
// absolute layout and the views around a toolkit control or a MAUI element, and focus them.
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;

namespace MitaVo
{
    /// <summary>A view or control that re-reads the system colours when asked.</summary>
    public interface IRaiseSystemColorsChanged
    {
        void RaiseSystemColorsChanged();
    }

    public static class ControlViewExtensions
    {
        /// <summary>The page of the view hosting the control.</summary>
        public static Page GetParentPage(this Control control) => MauiUtils.GetPage(ControlView.GetContainer(control));

        /// <summary>The page holding a MAUI element or the view hosting a toolkit control.</summary>
        public static Page GetObjectPage(this object obj) => MauiUtils.GetPage(AsElement(obj));

        /// <summary>The nearest absolute layout holding a MAUI element or the view hosting a toolkit control.</summary>
        public static AbsoluteLayout GetObjectAbsoluteLayout(this object obj)
        {
            for (var e = AsElement(obj); e != null; e = e.Parent)
                if (e is AbsoluteLayout layout)
                    return layout;
            return null;
        }

        /// <summary>The first view of the type directly in the layout.</summary>
        public static T FindViewInContainer<T>(this Layout layout) where T : class => layout?.Children.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Focuses the toolkit control or MAUI view, trying again until it takes the focus or the time is up.
        /// </summary>
        public static bool TrySetFocusWithTimeout(this object obj, int timeout = 1000)
        {
            bool Try() => obj switch
            {
                Control control => control.SetFocus(),
                VisualElement view => view.Focus(),
                _ => false,
            };

            if (Try())
                return true;
            var until = DateTime.UtcNow.AddMilliseconds(timeout);
            Task.Run(async () =>
            {
                while (DateTime.UtcNow < until)
                {
                    await Task.Delay(50);
                    bool done = false;
                    BaseObject.Invoke(() => done = Try());
                    if (done)
                        return;
                }
            });
            return false;
        }

        public static Element AsElement(object obj) => obj as Element ?? ControlView.GetContainer(obj as Control);
    }

    /// <summary>Platform helpers; there is no platform display here.</summary>
    public static class PlatformUtils
    {
        /// <summary>Raised when the display's scale factor is to be read again.</summary>
        public static event EventHandler ScaleFactorChangedEvent;

        /// <summary>Tells the toolkit the scale factor may have changed.</summary>
        public static void ScaleFactorChanged() => ScaleFactorChangedEvent?.Invoke(null, EventArgs.Empty);
    }
}

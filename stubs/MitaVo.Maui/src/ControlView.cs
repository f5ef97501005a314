// Stand-in for the maker's MitaVo.ControlView (MitaVo's MAUI bridge): a real MAUI view hosting one
// toolkit control. The control is kept and found again from the control (GetContainer); nothing is drawn.
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls;

namespace MitaVo
{
    public class ControlView : View, IRaiseSystemColorsChanged
    {
        private static readonly ConditionalWeakTable<Control, ControlView> Containers = new();
        private Control control;

        public ControlView()
        {
            var doubleTap = new TapGestureRecognizer { NumberOfTapsRequired = 2 };
            doubleTap.Tapped += (s, e) => OnDoubleTapGesture(e);
            GestureRecognizers.Add(doubleTap);
        }

        /// <summary>
        /// Prepares the platform side of the views' handler (MitaVo.PlatformViewHandler). There is no
        /// platform here: the handler is registered by the app builder, so nothing is left to do.
        /// </summary>
        protected static void InitMauiHandler()
        {
        }

        /// <summary>The frame the control is hosted in.</summary>
        public Mobile.ControlViewInterior Interior { get; } = new();

        /// <summary>The hosted toolkit control.</summary>
        public virtual Control Control
        {
            get => control;
            set
            {
                if (control == value)
                    return;
                if (control != null)
                    Containers.Remove(control);
                control = value;
                if (control != null)
                    Containers.AddOrUpdate(control, this);
            }
        }

        /// <summary>The view hosting the control, or the view hosting one of its parents.</summary>
        public static ControlView GetContainer(Control control)
        {
            for (var c = control; c != null; c = c.Parent)
                if (Containers.TryGetValue(c, out var view))
                    return view;
            return null;
        }

        public virtual void RaiseSystemColorsChanged()
        {
        }

        protected virtual void OnPanGesture(PanUpdatedEventArgs e)
        {
        }

        protected virtual void OnDoubleTapGesture(TappedEventArgs e)
        {
        }

        protected void RequirePanGesture()
        {
            var pan = new PanGestureRecognizer();
            pan.PanUpdated += (s, e) => OnPanGesture(e);
            GestureRecognizers.Add(pan);
        }
    }
}

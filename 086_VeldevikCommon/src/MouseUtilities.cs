#if NETFRAMEWORK
using System.Reflection;
using System.Windows.Forms;

namespace Veldevik.Common
{
    public static class MouseUtilities
    {
        /// <summary>
        /// Clicks the left button where the mouse is: the innermost visible control of the application's
        /// forms under the cursor gets mouse down, mouse up and click, as from a real click.
        /// </summary>
        public static void SimulateMouseLeftButtonClick()
        {
            var position = Control.MousePosition;
            Control target = null;
            foreach (Form form in Application.OpenForms)
            {
                if (form.Visible && form.Bounds.Contains(position))
                    target = form;
            }

            while (target != null)
            {
                var child = target.GetChildAtPoint(target.PointToClient(position), GetChildAtPointSkip.Invisible | GetChildAtPointSkip.Disabled);
                if (child == null)
                    break;
                target = child;
            }

            if (target == null)
                return;

            var point = target.PointToClient(position);
            var args = new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0);
            Invoke(target, "OnMouseDown", args);
            Invoke(target, "OnMouseUp", args);
            Invoke(target, "OnClick", args);
            Invoke(target, "OnMouseClick", args);
        }

        private static void Invoke(Control control, string method, object args)
        {
            control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { args.GetType() == typeof(MouseEventArgs) && method == "OnClick" ? typeof(System.EventArgs) : args.GetType() }, null)
                ?.Invoke(control, new[] { args });
        }
    }
}
#endif

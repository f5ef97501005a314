/*
 * A button that paints itself through a painter supplied by its ISite host. It passes the painter
 * the host's control state, with Pressed added while the mouse is down, plus its image. The
 * pressed flag is read by reflection from ButtonBase, and the lookup is cached in a static field
 * shared by all instances.
 */
using System.Reflection;
using System.Windows.Forms;
using Veldevik.Common;

namespace Veldevik.FormDesigner.WinForms.Toolbox
{
    /// <exclude/>
    [System.ComponentModel.DesignerCategory("Code")]
    [System.ComponentModel.ToolboxItem(false)]
    public class ToolboxSearchButton : Button
    {
        private static PropertyInfo mouseIsDownProperty;
        private readonly ISite site;
        private readonly ToolboxSearchButtonImage image;

        public ToolboxSearchButton(ISite site, ToolboxSearchButtonImage image)
        {
            this.site = site;
            this.image = image;
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            // With Selectable off, the button cannot receive focus.
            SetStyle(ControlStyles.Selectable, false);
        }

        protected bool MouseIsDown
        {
            get
            {
                if (mouseIsDownProperty is null)
                {
                    // MouseIsDown is non-public on ButtonBase. Mono's ButtonBase has no such
                    // property; it keeps the state in its is_pressed field.
                    mouseIsDownProperty = typeof(ButtonBase).GetProperty("MouseIsDown", BindingFlags.NonPublic | BindingFlags.Instance);
                }

                // When the MouseIsDown property lookup yields null, the ?? falls back to reading
                // ButtonBase's is_pressed field instead.
                return (bool)(mouseIsDownProperty?.GetValue(this) ?? typeof(ButtonBase).GetField("is_pressed", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this));
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            site.Painter.PaintSearchButton(e.Graphics, ClientRectangle, GetState(), image);
        }

        private ControlState GetState()
        {
            ControlState state = site.ParentControlState;

            if (MouseIsDown)
            {
                state |= ControlState.Pressed;
            }

            // Zero means neither the parent nor the mouse set a flag, so Normal is reported;
            // parent state 0 with mouse down gives Pressed alone.
            if (state == 0)
            {
                state = ControlState.Normal;
            }

            return state;
        }

        /// <summary>
        /// Host contract: supplies the painter and the parent's state, which GetState uses as its
        /// starting flags.
        /// </summary>
        public interface ISite
        {
            IToolboxPainter Painter { get; }

            ControlState ParentControlState { get; }
        }
    }
}

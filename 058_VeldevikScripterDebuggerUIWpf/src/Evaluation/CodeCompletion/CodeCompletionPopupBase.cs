/*
 * Base popup for code completion lists, with StaysOpen false so it closes on a click outside it.
 * Show converts a point on the owner control to device pixels and installs a custom placement
 * callback that always returns that pixel point. It then opens the popup, or repositions it if it
 * is already open. Visible and Close simply read and clear IsOpen.
 */
namespace Veldevik.Scripter.Debugger.UI.Wpf.Evaluation.CodeCompletion
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using Veldevik.Common.Wpf;
    using AC = Veldevik.Common;

    [DesignTimeVisible(false)]
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [ToolboxItem(false)]
    public class CodeCompletionPopupBase : Popup
    {
        public CodeCompletionPopupBase()
        {
            this.StaysOpen = false;
        }

        public bool Visible
        {
            get
            {
                return this.IsOpen;
            }
        }

        public void Close()
        {
            this.IsOpen = false;
        }

        public void Show(Control ownerControl, Point position)
        {
            // We need to show popup immediately in the requested point,
            // so we can't just place it outside of control.
            // This is why we compute its position manually.
            Point pixelPosition = DeviceTransformUtility.TransformToDevice(position, ownerControl);

            this.PlacementTarget = ownerControl;
            this.Placement = PlacementMode.Custom;
            // The callback ignores popup and target sizes and offers one placement with no primary
            // axis. Each Show replaces the callback, so the popup always uses the latest point.
            this.CustomPopupPlacementCallback = (popupSize, targetSize, offset) =>
                    {
                        CustomPopupPlacement[] result = new CustomPopupPlacement[]
                        {
                            new CustomPopupPlacement(pixelPosition, PopupPrimaryAxis.None)
                        };

                        return result;
                    };

            // Opening applies the placement callback. Setting IsOpen to true again on an open
            // popup would not move it, so that case needs an explicit update.
            if (!this.IsOpen)
            {
                this.IsOpen = true;
            }
            else
            {
                this.UpdatePositionWhenOpen();
            }
        }

        /// <summary>
        /// Looked up once per instance and reused on every later reposition.
        /// </summary>
        private System.Reflection.MethodInfo updatePositionMethodInfo;

        private void UpdatePositionWhenOpen()
        {
            if (this.updatePositionMethodInfo == null)
            {
                // Finds Popup's non-public instance method by name through reflection and invokes
                // it with no arguments to recompute the position.
                this.updatePositionMethodInfo = typeof(Popup).GetMethod(
                    "UpdatePosition", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            }

            this.updatePositionMethodInfo.Invoke(this, null);
        }
    }
}

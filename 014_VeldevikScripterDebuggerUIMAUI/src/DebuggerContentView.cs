using Veldevik.Drawing;
using MitaVo;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;

#pragma warning disable IDE0130 // Namespace does not match folder structure

namespace Veldevik.Scripter.Debugger.UI.MAUI
{
    /// <summary>
    /// Represents the <see cref="IDebugger"/> content control.
    /// </summary>
    public class DebuggerContentView : ControlView
    {
        /// <summary>
        /// Gets the page containig this control.
        /// </summary>
        /// <value>The page.</value>
        public Page ParentPage
        {
            // Resolved on each read, so the result follows wherever the control currently sits in
            // the visual tree.
            get
            {
                return MauiUtils.GetPage(this);
            }
        }

        /// <inheritdoc/>
        public override void RaiseSystemColorsChanged()
        {
            // Adds nothing to the base behaviour; derived views can override it to react to system
            // color changes.
            base.RaiseSystemColorsChanged();
        }
    }
}

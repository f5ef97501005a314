/*
 * Design-time helpers for re-parenting controls from the outline. CanParent asks the target's
 * ParentControlDesigner whether it accepts the child. MoveControlToParent moves the control inside
 * one designer transaction. It raises component-change notifications on the Controls property of
 * both the old and the new parent around the move, then re-applies the selection if the moved
 * control was the primary one.
 */
using Veldevik.Common;
using System;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Veldevik.FormDesigner.WinForms.Outline
{
    internal static class ParentControlDesignerHelper
    {
        public static bool CanParent(IDesignerHost host, Control child, Control parent)
        {
            // A parent without a ParentControlDesigner, such as a plain control, yields false
            // rather than throwing.
            return (host.GetDesigner(parent) as ParentControlDesigner)?.CanParent(child) ?? false;
        }

        public static void MoveControlToParent(IServiceProvider serviceProvider, Control controlToMove, Control newParent, int newIndex)
        {
            var host = serviceProvider.Resolve<IDesignerHost>();
            // The transaction groups the change notifications and the move into one undoable step.
            // If an exception leaves it uncommitted, disposing it cancels the transaction.
            using (var tran = host.CreateTransaction("Move component to new parent"))
            {
                var changeService = serviceProvider.Resolve<IComponentChangeService>();
                var oldParent = controlToMove.Parent;
                // Changing must be raised on both affected parents before any mutation and Changed
                // after it. Otherwise undo and serialization would miss the before-state of either
                // Controls collection.
                changeService.OnComponentChanging(newParent, System.ComponentModel.TypeDescriptor.GetProperties(newParent)["Controls"]);
                if (oldParent != null && oldParent != newParent)
                {
                    changeService.OnComponentChanging(oldParent, System.ComponentModel.TypeDescriptor.GetProperties(oldParent)["Controls"]);
                }

                // Adding to another parent's Controls collection also takes the control out of its
                // old parent. When the parent is unchanged, the control is only reordered.
                if (newParent != controlToMove.Parent)
                {
                    newParent.Controls.Add(controlToMove);
                }

                // This runs even without a parent change, so a move within the same parent just
                // changes the child index.
                newParent.Controls.SetChildIndex(controlToMove, newIndex);
                changeService.OnComponentChanged(
                    newParent, System.ComponentModel.TypeDescriptor.GetProperties(newParent)["Controls"], null, null);
                if (oldParent != null && oldParent != newParent)
                {
                    changeService.OnComponentChanged(
                        oldParent, System.ComponentModel.TypeDescriptor.GetProperties(oldParent)["Controls"], null, null);
                }

                tran.Commit();
            }
            var formDesignerControl = serviceProvider.Resolve<IFormDesignerControl>();
            if (formDesignerControl.PrimarySelection == controlToMove)
            {
                // Clearing and then reassigning the selection makes it be set anew after the move
                // rather than being seen as unchanged.
                formDesignerControl.SelectedComponents = null;
                formDesignerControl.SelectedComponents = new Control[] { controlToMove };
            }
        }
    }
}

/*
 * Helpers for reparenting controls on a design surface. CanParent asks the parent's designer
 * whether it accepts a given child. MoveControlToParent runs the move inside one designer
 * transaction and wraps it in component change notifications, so it can be undone as one step.
 * When the moved control was the primary selection, it then selects the control again.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms.Design;
using Veldevik.Common;

namespace Veldevik.FormDesigner.WinForms.Outline
{
    internal static class ParentControlDesignerHelper
    {
        public static bool CanParent(IDesignerHost host, global::System.Windows.Forms.Control child, global::System.Windows.Forms.Control parent)
        {
            // Returns false when the parent has no designer, or when its designer is not a
            // ParentControlDesigner.
            return (host.GetDesigner(parent) as ParentControlDesigner)?.CanParent(child) ?? false;
        }

        public static void MoveControlToParent(
            IServiceProvider serviceProvider,
            global::System.Windows.Forms.Control controlToMove,
            global::System.Windows.Forms.Control newParent,
            int newIndex)
        {
            // If anything throws before Commit, disposing the uncommitted transaction cancels it.
            using(DesignerTransaction transaction = serviceProvider.Resolve<IDesignerHost>().CreateTransaction("Move component to new parent"))
            {
                var changeService = serviceProvider.Resolve<IComponentChangeService>();
                var oldParent = controlToMove.Parent;
                // The Changing notifications for the Controls property must come before the
                // collection is mutated, and the matching Changed notifications after it, so undo
                // and serialization capture both the before and after states.
                changeService.OnComponentChanging(newParent, TypeDescriptor.GetProperties(newParent)["Controls"]);
                // The old parent is notified only when it exists and differs from the new parent;
                // a move within one parent touches a single collection.
                if(oldParent != null && oldParent != newParent)
                {
                    changeService.OnComponentChanging(oldParent, TypeDescriptor.GetProperties(oldParent)["Controls"]);
                }
                // Adding a control to another Controls collection also removes it from its
                // previous parent, so no explicit removal is needed.
                if(newParent != controlToMove.Parent)
                {
                    newParent.Controls.Add(controlToMove);
                }
                // The index is applied even when the parent is unchanged, so the same call also
                // reorders siblings.
                newParent.Controls.SetChildIndex(controlToMove, newIndex);
                changeService.OnComponentChanged(
                    newParent, TypeDescriptor.GetProperties(newParent)["Controls"], null, null);
                if(oldParent != null && oldParent != newParent)
                {
                    changeService.OnComponentChanged(
                        oldParent, TypeDescriptor.GetProperties(oldParent)["Controls"], null, null);
                }
                transaction.Commit();
            }

            var selectionService = serviceProvider.Resolve<IFormDesignerControl>();
            // The selection is cleared and then set to the same control, so it passes through a
            // different value instead of being assigned what it already holds.
            if(selectionService.PrimarySelection == controlToMove)
            {
                selectionService.SelectedComponents = null;
                selectionService.SelectedComponents = new[] { controlToMove };
            }
        }
    }
}

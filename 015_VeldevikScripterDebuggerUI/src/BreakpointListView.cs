/*
 * A list view whose double-click does not toggle an item's checkbox, so double-clicking a row can
 * serve another purpose. Single clicks and keyboard toggles still change the check state.
 */
namespace Veldevik.Scripter.Debugger.UI
{
    using System.ComponentModel;
    using System.Windows.Forms;

    [ToolboxItem(false)]
    public class BreakpointListView : ListView
    {
        bool checkFromDoubleClick;

        protected override void OnItemCheck(ItemCheckEventArgs ice)
        {
            // The flag comes from OnMouseDown and is cleared after one check event, so only the
            // toggle that follows a double-click is undone by keeping the current value.
            if(checkFromDoubleClick)
            {
                ice.NewValue = ice.CurrentValue;
                checkFromDoubleClick = false;
            }
            else
                base.OnItemCheck(ice);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left &&
                e.Clicks > 1)
            {
                this.checkFromDoubleClick = true;
            }
            else
                this.checkFromDoubleClick = false;

            base.OnMouseDown(e);
        }

        /// <summary>
        /// Clearing the flag here keeps a stale double-click flag from swallowing a Space-key
        /// toggle.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            checkFromDoubleClick = false;
            base.OnKeyDown(e);
        }
    }
}

/*
 * Lists every component in the bound designer's container in a drop-down and keeps the designer's
 * selection and the list's selection in step. Setting FormDesignerControl rebuilds the items
 * through UpdateControlList. When the user picks an item, SelectedIndexChanged sets the designer's
 * SelectedComponents to that one component. The updateSelection counter is raised around each
 * selection change the control makes itself, so those changes are not sent back to the designer.
 * Each item is owner-drawn as its site name in bold, followed by its full type name.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// Represents combo box with list of all components in current designer.
    /// </summary>
    [ToolboxItem(false)]
    public class ClassesComboBox : ComboBox
    {
        /// <summary>
        /// Counts nested selection changes made by the control itself; while it is above zero, the
        /// SelectedIndexChanged handler does nothing. A counter rather than a flag keeps nested
        /// calls correct, because an inner decrement leaves it above zero until the outer call
        /// ends.
        /// </summary>
        int updateSelection;
        IFormDesignerControl formDesignerControl;

        /// <summary>
        /// Initializes a new instance of the ClassesComboBox class.
        /// </summary>
        public ClassesComboBox()
        {
            // Owner drawing is what makes the DrawItem handler run. DropDownList rules out typed
            // text, so the selection is always a listed item or none.
            DrawMode = DrawMode.OwnerDrawFixed;
            DropDownStyle = ComboBoxStyle.DropDownList;
            DrawItem += new DrawItemEventHandler(ControlList_DrawItem);
            SelectedIndexChanged += delegate
            {
                if (updateSelection == 0)
                {
                    // If nothing is selected, or the item is not an IComponent, this gives null
                    // and clears the designer's selection.
                    var component = SelectedItem as IComponent;

                    if (FormDesignerControl != null)
                        FormDesignerControl.SelectedComponents = component == null ? null : new IComponent[] { component };
                }
            };
        }

        /// <summary>
        /// Gets or sets a Form designer control that this combo box is bound to.
        /// </summary>
        [DefaultValue(null)]
        public IFormDesignerControl FormDesignerControl
        {
            get { return formDesignerControl; }
            set
            {
                // The list is rebuilt only on a real change. Setting null keeps the old items,
                // since UpdateControlList returns at once when there is no designer.
                if (formDesignerControl != value)
                {
                    formDesignerControl = value;
                    UpdateControlList();
                }
            }
        }

        /// <summary>
        /// Selects specified object.
        /// </summary>
        public void SelectControl(object control)
        {
            // Mutes the handler, so selecting here in answer to a selection made in the designer
            // does not write back to the designer.
            updateSelection++;

            try
            {
                SelectedItem = control;
            }
            finally
            {
                updateSelection--;
            }
        }

        /// <summary>
        /// Updates items in the combobox.
        /// </summary>
        public void UpdateControlList()
        {
            IFormDesignerControl designerControl = FormDesignerControl;

            if (designerControl == null)
                return;

            // Remembered so the same component stays selected after the rebuild if it is still in
            // the container; otherwise the selection is cleared.
            object oldSelectedControl = SelectedItem;

            updateSelection++;

            try
            {
                // BeginUpdate and EndUpdate hold off repainting while the items are replaced.
                // EndUpdate and the decrement sit in finally, so a failing enumeration cannot
                // leave the box frozen or the handler muted.
                BeginUpdate();
                Items.Clear();

                if (designerControl?.DesignerHost?.Container != null)
                {
                    foreach (IComponent component in designerControl.DesignerHost.Container.Components)
                        Items.Add(component);
                }

                SelectedItem = (oldSelectedControl != null) && Items.Contains(oldSelectedControl) ? oldSelectedControl : null;
            }
            finally
            {
                EndUpdate();
                updateSelection--;
            }
        }

        string GetComponentTypeName(IComponent component)
        {
            return component.GetType().FullName;
        }

        string GetComponentName(IComponent component)
        {
            return component.Site.Name;
        }

        string GetItemText(IComponent component)
        {
            string componentName = GetComponentName(component);
            string componentTypeName = GetComponentTypeName(component);

            return componentName + (string.IsNullOrEmpty(componentTypeName) ? string.Empty : " " + componentTypeName);
        }

        void ControlList_DrawItem(object sender, DrawItemEventArgs e)
        {
            var cb = sender as ComboBox;

            if (cb == null)
                return;

            // DrawItem can arrive with an index of -1, for example when the closed box has no
            // selection, so indexes out of range are ignored.
            if (e.Index < 0 || e.Index >= cb.Items.Count)
                return;

            e.DrawBackground();
            bool disabled = (e.State & DrawItemState.Disabled) != 0;
            bool focused = ((e.State & DrawItemState.Focus) != 0) && ((e.State & DrawItemState.NoFocusRect) == 0);
            bool selected = (e.State & DrawItemState.Selected) != 0;
            if (focused)
                e.DrawFocusRectangle();

            var component = cb.Items[e.Index] as IComponent;

            if (component != null)
            {
                Rectangle bounds = new Rectangle(e.Bounds.Left, e.Bounds.Top, e.Bounds.Width, e.Bounds.Height);
                if (e.State == DrawItemState.HotLight)
                {
                    e.Graphics.FillRectangle(SystemBrushes.Highlight, e.Bounds);
                }
                Brush brush;
                if (disabled)
                    brush = Brushes.Gray;
                else if (selected)
                    brush = SystemBrushes.HighlightText;
                else
                    brush = new SolidBrush(cb.ForeColor);

                // Example: a component named button1 of type System.Windows.Forms.Button is drawn
                // as "button1" in bold, then " System.Windows.Forms.Button" in the normal font,
                // starting where the measured width of the bold text ends.
                string componentName = GetComponentName(component);
                string componentTypeName = GetComponentTypeName(component);

                if (!string.IsNullOrEmpty(componentName))
                {
                    Font font = new Font(cb.Font, FontStyle.Bold);

                    e.Graphics.DrawString(componentName, font, brush, bounds);
                    bounds.Offset((int)e.Graphics.MeasureString(componentName, font).Width, 0);
                    font.Dispose();
                }

                if (!string.IsNullOrEmpty(componentTypeName))
                {
                    e.Graphics.DrawString(string.IsNullOrEmpty(componentName) ? componentTypeName : " " + componentTypeName, cb.Font, brush, bounds);
                }

                // Only the SolidBrush made above is disposed; Brushes.Gray and
                // SystemBrushes.HighlightText are shared objects and must stay usable.
                if (!disabled && !selected)
                    brush.Dispose();
            }
        }
    }
}

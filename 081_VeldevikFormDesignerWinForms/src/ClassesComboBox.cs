/*
 * Shows the components of the designer host's container in a drop-down list and keeps its
 * selection in step with the form designer. Each item is owner-drawn as the site name in bold,
 * followed by the full type name. The updateSelection counter is raised while the list changes
 * from code (SelectControl, UpdateControlList), so only changes made in the list itself are
 * forwarded to FormDesignerControl.SelectedComponents. Assigning a different FormDesignerControl
 * rebuilds the item list.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// Supports selection of components.
    /// </summary>
    [ToolboxItem(false)]
    public class ClassesComboBox : ComboBox
    {
        /// <summary>
        /// Nesting counter rather than a flag, so nested programmatic updates stay suppressed until
        /// the outermost one finishes; any nonzero value stops SelectedIndexChanged from
        /// forwarding.
        /// </summary>
        private int updateSelection = 0;
        private IFormDesignerControl formDesignerControl;

        public ClassesComboBox()
        {
            // OwnerDrawFixed routes all item painting through ControlList_DrawItem; DropDownList
            // forbids free text, so SelectedItem is one of Items or null.
            DrawMode = DrawMode.OwnerDrawFixed;
            DropDownStyle = ComboBoxStyle.DropDownList;
            DrawItem += ControlList_DrawItem;
            SelectedIndexChanged += (o, e) =>
            {
                if (updateSelection == 0)
                {
                    var component = SelectedItem as IComponent;
                    if (this.FormDesignerControl != null)
                    {
                        // A null selection clears the designer's selection; otherwise a
                        // one-element array holds the chosen component.
                        this.FormDesignerControl.SelectedComponents = component == null ? null : new IComponent[] { component };
                    }
                }
            };
        }

        public IFormDesignerControl FormDesignerControl
        {
            get
            {
                return formDesignerControl;
            }

            set
            {
                // Re-assigning the same instance skips the rebuild; assigning null stores it but
                // UpdateControlList returns early, leaving the current items in place.
                if (!object.ReferenceEquals(formDesignerControl, value))
                {
                    formDesignerControl = value;
                    UpdateControlList();
                }
            }
        }

        /// <summary>
        /// Called when the selection changes elsewhere; the counter keeps this assignment from
        /// echoing back into the designer.
        /// </summary>
        public void SelectControl(object control)
        {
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

        public void UpdateControlList()
        {
            var formDesigner = this.FormDesignerControl;
            if (formDesigner == null)
            {
                return;
            }

            // Captured before Items.Clear so the selection can be restored once the list is
            // rebuilt.
            var selectedItem = SelectedItem;
            updateSelection++;
            try
            {
                BeginUpdate();
                Items.Clear();
                var container = formDesigner.DesignerHost?.Container;
                if (container != null)
                {
                    foreach (IComponent c in container.Components)
                    {
                        Items.Add(c);
                    }
                }

                // The old selection is restored only if that component is still in the container;
                // a deleted component leaves the list with no selection.
                SelectedItem = selectedItem != null && Items.Contains(selectedItem) ? selectedItem : null;
            }
            finally
            {
                // Both run in finally, so redrawing resumes and the counter is restored even if
                // enumerating the container throws.
                EndUpdate();
                updateSelection--;
            }
        }

        private string GetComponentTypeName(IComponent component)
        {
            return component.GetType().FullName;
        }

        private string GetComponentName(IComponent component)
        {
            // Components taken from a container are sited, so Site is expected to be non-null
            // here.
            return component.Site.Name;
        }

        private string GetItemText(IComponent component)
        {
            string name = GetComponentName(component);
            string type = GetComponentTypeName(component);
            return name + (string.IsNullOrEmpty(type) ? string.Empty : " " + type);
        }

        private void ControlList_DrawItem(object sender, DrawItemEventArgs e)
        {
            var comboBox = sender as ComboBox;

            if (comboBox == null)
            {
                return;
            }

            // Index is -1 when the edit area is drawn with nothing selected; nothing is painted
            // then.
            if (e.Index < 0 || e.Index >= comboBox.Items.Count)
                return;

            e.DrawBackground();

            var disabled = (e.State & DrawItemState.Disabled) != 0;
            var focused = (e.State & DrawItemState.Focus) != 0 && (e.State & DrawItemState.NoFocusRect) == 0;
            var selected = (e.State & DrawItemState.Selected) != 0;

            if (focused)
                e.DrawFocusRectangle();

            var item = comboBox.Items[e.Index];
            var component = item as IComponent;

            if (component != null)
            {
                var itemBounds = new System.Drawing.Rectangle(e.Bounds.Left, e.Bounds.Top, e.Bounds.Width, e.Bounds.Height);

                // Equality, not a flag test, so this fill applies only when HotLight is the sole
                // state bit.
                if (e.State == DrawItemState.HotLight)
                {
                    e.Graphics.FillRectangle(SystemBrushes.Highlight, e.Bounds);
                }

                Brush brush;
                if (disabled)
                {
                    brush = System.Drawing.Brushes.Gray;
                }
                else if (selected)
                {
                    brush = System.Drawing.SystemBrushes.HighlightText;
                }
                else
                {
                    // Stock brushes are shared and must not be disposed, which is why only this
                    // newly created brush is disposed further down.
                    brush = new SolidBrush(comboBox.ForeColor);
                }

                string name = GetComponentName(component);
                string type = GetComponentTypeName(component);

                if (!string.IsNullOrEmpty(name))
                {
                    var nameFont = new Font(comboBox.Font, FontStyle.Bold);
                    e.Graphics.DrawString(name, nameFont, brush, itemBounds);
                    // Shifts the rectangle by the bold name's measured width so the type text
                    // starts after it; a width of 52.7 is truncated to 52 pixels.
                    itemBounds.Offset((int)e.Graphics.MeasureString(name, nameFont).Width, 0);
                    nameFont.Dispose();
                }

                if (!string.IsNullOrEmpty(type))
                {
                    // The leading space separates the type from the name; without a name the type
                    // starts at the left edge.
                    e.Graphics.DrawString(string.IsNullOrEmpty(name) ? type : " " + type, comboBox.Font, brush, itemBounds);
                }

                if (!disabled && !selected)
                {
                    brush.Dispose();
                }
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Veldevik.Common;

namespace Veldevik.FormDesigner.WinForms.Toolbox
{
    /// <summary>
    /// Provides functionality to display toolbox items.
    /// </summary>
    [DesignerCategory("Code")]
    public class ToolboxCategoryItemsListBox : FlickerFreeListBox
    {
        private ToolboxContentControl contentControl;
        private readonly HashSet<ToolboxItem> hiddenItems = new HashSet<ToolboxItem>();
        private TextBox textBoxItem;
        /// <summary>
        /// The 17-pixel left padding gives the text offset used to place the in-place edit box.
        /// </summary>
        private Padding itemPadding = new Padding(17, 2, 2, 2).AutoScale();
        /// <summary>
        /// -1 means no item is hovered. This matches what IndexFromPoint returns when the point is
        /// over no item.
        /// </summary>
        private int hoveredItemIndex = -1;
        private bool leftMouseButtonDown;
        private bool skipSelectedIndexChanged;
        private Dictionary<ToolboxItem, ListBoxItem> itemsLookup = new Dictionary<ToolboxItem, ListBoxItem>();
        private Dictionary<string, ListBoxItem> itemNamesLookup = new Dictionary<string, ListBoxItem>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolboxCategoryItemsListBox"/> class.
        /// </summary>
        /// <param name="contentControl">The <see cref="ToolboxContentControl"/> that holds this list box.</param>
        /// <param name="categoryName">The category name to assign to this list box.</param>
        public ToolboxCategoryItemsListBox(ToolboxContentControl contentControl, string categoryName)
        {
            this.contentControl = contentControl;
            CategoryName = categoryName;
            AutoSize = true;
            DrawMode = DrawMode.OwnerDrawVariable;
            BorderStyle = BorderStyle.None;
            Margin = Padding.Empty;
            BackColor = contentControl.ContentControlSite.Painter.BackgroundColor;
            UpdateItemHeight();
            QueryContinueDrag += ListBox_QueryContinueDrag;
            textBoxItem = new TextBox();
            textBoxItem.TextAlign = HorizontalAlignment.Left;
            textBoxItem.Visible = false;
            textBoxItem.Multiline = false;
            Controls.Add(textBoxItem);
            textBoxItem.KeyDown += TextBoxItem_PreviewKeyDown;
            textBoxItem.LostFocus += TextBoxItem_LostFocus;
        }

        /// <summary>
        /// Gets or sets the category name assigned to this instance.
        /// </summary>
        [DefaultValue(null)]
        public string CategoryName { get; set; }

        /// <summary>
        /// Gets all <see cref="ToolboxItem"/>s displayed in this instance.
        /// </summary>
        public ToolboxItem[] ToolboxItems
        {
            get => Items.OfType<ListBoxItem>().Select(x => x.Item).ToArray();
        }

        /// <summary>
        /// Gets the currently selected <see cref="ListBoxItem"/>.
        /// </summary>
        private ListBoxItem SelectedListBoxItem
        {
            get
            {
                var index = SelectedIndex;
                if (index == -1)
                    return null;
                return (ListBoxItem)Items[index];
            }
        }

        /// <summary>
        /// Retrieves the size of a rectangular area into which a control can be fitted.
        /// </summary>
        /// <param name="proposedSize">The custom-sized area for a control.</param>
        /// <returns></returns>
        public override Size GetPreferredSize(Size proposedSize)
        {
            // The height counts only visible items, matching the zero heights from OnMeasureItem.
            // For example, 10 items with 3 hidden and an ItemHeight of 20 give 7 * 20 = 140.
            return new Size(
                base.GetPreferredSize(proposedSize).Width,
                ToolboxItems.Count(x => !hiddenItems.Contains(x)) * ItemHeight);
        }

        /// <summary>
        /// Sets the specified items <see cref="Visible"/> property to <see langword="true"/> if <see langword="true"/> was passed in <see cref="ToolboxItemWithVisibility.Visible"/> and vice versa.
        /// <see cref="ForceMeasureItems"/> will be called if visibility of any of the given items has changed.
        /// </summary>
        /// <param name="items">The toolbox items and the values of <see cref="Control.Visible"/> property those items will be assigned.</param>
        public void SetItemsVisibility(ToolboxItemWithVisibility[] items)
        {
            bool forceMeasureItems = false;
            foreach (var i in items)
            {
                if (!forceMeasureItems)
                    forceMeasureItems = hiddenItems.Contains(i.Item) == i.Visible;
                if (i.Visible is true)
                    hiddenItems.Remove(i.Item);
                else
                    hiddenItems.Add(i.Item);
            }

            if (forceMeasureItems)
                ForceMeasureItems();
        }

        /// <summary>
        /// Adds the specified <see cref="ToolboxItem"/> to <see cref="Items"/>.
        /// </summary>
        /// <param name="item"></param>
        public void AddItem(ToolboxItem item)
        {
            var listBoxItem = CreateListBoxItem(item);
            Items.Add(listBoxItem);
            itemsLookup[item] = listBoxItem;
            // Items are keyed by display name, so a second item with the same name replaces the
            // first in the name lookup. Both items stay in Items.
            itemNamesLookup[item.DisplayName] = listBoxItem;
        }

        /// <summary>
        /// Inserts the item <see cref="ToolboxItem"/> into the <see cref="Items"/> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index where the item should be inserted.</param>
        /// <param name="item">The item to insert.</param>
        public void InsertItem(int index, ToolboxItem item)
        {
            var listBoxItem = CreateListBoxItem(item);
            Items.Insert(index, listBoxItem);
            itemsLookup[item] = listBoxItem;
            itemNamesLookup[item.DisplayName] = listBoxItem;
        }

        /// <summary>
        /// Clears all the items in this instance.
        /// </summary>
        public void ClearItems()
        {
            Items.Clear();
            itemsLookup.Clear();
            itemNamesLookup.Clear();
        }

        /// <inheritdoc cref="ListBoxItem.Item "/>
        public bool DoesItemExist(ToolboxItem item)
        {
            return GetListBoxItem(item) is not null;
        }

        /// <inheritdoc cref="ToolboxItem.DisplayName"/>
        public bool DoesItemExist(string itemName)
        {
            return GetListBoxItem(itemName) is not null;
        }

        /// <summary>
        /// Removes the specified <see cref="ToolboxItem"/> from this instance without deleting file on disk on which tool item is based.
        /// </summary>
        /// <param name="item"></param>
        public void RemoveItem(ToolboxItem item)
        {
            Items.Remove(GetListBoxItem(item));
            itemsLookup.Remove(item);
            // Both the ListBoxItem found by the lookup and the lookup entries are removed. A null
            // DisplayName is skipped because it cannot be a dictionary key.
            if (item.DisplayName is not null)
                itemNamesLookup.Remove(item.DisplayName);
        }

        /// <summary>
        /// Selects the specified <see cref="ToolboxItem"/>.
        /// </summary>
        /// <param name="item"></param>
        public void SelectItem(ToolboxItem item)
        {
            // The flag makes OnSelectedIndexChanged skip one notification, so selecting from
            // outside is not reported back to contentControl as a user selection. If the index
            // does not actually change, no event is raised and the flag stays set until the next
            // change.
            skipSelectedIndexChanged = true;
            if (item is null)
                SelectedIndex = -1;
            else
                SelectedItem = GetListBoxItem(item);
        }

        /// <summary>
        /// Puts the control into edit mode.
        /// </summary>
        public void BeginEdit()
        {
            if (contentControl.SelectedItem is not null)
            {
                var itemBounds = GetItemRectangle(SelectedIndex);
                var itemTextLeftOffset = itemPadding.Left;
                textBoxItem.Location = new Point(itemBounds.X + itemTextLeftOffset, itemBounds.Y);
                // The edit box starts after the item's left padding and is made narrower by the
                // category image width, with a minimum width of 0.
                textBoxItem.Width = Math.Max(0, Width - contentControl.ContentControlSite.Painter.CategoryImageWidth);
                textBoxItem.Text = contentControl.SelectedItem.DisplayName;
                textBoxItem.SelectAll();
                textBoxItem.Visible = true;
                textBoxItem.Focus();
            }
        }

        /// <summary>
        /// Ends editing and applies <see cref="ToolboxItem.DisplayName"/>.
        /// </summary>
        public void EndEdit()
        {
            var toolItem = contentControl.SelectedItem;
            if (toolItem is not null)
            {
                // When the name is unchanged, the method returns early and the text box stays
                // visible and keeps focus.
                if (toolItem.DisplayName == textBoxItem.Text)
                    return;
                // The dictionary entry is removed before DisplayName is changed and added again
                // afterwards. This keeps the entry findable if ToolboxItem equality or hashing
                // depends on the name.
                if (itemsLookup.TryGetValue(toolItem, out var listBoxItem))
                    itemsLookup.Remove(toolItem);
                var oldKey = toolItem.DisplayName;
                toolItem.DisplayName = textBoxItem.Text;
                itemsLookup.Add(toolItem, listBoxItem);
                // Moves the name entry from the old name to the new one, so DoesItemExist(string)
                // and GetListBoxItem(string) follow the rename.
                itemNamesLookup.ChangeKey(oldKey, toolItem.DisplayName);
            }

            // This is reached only when the name has changed or nothing is selected.
            textBoxItem.Visible = false;
            Focus();
        }

        /// <summary>
        /// Cancels the editing mode.
        /// </summary>
        public void CancelEdit()
        {
            textBoxItem.Visible = false;
            Focus();
        }

        /// <summary>
        /// Measures the height and width of an element prior to ownerdrawing the list box.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMeasureItem(MeasureItemEventArgs e)
        {
            // Hidden items stay in Items but are measured at zero height, so they take no space
            // and keep their index; OnDrawItem also skips them.
            e.ItemHeight = hiddenItems.Contains(((ListBoxItem)Items[e.Index]).Item) ? 0 : ItemHeight;
        }

        /// <inheritdoc/>
        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            // Item height depends on the font, so it is measured again whenever the font changes.
            UpdateItemHeight();
        }

        /// <summary>
        /// Creates <see cref="ListBoxItem"/> instance.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected virtual ListBoxItem CreateListBoxItem(ToolboxItem item)
        {
            return new ListBoxItem
            {
                Item = item,
            };
        }

        /// <summary>
        /// Draws an item in a list box.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            if (e.Index == -1)
                return;
            var item = ((ListBoxItem)Items[e.Index]).Item;
            if (hiddenItems.Contains(item))
                return;
            var state = GetPaintState(e);

            contentControl.ContentControlSite.Painter.PaintToolboxItem(new ToolboxItemPaintData
            {
                Bounds = e.Bounds,
                CategoryName = CategoryName,
                Font = Font,
                Graphics = e.Graphics,
                Item = item,
                IsSelected = ReferenceEquals(contentControl.SelectedItem, item),
                State = state,
                Image = item.Bitmap,
            });
        }

        /// <inheritdoc cref="Control.OnKeyDown(KeyEventArgs)"/>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // Return places the selected item on the form, the same as a double click.
            if (e.KeyCode == Keys.Return && contentControl.SelectedItem is not null)
            {
                contentControl.ContentControlSite.PlaceItemAtDefaultLocation(contentControl.SelectedItem);
            }
        }

        /// <inheritdoc cref="Control.OnMouseDown(MouseEventArgs)"/>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;

            SelectItemAtPoint(new Point(e.X, e.Y));

            if (contentControl.SelectedItem is null)
                return;
            // A double click places the item at once. A single press only arms a drag, and the
            // drag starts on the next mouse move while the button is still down.
            if (e.Clicks is 2)
                contentControl.ContentControlSite.PlaceItemAtDefaultLocation(contentControl.SelectedItem);
            else if (e.Clicks < 2)
            {
                leftMouseButtonDown = true;
                // Capturing the mouse means the following move and release reach this control even
                // if the pointer leaves it.
                Capture = true;
                // Other drag && drop data starts from OnMouseMove;
            }
        }

        /// <inheritdoc cref="Control.OnMouseLeave(EventArgs)"/>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);

            if (hoveredItemIndex > -1)
            {
                hoveredItemIndex = -1;
                Invalidate();
            }
        }

        /// <inheritdoc cref="Control.OnMouseMove(MouseEventArgs)"/>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (leftMouseButtonDown && contentControl.SelectedItem is not null)
            {
                // Capture is released and the flag cleared before DoDragDrop, which runs a modal
                // loop. A drag therefore starts only once per press.
                Capture = false;
                leftMouseButtonDown = false;
                StartDragAndDrop();
            }
            else
            {
                var hoveredIndex = IndexFromPoint(e.Location);
                if (hoveredIndex != hoveredItemIndex)
                {
                    hoveredItemIndex = hoveredIndex;
                    Invalidate();
                }
            }
        }

        /// <inheritdoc cref="Control.OnMouseUp(MouseEventArgs)"/>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;
            Capture = false;
            leftMouseButtonDown = false;
        }

        /// <summary>
        /// Raises the <see cref="ListBox.SelectedIndexChanged"/> event.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            OnSelectedIndexChanged();
        }

        private void TextBoxItem_LostFocus(object sender, EventArgs e)
        {
            // Losing focus cancels the edit, so a rename is applied only with Return.
            CancelEdit();
        }

        private void TextBoxItem_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData is Keys.Return)
            {
                EndEdit();
                e.Handled = true;
                // Suppressing the key press stops the single-line box from beeping and keeps the
                // key from reaching other handlers.
                e.SuppressKeyPress = true;
            }
            else if (e.KeyData is Keys.Escape)
            {
                CancelEdit();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        private void ForceMeasureItems()
        {
            var items = Items.Cast<ListBoxItem>().ToArray();
            // Owner-draw-variable list boxes measure each item only when it is added, so clearing
            // and re-adding every item is what makes OnMeasureItem run again after the hidden set
            // changes.
            Items.Clear();
            Items.AddRange(items);
        }

        private void UpdateItemHeight()
        {
            ItemHeight = contentControl.ContentControlSite.Painter.GetItemHeight(new ToolboxItemPaintData
            {
                Font = Font,
            });
        }

        private void ListBox_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // This runs as the drop is about to happen, before the designer adds the component, so
            // the warning is shown while the drop takes place.
            if (e.Action is DragAction.Drop)
            {
                ShowMessageIfDroppingOnLocalizedForm();
            }
        }

        private void ShowMessageIfDroppingOnLocalizedForm()
        {
            var designerControl = ((ToolboxControl)contentControl.ContentControlSite.ToolboxControl).FormDesignerControl;
            if (designerControl is not null)
            {
                var root = designerControl.DesignerHost.RootComponent;
                // The form's Language extender is found by the type name of each extender
                // provider. Its GetLanguage method is then called through reflection, because it
                // is reached only through the general IExtenderListService interface.
                var extenderProviders = designerControl.DesignerHost.Resolve<IExtenderListService>().GetExtenderProviders();
                foreach (var extenderProvider in extenderProviders)
                {
                    var type = extenderProvider.GetType();

                    if (type.Name.Contains("LanguageExtenders"))
                    {
                        if (extenderProvider.CanExtend(root))
                        {
                            var method = type.GetMethod("GetLanguage");

                            if (method is not null)
                            {
                                var result = (System.Globalization.CultureInfo)method.Invoke(extenderProvider, new object[] { root });

                                // CultureInfo has no equality operator, so != compares references.
                                // Any culture object other than the InvariantCulture instance
                                // counts as localization mode.
                                if (result != System.Globalization.CultureInfo.InvariantCulture)
                                {
                                    // BeginInvoke shows the message after the drag-and-drop call
                                    // has returned, not inside the drag loop.
                                    BeginInvoke(new Action(() => MessageBoxHandler.Show(
                                        "Components cannot be added in localization mode. Select (Default) in the Language property to return to the default form and add components.",
                                        "Form Designer")));
                                }

                                // Only the first matching Language extender that has a GetLanguage
                                // method is checked.
                                break;
                            }
                        }
                    }
                }
            }
        }

        private ListBoxItem GetListBoxItem(ToolboxItem item)
        {
            if (itemsLookup.TryGetValue(item, out var result))
                return result;
            return null;
        }

        private ListBoxItem GetListBoxItem(string itemName)
        {
            if (itemNamesLookup.TryGetValue(itemName, out var result))
                return result;
            return null;
        }

        private ToolboxItemPaintState GetPaintState(DrawItemEventArgs e)
        {
            if (e.Index > -1)
            {
                if ((e.State & DrawItemState.Selected) != 0)
                    return ToolboxItemPaintState.Pressed;
                if (e.Index == hoveredItemIndex)
                    return ToolboxItemPaintState.Hovered;
            }

            return ToolboxItemPaintState.Normal;
        }

        private void OnSelectedIndexChanged()
        {
            // Clears the one-shot flag set by SelectItem, so only the first change after it is
            // ignored.
            if (skipSelectedIndexChanged)
            {
                skipSelectedIndexChanged = false;
                return;
            }

            var listBoxItem = SelectedListBoxItem;
            if (listBoxItem is null)
                return;
            contentControl.SetSelectedItem(CategoryName, listBoxItem.Item);
        }

        private void SelectItemAtPoint(Point point)
        {
            var index = SelectedIndex;
            if (index == -1)
                return;
            var itemBounds = GetItemRectangle(index);
            // The SelectedIndexChanged event can fire here as well as in the explicit call below,
            // so contentControl may be told about the same selection twice. The method does
            // nothing while no item is selected.
            SelectedIndex = IndexFromPoint(point);
            OnSelectedIndexChanged();
            Invalidate();
        }

        private void StartDragAndDrop()
        {
            var dataObject = contentControl.ContentControlSite.SerializeItemForDragAndDrop(contentControl.SelectedItem);
            try
            {
                // A null serialization result means no drag is started. Any exception thrown
                // during the drag is shown as an error message instead of being passed on.
                if (dataObject is not null)
                    DoDragDrop(dataObject, DragDropEffects.Copy);
            }
            catch (Exception ex)
            {
                MessageBoxHandler.Show(ex.Message, "Toolbox drag and drop error.", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Describes a <see cref="ToolboxItem"/> and <see cref="Control.Visible"/> property it will be assigned.
        /// </summary>
        public class ToolboxItemWithVisibility
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ToolboxItemWithVisibility"/> class.
            /// </summary>
            /// <param name="item">The <see cref="ToolboxItem"/>.</param>
            /// <param name="visible">Value which will be assigned to <see cref="Control.Visible"/> property of the <see cref="ToolboxItem"/>.</param>
            public ToolboxItemWithVisibility(ToolboxItem item, bool visible)
            {
                Item = item;
                Visible = visible;
            }

            /// <summary>
            /// Gets toolbox item.
            /// </summary>
            public ToolboxItem Item { get; }

            /// <summary>
            /// Gets value indicating if <see cref="Control.Visible"/> property of the <see cref="Item"/> should be set to <see langword="true"/> or <see langword="false"/>.
            /// </summary>
            public bool Visible { get; }
        }

        /// <summary>
        /// Provides a <see cref="ToolboxItem"/> wrapper for displaying in the <see cref="ToolboxCategoryItemsListBox"/>.
        /// </summary>
        public class ListBoxItem
        {
            /// <summary>
            /// Gets or sets the <see cref="ToolboxItem"/> associated with this instance.
            /// </summary>
            public ToolboxItem Item { get; set; }

            /// <inheritdoc/>
            public override string ToString()
            {
                return Item.DisplayName;
            }
        }
    }
}

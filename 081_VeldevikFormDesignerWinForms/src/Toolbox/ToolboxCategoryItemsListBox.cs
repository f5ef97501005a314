using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using Veldevik.Common;

namespace Veldevik.FormDesigner.WinForms.Toolbox
{
    /// <summary>
    /// This control is Visual Studio-like toolbox category items list box using
    /// <see cref="ToolboxItem"/>.
    /// </summary>
    [DesignerCategory("Code")]
    public class ToolboxCategoryItemsListBox : FlickerFreeListBox
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ToolboxCategoryItemsListBox"/> class.
        /// </summary>
        /// <param name="contentControl">Content control.</param>
        /// <param name="categoryName">Name of the category.</param>
        public ToolboxCategoryItemsListBox(
            ToolboxContentControl contentControl,
            string categoryName)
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
        /// Name of this category.
        /// </summary>
        public string CategoryName { get; set; }

        /// <summary>
        /// Gets all items in this list box.
        /// </summary>
        public ToolboxItem[] ToolboxItems =>
            Items
            .OfType<ListBoxItem>()
            .Select(x => x.Item)
            .ToArray();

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

        /// <inheritdoc/>
        public override Size GetPreferredSize(Size proposedSize)
        {
            var width = base.GetPreferredSize(proposedSize).Width;
            // Height counts only visible items, each at ItemHeight. For example, 10 items with 3
            // hidden and an ItemHeight of 20 give a preferred height of 140.
            var count = ToolboxItems.Where(x => hiddenItems.Contains(
                x) == false).Count();
            var result = new Size(width, count * ItemHeight);
            return result;
        }

        /// <summary>
        /// Updates visibility of items.
        /// </summary>
        /// <param name="items">Items to modify.</param>
        public void SetItemsVisibility(ToolboxItemWithVisibility[] items)
        {
            var forceMesaure = false;

            foreach (var item in items)
            {
                // Once one item has changed, the flag stays true, so later unchanged items cannot
                // reset it.
                if (!forceMesaure)
                    forceMesaure = hiddenItems.Contains(item.Item) == item.Visible;

                if (item.Visible)
                    hiddenItems.Remove(item.Item);
                else
                    hiddenItems.Add(item.Item);
            }

            // Only a change in the hidden set triggers a rebuild. An item counts as a change when
            // it is currently hidden but should now be visible, or the reverse. Variable-height
            // list boxes measure items only when they are added, so an unchanged set is left alone
            // to avoid the rebuild.
            if (forceMesaure)
                ForceMeasureItems();
        }

        /// <summary>
        /// Adds an item to the list box.
        /// </summary>
        /// <param name="item">Item to add.</param>
        public void AddItem(ToolboxItem item)
        {
            var newItem = CreateListBoxItem(item);
            Items.Add(newItem);
            itemsLookup[item] = newItem;
            // The last item added under a display name wins when names repeat, and the earlier
            // entry becomes unreachable by name.
            itemNamesLookup[item.DisplayName] = newItem;
        }

        /// <summary>
        /// Adds an item to the list box.
        /// </summary>
        /// <param name="index">Index to use.</param>
        /// <param name="item">Item to add.</param>
        public void InsertItem(int index, ToolboxItem item)
        {
            var newItem = CreateListBoxItem(item);
            Items.Insert(index, newItem);
            itemsLookup[item] = newItem;
            itemNamesLookup[item.DisplayName] = newItem;
        }

        /// <summary>
        /// Removes all items from the list box.
        /// </summary>
        public void ClearItems()
        {
            Items.Clear();
            itemsLookup.Clear();
            itemNamesLookup.Clear();
        }

        /// <summary>
        /// Checks if the item with the specified name exists in the list box.
        /// </summary>
        /// <param name="item">Item to check for existence.</param>
        /// <returns><see langword="True"/> if the item exists in the list box, <see
        /// langword="false"/> otherwise.</returns>
        public bool DoesItemExist(ToolboxItem item)
        {
            return GetListBoxItem(item) != null;
        }

        /// <summary>
        /// Checks if the item with the specified name exists in the list box.
        /// </summary>
        /// <param name="itemName">Name of an item to check its existence.</param>
        /// <returns><see langword="True"/> if the item exists in the list box, <see
        /// langword="false"/> otherwise.</returns>
        public bool DoesItemExist(string itemName)
        {
            return GetListBoxItem(itemName) != null;
        }

        /// <summary>
        /// Removes an item from the list box.
        /// </summary>
        /// <param name="item">Item to remove.</param>
        public void RemoveItem(ToolboxItem item)
        {
            // The name lookup is updated too, so DoesItemExist(string) no longer finds a removed
            // item by its name. A null DisplayName cannot be a dictionary key and is skipped.
            Items.Remove(GetListBoxItem(item));
            itemsLookup.Remove(item);
            if (item.DisplayName != null)
                itemNamesLookup.Remove(item.DisplayName);
        }

        /// <summary>
        /// Selects the specified item in the list box.
        /// </summary>
        /// <param name="item">Item to selec. Can be <see langword="null"/>.</param>
        public void SelectItem(ToolboxItem item)
        {
            // This flag suppresses exactly one later OnSelectedIndexChanged call, so a
            // programmatic selection is not reported back to the content control. It stays set if
            // assigning the index raises no change event, for example when the same item is
            // selected again. In that case the next user selection is swallowed.
            skipSelectedIndexChanged = true;

            if (item == null)
            {
                SelectedIndex = -1;
                return;
            }

            SelectedItem = GetListBoxItem(item);
        }

        /// <summary>
        /// Shows text box for editing item text.
        /// </summary>
        public void BeginEdit()
        {
            if (contentControl.SelectedItem != null)
            {
                var itemRect = GetItemRectangle(SelectedIndex);
                var imageLeft = itemPadding.Left;
                textBoxItem.Location = new Point(itemRect.X + imageLeft, itemRect.Y);
                // The editor spans the list width minus the painter's image width, and the result
                // is clamped so that a narrow list never gives a negative width.
                textBoxItem.Width = Math.Max(0, Width -
                    contentControl.ContentControlSite.Painter.CategoryImageWidth);
                textBoxItem.Text = contentControl.SelectedItem.DisplayName;
                textBoxItem.SelectAll();
                textBoxItem.Visible = true;
                textBoxItem.Focus();
            }
        }

        /// <summary>
        /// Accepts the changes made while editing.
        /// </summary>
        public void EndEdit()
        {
            var selectedItem = contentControl.SelectedItem;

            if (selectedItem != null)
            {
                // When the name is unchanged, this returns early and the text box stays visible.
                // It is then hidden through LostFocus or Escape, which go to CancelEdit.
                if (selectedItem.DisplayName == textBoxItem.Text)
                    return;

                // The entry is re-keyed around the DisplayName change. If ToolboxItem hashes or
                // compares by its name, changing the name while the entry is still stored would
                // strand it.
                if (itemsLookup.TryGetValue(selectedItem, out var item))
                    itemsLookup.Remove(selectedItem);

                string oldDisplayName = selectedItem.DisplayName;
                selectedItem.DisplayName = textBoxItem.Text;
                // Add throws if the item is still present in the dictionary. If the item was not
                // found above, the value stored here is null.
                itemsLookup.Add(selectedItem, item);

                // The name lookup must follow the rename. Otherwise DoesItemExist(string) would
                // keep matching the old name and miss the new one.
                itemNamesLookup.ChangeKey(oldDisplayName, selectedItem.DisplayName);
            }

            textBoxItem.Visible = false;
            Focus();
        }

        /// <summary>
        /// Cancels the changes made while editing.
        /// </summary>
        public void CancelEdit()
        {
            textBoxItem.Visible = false;
            Focus();
        }

        /// <inheritdoc/>
        protected override void OnMeasureItem(MeasureItemEventArgs e)
        {
            // Hidden items stay in Items but are measured at zero height, so indexes keep matching
            // the full item list while the hidden entries take no space.
            e.ItemHeight = (hiddenItems.Contains(((ListBoxItem)Items[e.Index]).Item)) ? 0 : ItemHeight;
        }

        /// <inheritdoc/>
        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            UpdateItemHeight();
        }

        /// <summary>
        /// Creates a list box item the specified toolbox item.
        /// </summary>
        /// <param name="item">Toolbox item to create list box item from.</param>
        protected virtual ListBoxItem CreateListBoxItem(ToolboxItem item)
        {
            return new ListBoxItem
            {
                Item = item
            };
        }

        /// <inheritdoc/>
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            if (e.Index == -1)
                return;

            var item = ((ListBoxItem)Items[e.Index]).Item;
            if (hiddenItems.Contains(item))
                return;

            contentControl.ContentControlSite.Painter.PaintToolboxItem(
                new ToolboxItemPaintData
                {
                    Bounds = e.Bounds,
                    CategoryName = CategoryName,
                    Font = Font,
                    Graphics = e.Graphics,
                    Item = item,
                    IsSelected = contentControl.SelectedItem == item,
                    State = GetPaintState(e),
                    Image = item.Bitmap
                });
        }

        /// <inheritdoc/>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            var key = e.KeyCode;

            if (key == Keys.Return)
            {
                if (contentControl.SelectedItem != null)
                    contentControl.ContentControlSite.PlaceItemAtDefaultLocation(contentControl.SelectedItem);
            }
        }

        /// <inheritdoc/>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;

            SelectItemAtPoint(new Point(e.X, e.Y));

            if (contentControl.SelectedItem == null)
                return;

            // A double click places the item directly and does not arm a drag. Clicks of 3 or more
            // do neither.
            if (e.Clicks == 2)
            {
                /* A double click means we want to place the item using its default size */
                contentControl.ContentControlSite.PlaceItemAtDefaultLocation(contentControl.SelectedItem);
            }
            else if (e.Clicks < 2)
            {
                // A single press only arms dragging. The drag starts on the next mouse move, and
                // mouse capture keeps that move coming to this control even outside its bounds.
                leftMouseButtonDown = true;
                Capture = true;
            }
        }

        /// <inheritdoc/>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);

            if (hoveredItemIndex > -1)
            {
                hoveredItemIndex = -1;
                Invalidate();
            }
        }

        /// <inheritdoc/>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (leftMouseButtonDown && (contentControl.SelectedItem != null))
            {
                // Capture is released before DoDragDrop because the drag loop takes over mouse
                // input until the drop ends.
                Capture = false;
                leftMouseButtonDown = false;
                StartDragAndDrop();
            }
            else
            {
                // IndexFromPoint returns -1 when the pointer is over no item, which matches the
                // value used for "no hover".
                var index = IndexFromPoint(e.Location);

                if (index != hoveredItemIndex)
                {
                    hoveredItemIndex = index;
                    Invalidate();
                }
            }
        }

        /// <inheritdoc/>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;

            Capture = false;
            leftMouseButtonDown = false;
        }

        /// <inheritdoc/>
        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            OnSelectedIndexChanged();
        }

        private void TextBoxItem_LostFocus(object sender, EventArgs e)
        {
            // Losing focus discards the edit. EndEdit and CancelEdit also call Focus on the list,
            // which moves focus away from the text box again.
            CancelEdit();
        }

        private void TextBoxItem_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handled and SuppressKeyPress stop the single-line text box from beeping or passing
            // Return or Escape on further.
            if (e.KeyData == Keys.Return)
            {
                EndEdit();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
            else if (e.KeyData == Keys.Escape)
            {
                CancelEdit();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        private void ForceMeasureItems()
        {
            // OwnerDrawVariable list boxes call OnMeasureItem only when items are added, so
            // clearing and re-adding every item is what makes new hidden heights take effect.
            // Items are copied to an array first because Clear empties the collection being read.
            var items = Items.Cast<ListBoxItem>().ToArray();
            Items.Clear();
            Items.AddRange(items);
        }

        private void UpdateItemHeight()
        {
            // The height comes from the painter for the current font, so this runs again whenever
            // the font changes.
            ItemHeight = contentControl.ContentControlSite.Painter.GetItemHeight(
                new ToolboxItemPaintData
                {
                    Font = Font
                });
        }

        private void ListBox_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // This control is the drag source, so it reacts at the moment of dropping. It cannot
            // see the target, and it checks the designer's root form instead.
            if (e.Action == DragAction.Drop)
                ShowMessageIfDroppginOnLocalizedForm();
        }

        private void ShowMessageIfDroppginOnLocalizedForm()
        {
            var tb = (ToolboxControl)contentControl.ContentControlSite.ToolboxControl;
            var host = tb.FormDesignerControl;
            if (host != null)
            {
                var rootComponent = host.DesignerHost.RootComponent;
                var exlist = host.DesignerHost.Resolve<IExtenderListService>();
                foreach (var extenderProvider in exlist.GetExtenderProviders())
                {
                    var providerType = extenderProvider.GetType();
                    // The localization provider is found by type name and called by reflection.
                    // The check stops at the first such provider that can extend the root and has
                    // a GetLanguage method.
                    if (providerType.Name.Contains("LanguageExtenders"))
                    if (extenderProvider.CanExtend(rootComponent))
                    {
                        var method = providerType.GetMethod("GetLanguage");
                        if (method != null)
                        {
                            var currentLabguage = (System.Globalization.CultureInfo)method.Invoke(
                                extenderProvider, new object[] { rootComponent });
                            // This is a reference comparison against CultureInfo.InvariantCulture.
                            // It is true only when GetLanguage returns that same instance, so any
                            // other culture object shows the message.
                            if (currentLabguage != System.Globalization.CultureInfo.InvariantCulture)
                            {
                                // The message is posted rather than shown at once, so that the
                                // modal box does not open inside the drag loop's QueryContinueDrag
                                // callback.
                                BeginInvoke(new Action(() =>
                                {
                                    MessageBoxHandler.Show(
                                        "Components cannot be added in localization mode. " +
                                        "Select (Default) in the Language property " +
                                        "to return to the default form and add components.",
                                        "Form Designer");
                                }));
                            }

                            break; // only one provider is expected, so can stop
                        }
                    }
                }
            }
        }

        private ListBoxItem GetListBoxItem(ToolboxItem item)
        {
            if (!itemsLookup.TryGetValue(item, out var val))
                return null;

            return val;
        }

        private ListBoxItem GetListBoxItem(string itemName)
        {
            if (!itemNamesLookup.TryGetValue(itemName, out var val))
                return null;

            return val;
        }

        private ToolboxItemPaintState GetPaintState(DrawItemEventArgs e)
        {
            if (e.Index > -1)
            {
                // Selected takes precedence over hover, so a hovered selected item is painted as
                // pressed.
                if ((e.State & DrawItemState.Selected) != 0)
                    return ToolboxItemPaintState.Pressed;
                else if (e.Index == hoveredItemIndex)
                    return ToolboxItemPaintState.Hovered;
            }

            return ToolboxItemPaintState.Normal;
        }

        private void OnSelectedIndexChanged()
        {
            if (skipSelectedIndexChanged)
            {
                skipSelectedIndexChanged = false;
                return;
            }

            var listBoxItem = SelectedListBoxItem;

            if (listBoxItem == null)
                return;

            contentControl.SetSelectedItem(
                CategoryName,
                listBoxItem.Item);
        }

        private void SelectItemAtPoint(Point point)
        {
            var selectedIndex = SelectedIndex;

            // Clicking does nothing until something is already selected. Clicking on empty space
            // sets the index to -1, which is ListBox.NoMatches.
            if (selectedIndex == -1)
                return;

            var selectedRect = GetItemRectangle(selectedIndex);
            SelectedIndex = IndexFromPoint(point);

            // This is called explicitly as well as through the SelectedIndexChanged event. The
            // content control therefore gets the selection even when the index did not change, and
            // it may get it twice when the index did change.
            OnSelectedIndexChanged();

            Invalidate();
        }

        private void StartDragAndDrop()
        {
            var data = contentControl.ContentControlSite.SerializeItemForDragAndDrop(
                contentControl.SelectedItem);

            try
            {
                // A null result from serialization means there is nothing to drag, and no drag is
                // started.
                if (data != null)
                    DoDragDrop(data, DragDropEffects.Copy);
            }
            catch (Exception ex)
            {
                MessageBoxHandler.Show(
                    ex.Message,
                    "Toolbox drag and drop error.",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Represents a toolbox item with its visibility state.
        /// </summary>
        public class ToolboxItemWithVisibility
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ToolboxItemWithVisibility"/> class.
            /// </summary>
            /// <param name="item">Toolbox item.</param>
            /// <param name="visible">Is visible or not.</param>
            public ToolboxItemWithVisibility(ToolboxItem item, bool visible)
            {
                Item = item;
                Visible = visible;
            }

            /// <summary>
            /// Gets toolbox item of this object.
            /// </summary>
            public ToolboxItem Item { get; }

            /// <summary>
            /// Gets is this item visible or not.
            /// </summary>
            public bool Visible { get; }
        }

        /// <summary>
        /// Represents an item inside this list box.
        /// </summary>
        public class ListBoxItem
        {
            /// <summary>
            /// Toolbox item used to create this item.
            /// </summary>
            public ToolboxItem Item { get; set; }

            /// <inheritdoc/>
            public override string ToString()
            {
                return Item.DisplayName;
            }
        }

        private ToolboxContentControl contentControl;
        private TextBox textBoxItem;

        /// <summary>
        /// We use this to track changes in toolbox item visibility. The list contains
        /// <see cref="ToolboxItem"/>s that needs to be hidden. When an item is made visible
        /// again by an external library, it removed from the collection. This list is used
        /// in OnMeasureItem.
        /// </summary>
        private readonly HashSet<ToolboxItem> hiddenItems = new HashSet<ToolboxItem>();
        private Padding itemPadding = DisplayScaling.AutoScale(new Padding(17, 2, 2, 2));
        private bool leftMouseButtonDown;
        private int hoveredItemIndex = -1;
        private Dictionary<ToolboxItem, ListBoxItem> itemsLookup = new Dictionary<ToolboxItem, ListBoxItem>();
        private Dictionary<string, ListBoxItem> itemNamesLookup = new Dictionary<string, ListBoxItem>();
        private bool skipSelectedIndexChanged;
    }
}

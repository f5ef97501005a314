/*
 * Panel that stacks toolbox categories vertically. Each category is a header button followed by a
 * list box of its items. Categories are kept both in an ordered list, which gives display order,
 * and in a dictionary by name for lookup; add, rename, move and remove keep the two in step.
 * OnLayout and GetPreferredSize both walk the list in order, giving no space to hidden headers or
 * collapsed item lists. Any change that alters size reports through the site, optionally with a
 * control to scroll to. Selection is a category name plus an optional item. Pairing BeginUpdate
 * with EndUpdate batches layout work.
 */
using Veldevik.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;

namespace Veldevik.FormDesigner.WinForms.Toolbox
{
    [DesignerCategory("Code"), ToolboxItem(false)]
    public class ToolboxContentControl : Panel
    {
        /// <summary>
        /// Display order. OnLayout positions the controls by this list, not by the order of
        /// Controls.
        /// </summary>
        List<Category> categories = new List<Category>();
        /// <summary>
        /// Keys always equal the category's Name; RenameCategory moves the entry when the name
        /// changes.
        /// </summary>
        Dictionary<string, Category> categoriesByName = new Dictionary<string, Category>();
        /// <summary>
        /// Null means no category is selected.
        /// </summary>
        string selectedCategoryName;
        /// <summary>
        /// Last value given to ApplySearchFilter. Null or empty counts as no active filter.
        /// </summary>
        string searchFilter;

        public ToolboxContentControl(IToolboxContentControlSite site)
        {
            ContentControlSite = site;
            // GrowAndShrink makes the panel take exactly the size from GetPreferredSize, so the
            // host can scroll it.
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            // Double buffering together with AllPaintingInWmPaint avoids flicker when OnPaint
            // draws the no-results message.
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
        }

        /// <summary>
        /// Items come in category order, then in each list box's own order.
        /// </summary>
        public ToolboxItem[] AllItems
        {
            get
            {
                return
                    categories
                    .SelectMany(x => x.ItemsControl.ToolboxItems)
                    .ToArray();
            }
        }

        public string[] CategoryNames
        {
            get
            {
                return
                    categories
                    .Select(x => x.Name)
                    .ToArray();
            }
        }

        public IToolboxContentControlSite ContentControlSite { get; private set; }

        public string SelectedCategoryName
        {
            get
            {
                return selectedCategoryName;
            }
            set
            {
                // Assigning the current name does nothing. Any other value selects that category
                // with no item, and an unknown name throws ArgumentException.
                if (selectedCategoryName == value)
                    return;
                SetSelectedItem(value, null);
            }
        }

        public ToolboxItem SelectedItem { get; private set; }

        public void EditCategory(string name)
        {
            // The dictionary indexer throws KeyNotFoundException for an unknown name before the
            // null check is reached.
            var category = categoriesByName[name];
            if (category != null)
                category.HeaderButton.BeginEdit();
        }

        public void EditItem()
        {
            // Does nothing when no category is selected.
            var category = GetCategoryByName(SelectedCategoryName);

            if (category != null)
                category.ItemsControl?.BeginEdit();
        }

        public void RenameCategory(string oldName, string newName)
        {
            // An unknown oldName throws from the indexer. Renaming to the same name passes the
            // clash check and just stores the entry again.
            var category = categoriesByName[oldName];
            if (newName != oldName && categoriesByName.ContainsKey(newName))
                throw new ArgumentException("'" + newName + "' category already exists.", nameof(newName));
            // The category, its list box and its header all carry the name; they are updated
            // together so later lookups through any of them agree.
            category.Name = newName;
            category.ItemsControl.CategoryName = newName;
            category.HeaderButton.CategoryName = newName;
            categoriesByName.Remove(oldName);
            categoriesByName[newName] = category;
            // Selection follows the rename so SelectedCategoryName stays valid.
            if (selectedCategoryName == oldName)
                selectedCategoryName = newName;

            Refresh();
        }

        public void MoveCategory(string categoryName, int positionDifference)
        {
            // For categories A, B and C, MoveCategory("C", -1) gives index 1, so the order becomes
            // A, C, B. A target outside the list, such as moving the first category up, is
            // ignored. An unknown name gives -1 from IndexOf.
            var index = Array.IndexOf(CategoryNames, categoryName) + positionDifference;

            if (index < 0 || index >= categories.Count)
                return;

            var category = categoriesByName[categoryName];
            // Only the list is reordered; the next layout pass moves the controls.
            categories.Remove(category);
            categories.Insert(index, category);
            OnPreferredSizeChanged();
        }

        public void AddCategory(string categoryName)
        {
            // Appends after the last category.
            InsertCategory(categories.Count, categoryName);
        }

        public void InsertCategory(int index, string categoryName)
        {
            // A new category starts expanded, since IsCollapsed defaults to false. The index must
            // lie between 0 and the current count.
            var category =
                new Category()
                {
                    Name = categoryName,
                    HeaderButton = CreateCategoryHeaderButton(categoryName),
                    ItemsControl = CreateCategoryItemsControl(categoryName),
                };

            // Add both header and items controls to the parent container's control
            // collection.
            Controls.Add(category.HeaderButton);
            Controls.Add(category.ItemsControl);

            // Add category to the collection.
            categories.Insert(index, category);
            categoriesByName.Add(categoryName, category);
            OnPreferredSizeChanged();
        }

        public void BeginUpdate()
        {
            SuspendLayout();
        }

        public void EndUpdate()
        {
            // Passing true performs the layout deferred since BeginUpdate. Calls should be paired.
            ResumeLayout(true);
        }

        public void AddItem(string categoryName, ToolboxItem item)
        {
            // An unknown category gives null here, and the next line then throws
            // NullReferenceException. The same holds for the other item methods.
            var category = GetCategoryByName(categoryName);
            category.ItemsControl.AddItem(item);
            OnPreferredSizeChanged();
        }

        public void InsertItem(int index, string categoryName, ToolboxItem item)
        {
            var category = GetCategoryByName(categoryName);
            category.ItemsControl.InsertItem(index, item);
            OnPreferredSizeChanged();
        }

        public void ClearItemsInCategory(string categoryName)
        {
            var category = GetCategoryByName(categoryName);
            category.ItemsControl.ClearItems();
            OnPreferredSizeChanged();
        }

        public bool DoesCategoryExist(string categoryName)
        {
            // A null name counts as not existing rather than throwing.
            return GetCategoryByName(categoryName) != null;
        }

        public bool DoesItemExist(string categoryName, ToolboxItem item)
        {
            if (!DoesCategoryExist(categoryName))
                return false;
            return GetCategoryByName(categoryName).ItemsControl.DoesItemExist(item);
        }

        public bool DoesItemExist(string categoryName, string itemName)
        {
            if (!DoesCategoryExist(categoryName))
                return false;
            return GetCategoryByName(categoryName).ItemsControl.DoesItemExist(itemName);
        }

        /// <summary>
        /// The proposed size is ignored. Height sums every visible header and every expanded list
        /// box, margins included; width is the widest of them; Padding is then added. For a 100×20
        /// header with margin 2 all round, a 100×60 list with no margin and padding 3, the result
        /// is 110×90.
        /// </summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            int height = 0;
            int width = 0;

            foreach (var category in categories)
            {
                // Obtain the category-specific controls.
                var header = category.HeaderButton;
                var items = category.ItemsControl;

                // Figure out spacing required for the header button control; a header hidden by
                // the search filter takes no space, matching OnLayout.
                if (header.Visible)
                {
                    var headerSize = header.PreferredSize;
                    var margin = header.Margin;
                    height += headerSize.Height + margin.Vertical;
                    width = Math.Max(width, headerSize.Width + margin.Horizontal);
                }

                // A collapsed category adds only its header, matching OnLayout, which hides its
                // list box.
                if (IsCategoryCollapsed(category.Name))
                    continue;

                // Figure out spacing required for the category items control.
                {
                    var itemsSize = items.PreferredSize;
                    var margin = items.Margin;
                    height += itemsSize.Height + margin.Vertical;
                    width = Math.Max(width, itemsSize.Width + margin.Horizontal);
                }
            }

            var padding = Padding;
            return new Size(width + padding.Horizontal, height + padding.Vertical);
        }

        /// <summary>
        /// Any non-null filter, even an empty one, expands every category. Clearing the filter
        /// later does not restore the earlier collapsed states.
        /// </summary>
        public void ApplySearchFilter(string searchFilter)
        {
            // A null filter shows every item, as does an empty filter; OnPaint shows no message
            // for either.
            this.searchFilter = searchFilter;

            // Reset collapsed state if search filter is not null.
            if (searchFilter != null)
            {
                foreach (var category in categories)
                {
                    category.IsCollapsed = false;
                }
            }

            foreach (var category in categories)
            {
                // Calculate items that need to be visible.
                var toolItems =
                    category.ItemsControl.ToolboxItems
                    .Select(x => new ToolboxCategoryItemsListBox.ToolboxItemWithVisibility(
                        x,
                        searchFilter == null || x.DisplayName.Contains(searchFilter, StringComparison.OrdinalIgnoreCase)))
                    .ToArray();

                // Set the category header visibility based on whether there are any visible items,
                // or show it anyway when no filter is active.
                category.HeaderButton.Visible = string.IsNullOrEmpty(searchFilter) || toolItems.Any(x => x.Visible);

                // Make sure only the items that need to be visible are visible.
                category.ItemsControl.SetItemsVisibility(toolItems);
            }

            OnPreferredSizeChanged();
        }

        public ToolboxItem[] GetToolsFromCategory(string categoryName)
        {
            // Throws NullReferenceException for an unknown category.
            return GetCategoryByName(categoryName).ItemsControl.ToolboxItems;
        }

        public bool IsCategoryCollapsed(string categoryName)
        {
            // Throws NullReferenceException for an unknown or null category name.
            return GetCategoryByName(categoryName).IsCollapsed;
        }

        public void RemoveCategory(string categoryName)
        {
            // The controls are taken out of the panel before they are disposed, and then the
            // category is dropped from both collections.
            var category = GetCategoryByName(categoryName);
            Controls.Remove(category.HeaderButton);
            Controls.Remove(category.ItemsControl);
            category.HeaderButton.Dispose();
            category.ItemsControl.Dispose();
            categories.Remove(category);
            categoriesByName.Remove(categoryName);
            // Removing the selected category clears both the category and the item selection.
            if (selectedCategoryName == categoryName)
            {
                selectedCategoryName = null;
                SelectedItem = null;
            }
            OnPreferredSizeChanged();
        }

        public void RemoveItem(string categoryName, ToolboxItem item)
        {
            var category = GetCategoryByName(categoryName);
            category.ItemsControl.RemoveItem(item);
            OnPreferredSizeChanged();
        }

        public void SetCategoryCollapsed(string categoryName, bool collapsed)
        {
            // Setting the current state does nothing, so the size is not reported and the
            // selection is not reset.
            if (IsCategoryCollapsed(categoryName) == collapsed)
                return;
            GetCategoryByName(categoryName).IsCollapsed = collapsed;
            // Drops any selected item while keeping the selected category. Focus moves to that
            // category's header.
            SetSelectedItem(selectedCategoryName, null);
            var category = GetCategoryByName(categoryName);
            // Asks the site to scroll to the toggled category's header.
            OnPreferredSizeChanged(category.HeaderButton);
        }

        public void SetSelectedItem(string categoryName, ToolboxItem item)
        {
            // Ensure the specified category exists.
            if (categoryName != null && !DoesCategoryExist(categoryName))
                throw new ArgumentException("'" + categoryName + "' category does not exist.", nameof(categoryName));

            // Ensure that, if indeed an item is specified, it must exist.
            if (categoryName != null && item != null && !DoesItemExist(categoryName, item))
                throw new ArgumentException("Item does not exist.", nameof(item));

            // Revert selection to null for the old category.
            if (selectedCategoryName != null && selectedCategoryName != categoryName)
                GetCategoryByName(selectedCategoryName).ItemsControl.SelectItem(null);

            // Assign new selection.
            selectedCategoryName = categoryName;
            SelectedItem = item;

            // Obtain the category control and set item selection.
            if (categoryName != null)
            {
                var category = GetCategoryByName(categoryName);
                category.ItemsControl.SelectItem(item);

                // If no item is selected, focus on the header button;
                // otherwise focus on the list box control that contains the selected item.
                if (item == null)
                    category.HeaderButton.Focus();
                else
                    category.ItemsControl.Focus();
            }

            // Passing true also repaints the header buttons and list boxes.
            Invalidate(true);
        }

        public void ScrollToCategory(string categoryName)
        {
            var category = GetCategoryByName(categoryName);
            OnPreferredSizeChanged(category.HeaderButton);
        }

        public void ScrollToItem(string categoryName, ToolboxItem item)
        {
            var category = GetCategoryByName(categoryName);
            var itemsControl = category.ItemsControl;
            var itemList = itemsControl.Items.Cast<ToolboxCategoryItemsListBox.ListBoxItem>();
            // The offset adds the header's height and vertical margin, the list box's vertical
            // margin and the bottom of the item's row inside the list box. For a 24-pixel header,
            // margins of 4 and 0 and a row ending at 48, it is 76. The site receives it together
            // with the header as the scroll anchor.
            int verticalOffset =
                category.HeaderButton.Height + category.HeaderButton.Margin.Vertical +
                itemsControl.Margin.Vertical +
                itemsControl.GetItemRectangle(itemList.IndexOfFirst(x => x.Item == item)).Bottom;
            OnPreferredSizeChanged(category.HeaderButton, verticalOffset);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // Display a 'No Results Found' message to the user if there's a search filter active
            // and no visible category or item satisfies it.
            if (!string.IsNullOrEmpty(searchFilter))
            {
                // Headers are only hidden by a non-empty filter that matches nothing in their
                // category, so no visible header means no results.
                if (!categories.Any(x => x.HeaderButton.Visible))
                {
                    ContentControlSite.Painter.PaintNoResultsFound(e.Graphics, ClientRectangle, Font);
                }
            }
        }

        /// <summary>
        /// An override that builds its own header must also hook TextChanged, or editing the header
        /// text will not rename the category.
        /// </summary>
        protected virtual ToolboxCategoryHeaderButton CreateCategoryHeaderButton(string categoryName)
        {
            var headerButton = new ToolboxCategoryHeaderButton(this, categoryName);
            // Hooked here so that editing the header's text renames the category.
            headerButton.TextChanged += CategoryName_TextChanged;
            return headerButton;
        }

        protected virtual ToolboxCategoryItemsListBox CreateCategoryItemsControl(string categoryName)
        {
            return new ToolboxCategoryItemsListBox(this, categoryName);
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            // Stacking starts at the display rectangle's top. Every control spans its full width
            // less its horizontal margins and takes its preferred height.
            var displayRect = DisplayRectangle;
            int left = displayRect.Left;
            int top = displayRect.Top;
            int width = displayRect.Width;

            foreach (var category in categories)
            {
                var header = category.HeaderButton;
                var items = category.ItemsControl;

                // Ensure header button has the correct bounds.
                if (header.Visible)
                {
                    // A hidden header is skipped and takes no vertical space, matching
                    // GetPreferredSize.
                    var headerMargin = header.Margin;

                    // Calculate header bounds.
                    header.Bounds =
                        new Rectangle(left + headerMargin.Left, top + headerMargin.Top, width - headerMargin.Horizontal, header.PreferredSize.Height);
                    top = header.Bounds.Bottom + headerMargin.Bottom;
                }

                // Make sure to set the visibility of the category items control
                // based on whether the category is collapsed.
                if (IsCategoryCollapsed(category.Name))
                {
                    items.Visible = false;
                    continue;
                }

                items.Visible = true;

                // Calculate items bounds.
                var itemsMargin = items.Margin;
                items.Bounds =
                    new Rectangle(left + itemsMargin.Left, top + itemsMargin.Top, width - itemsMargin.Horizontal, items.PreferredSize.Height);
                top = items.Bounds.Bottom + itemsMargin.Bottom;
            }
        }

        /// <summary>
        /// The rename goes to the category that owns the sending button.
        /// </summary>
        private void CategoryName_TextChanged(object sender, EventArgs e)
        {
            // The category is found by button identity, because its name may be about to change.
            var button = sender as ToolboxCategoryHeaderButton;
            var category = button != null ? categories.FirstOrDefault(x => x.HeaderButton == button) : null;
            // The rename is skipped when the text is unchanged or another category already uses
            // it. The header text and the category name then stay different.
            if (category != null && category.Name != button.Text && !DoesCategoryExist(button.Text))
                RenameCategory(category.Name, button.Text);
        }

        private Category GetCategoryByName(string categoryName)
        {
            // Unlike the dictionary indexer, this returns null for a null or missing name; callers
            // that dereference the result still throw on unknown names.
            return categoryName != null && categoriesByName.TryGetValue(categoryName, out var category) ? category : null;
        }

        private void OnPreferredSizeChanged(Control controlToScrollTo = null, int scrollToVerticalOffset = 0)
        {
            // Every size or scroll report goes through here. With the defaults, there is no
            // control to scroll to and the offset is zero.
            ContentControlSite.OnContentPreferredSizeChanged(controlToScrollTo, scrollToVerticalOffset);
        }

        /// <summary>
        /// One toolbox category. Name must match its key in categoriesByName.
        /// </summary>
        private class Category
        {
            public ToolboxCategoryHeaderButton HeaderButton { get; set; }

            public bool IsCollapsed { get; set; }

            public ToolboxCategoryItemsListBox ItemsControl { get; set; }

            public string Name { get; set; }
        }
    }
}

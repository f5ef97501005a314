/*
 * A panel that stacks toolbox categories top to bottom, each a header button above an items list
 * box. Categories live both in a list, which fixes display order, and in a name dictionary used
 * for lookup, and insert, rename and remove keep the two in step. OnLayout places visible headers
 * and expanded lists, and GetPreferredSize sums the same heights so the auto-sized panel fits
 * them. Each structural change reports a new preferred size to the site, optionally with a control
 * and offset to scroll to. SetSelectedItem is the common path for selection, and an active search
 * filter hides unmatched items and headers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using Veldevik.Common;

namespace Veldevik.FormDesigner.WinForms.Toolbox
{
    [DesignerCategory("Code")]
    [ToolboxItem(false)]
    public class ToolboxContentControl : Panel
    {
        /// <summary>
        /// Null means no category is selected; SetSelectedItem accepts only existing names, and
        /// rename and remove keep this field current.
        /// </summary>
        private string selectedCategoryName;
        /// <summary>
        /// The last value passed to ApplySearchFilter; OnPaint uses it to decide whether to show
        /// the no-results message.
        /// </summary>
        private string? searchFilter;

        /// <summary>
        /// Display order. It holds the same Category objects as categoriesByName.
        /// </summary>
        private List<Category> categories = new List<Category>();
        /// <summary>
        /// InsertCategory uses Dictionary.Add, so a duplicate category name throws.
        /// </summary>
        private Dictionary<string, Category> categoriesByName = new Dictionary<string, Category>();
        public ToolboxContentControl(IToolboxContentControlSite site)
        {
            ContentControlSite = site;

            // GrowAndShrink makes the panel's size follow GetPreferredSize.
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
        }

        /// <summary>
        /// Flattens items in category display order, then list order within each category.
        /// </summary>
        public ToolboxItem[] AllItems => categories.SelectMany(x => x.ItemsControl.ToolboxItems).ToArray();

        public string[] CategoryNames => categories.Select(x => x.Name).ToArray();

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IToolboxContentControlSite ContentControlSite { get; private set; }

        [DefaultValue(null)]
        public string? SelectedCategoryName
        {
            get => selectedCategoryName;
            set
            {
                // An unchanged value is a no-op. Otherwise the category is selected with no item,
                // and an unknown name throws in SetSelectedItem.
                if(selectedCategoryName == value)
                {
                    return;
                }

                SetSelectedItem(value, null);
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ToolboxItem? SelectedItem { get; private set; }

        /// <summary>
        /// Starts a inline editing for category.
        /// </summary>
        /// <param name="name">Category name.</param>
        public void EditCategory(string name)
        {
            // The dictionary indexer throws for an unknown name.
            var category = categoriesByName[name];
            if(category is not null)
            {
                category.HeaderButton.BeginEdit();
            }
        }

        /// <summary>
        /// Starts inline editing for selected item.
        /// </summary>
        public void EditItem()
        {
            // With no category selected, the lookup yields null and nothing happens.
            var category = GetCategoryByName(SelectedCategoryName);

            category?.ItemsControl?.BeginEdit();
        }
        public void RenameCategory(string oldName, string newName)
        {
            var category = categoriesByName[oldName];
            // Renaming to the same name is allowed and simply re-keys the same entry.
            if(newName != oldName && categoriesByName.ContainsKey(newName))
            {
                throw new ArgumentException($"'{newName}' category already exists.", nameof(newName));
            }

            category.Name = newName;
            category.ItemsControl.CategoryName = newName;
            category.HeaderButton.CategoryName = newName;
            // Removing before assigning keeps the entry when newName equals oldName.
            categoriesByName.Remove(oldName);
            categoriesByName[newName] = category;

            // A selection on the renamed category follows the new name.
            if(selectedCategoryName == oldName)
            {
                selectedCategoryName = newName;
            }

            Refresh();
        }

        public void MoveCategory(string categoryName, int positionDifference)
        {
            // The target index is computed before removal. For [A, B, C], moving C by -1 gives
            // index 1; removing C leaves [A, B], and inserting at 1 gives [A, C, B]. Moving A by
            // +1 gives [B, A, C].
            int searchIndex = Array.IndexOf(CategoryNames, categoryName) + positionDifference;
            // A move past either end is ignored.
            if(searchIndex < 0 || searchIndex >= categories.Count)
            {
                return;
            }

            var category = categoriesByName[categoryName];
            categories.Remove(category);
            categories.Insert(searchIndex, category);

            // Only list order changes; OnLayout positions the controls in that order.
            OnPreferredSizeChanged();
        }

        public void AddCategory(string categoryName)
        {
            InsertCategory(categories.Count, categoryName);
        }

        public void InsertCategory(int index, string categoryName)
        {
            // Header and list come from the virtual factory methods, so a subclass can supply its
            // own controls.
            var category = new Category()
            {
                Name = categoryName,
                HeaderButton = CreateCategoryHeaderButton(categoryName),
                ItemsControl = CreateCategoryItemsControl(categoryName),
            };

            Controls.Add(category.HeaderButton);
            Controls.Add(category.ItemsControl);
            categories.Insert(index, category);
            categoriesByName.Add(categoryName, category);

            OnPreferredSizeChanged();
        }

        public void BeginUpdate()
        {
            // Pair each call with EndUpdate. Layout is suspended so that many additions cause only
            // one pass when ResumeLayout runs.
            SuspendLayout();
        }

        public void EndUpdate()
        {
            ResumeLayout();
        }

        public void AddItem(string categoryName, ToolboxItem item)
        {
            // The category must exist, because GetCategoryByName returns null for an unknown name.
            GetCategoryByName(categoryName).ItemsControl.AddItem(item);
            OnPreferredSizeChanged();
        }

        public void InsertItem(int index, string categoryName, ToolboxItem item)
        {
            GetCategoryByName(categoryName).ItemsControl.InsertItem(index, item);

            OnPreferredSizeChanged();
        }

        public void ClearItemsInCategory(string categoryName)
        {
            GetCategoryByName(categoryName).ItemsControl.ClearItems();

            OnPreferredSizeChanged();
        }

        public bool DoesCategoryExist(string categoryName)
        {
            // A null or unknown name gives false.
            return GetCategoryByName(categoryName) is not null;
        }

        /// <summary>
        /// Checks item presence in specified category;
        /// </summary>
        /// <param name="categoryName">Category name.</param>
        /// <param name="item">To check for.</param>
        public bool DoesItemExist(string categoryName, ToolboxItem item)
        {
            // The short-circuit keeps the item check from reaching a missing category.
            return DoesCategoryExist(categoryName) && GetCategoryByName(categoryName).ItemsControl.DoesItemExist(item);
        }

        /// <summary>
        /// Checks itemName presence in specified category;
        /// </summary>
        /// <param name="categoryName">Category name.</param>
        /// <param name="itemName">Item name to check for.</param>
        public bool DoesItemExist(string categoryName, string itemName)
        {
            return DoesCategoryExist(categoryName) && GetCategoryByName(categoryName).ItemsControl.DoesItemExist(itemName);
        }

        /// <summary>
        /// Height sums each visible header plus each expanded items list, margins included; width
        /// is the widest of them. Example: headers 20 high with margin 2, one expanded list 100
        /// high with margin 4, gives 22 + 22 + 104 = 148 plus padding.
        /// </summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            int requiredHeight = 0;
            int requiredWidth = 0;
            
            foreach(Category category in categories)
            {
                var headerButton = category.HeaderButton;
                if(headerButton.Visible)
                {
                    var headerButtonPreferredSize = headerButton.PreferredSize;
                    var headerButtonMargin = headerButton.Margin;
                    requiredHeight += headerButtonPreferredSize.Height + headerButtonMargin.Vertical;
                    requiredWidth = Math.Max(
                        requiredWidth,
                        headerButtonPreferredSize.Width + headerButtonMargin.Horizontal);
                }

                // A collapsed category adds only its header, as in OnLayout. A hidden header still
                // lets its expanded list count.
                if(!IsCategoryCollapsed(category.Name))
                {
                    var itemsControl = category.ItemsControl;
                    var itemsControlPreferredSize = itemsControl.PreferredSize;
                    var itemsControlMargin = itemsControl.Margin;
                    requiredHeight += itemsControlPreferredSize.Height + itemsControlMargin.Vertical;
                    requiredWidth = Math.Max(
                        requiredWidth,
                        itemsControlPreferredSize.Width + itemsControlMargin.Horizontal);
                }
            }

            // Padding is added once around the whole stack.
            var padding = Padding;
            return new Size(
                requiredWidth + padding.Horizontal,
                requiredHeight + padding.Vertical);
        }

        public void ApplySearchFilter(string? searchFilter)
        {
            this.searchFilter = searchFilter;
            // Any non-null filter, including an empty one, expands every category so matches can
            // be seen. Clearing the filter with null leaves them expanded.
            if(searchFilter is not null)
            {
                foreach(Category category in categories)
                {
                    category.IsCollapsed = false;
                }
            }

            foreach(var category in categories)
            {
                // Each item is shown when there is no filter or its display name contains the
                // filter, ignoring case.
                ToolboxCategoryItemsListBox.ToolboxItemWithVisibility[] items = category.ItemsControl.ToolboxItems
                    .Select(x => new ToolboxCategoryItemsListBox.ToolboxItemWithVisibility(
                        x,
                        visible: searchFilter is null || x.DisplayName.Contains(searchFilter, StringComparison.OrdinalIgnoreCase)))
                    .ToArray();

                // While a filter is active, a category with no visible item loses its header, so it
                // takes no space in layout.
                category.HeaderButton.Visible = string.IsNullOrEmpty(searchFilter) || items.Any(x => x.Visible);
                // An empty filter string matches every item, because Contains with an empty string
                // is true.
                category.ItemsControl.SetItemsVisibility(items);
            }

            OnPreferredSizeChanged();
        }

        public ToolboxItem[] GetToolsFromCategory(string categoryName)
        {
            return GetCategoryByName(categoryName).ItemsControl.ToolboxItems;
        }

        public bool IsCategoryCollapsed(string categoryName)
        {
            // The category must exist, or the lookup returns null.
            return GetCategoryByName(categoryName).IsCollapsed;
        }

        public void RemoveCategory(string categoryName)
        {
            var category = GetCategoryByName(categoryName);

            // Both controls are detached from the panel before they are disposed.
            Controls.Remove(category.HeaderButton);
            Controls.Remove(category.ItemsControl);
            category.HeaderButton.Dispose();
            category.ItemsControl.Dispose();
            categories.Remove(category);
            categoriesByName.Remove(categoryName);

            // The fields are reset directly, because SetSelectedItem would try to deselect inside
            // the category that was just removed.
            if(selectedCategoryName == categoryName)
            {
                selectedCategoryName = null;
                SelectedItem = null;
            }

            OnPreferredSizeChanged();
        }

        public void RemoveItem(string categoryName, ToolboxItem item)
        {
            GetCategoryByName(categoryName).ItemsControl.RemoveItem(item);

            OnPreferredSizeChanged();
        }

        public void SetCategoryCollapsed(string categoryName, bool collapsed)
        {
            // An unchanged state is a no-op.
            if(IsCategoryCollapsed(categoryName) == collapsed)
            {
                return;
            }

            GetCategoryByName(categoryName).IsCollapsed = collapsed;
            // Any selected item is dropped, and its category stays selected, even when a different
            // category is toggled.
            SetSelectedItem(selectedCategoryName, null);

            var category = GetCategoryByName(categoryName);
            // The site is asked to scroll to the toggled category's header.
            OnPreferredSizeChanged(category.HeaderButton);
        }

        public void SetSelectedItem(string? categoryName, ToolboxItem? item)
        {
            // The category is checked first; the item is checked only when a category is given.
            if(categoryName is not null && !DoesCategoryExist(categoryName))
            {
                throw new ArgumentException($"'{categoryName}' category does not exist.", nameof(categoryName));
            }

            if(categoryName is not null && item is not null && !DoesItemExist(categoryName, item))
            {
                throw new ArgumentException($"Item does not exist.", nameof(item));
            }

            // The old category's list is cleared only when the selection moves elsewhere; for the
            // same category, SelectItem below overwrites it.
            if(selectedCategoryName is not null && selectedCategoryName != categoryName)
            {
                GetCategoryByName(selectedCategoryName!).ItemsControl.SelectItem(null);
            }

            selectedCategoryName = categoryName;
            SelectedItem = item;

            if(categoryName is not null)
            {
                var category = GetCategoryByName(categoryName);
                category.ItemsControl.SelectItem(item);
                // With no item, focus goes to the header; otherwise it goes to the list.
                if(item is null)
                {
                    category.HeaderButton.Focus();
                }
                else
                {
                    category.ItemsControl.Focus();
                }
            }

            // Passing true repaints the child headers and lists as well.
            Invalidate(true);
        }

        public void ScrollToCategory(string categoryName)
        {
            OnPreferredSizeChanged(GetCategoryByName(categoryName).HeaderButton);
        }

        public void ScrollToItem(string categoryName, ToolboxItem item)
        {
            Category category = GetCategoryByName(categoryName);
            ToolboxCategoryItemsListBox control = category.ItemsControl;
            var items = control.Items.Cast<ToolboxCategoryItemsListBox.ListBoxItem>();
            // The offset is the item's bottom measured from the top of the category's header. For
            // example, an item rectangle bottom of 60, a header height of 20, a header margin of 4
            // and a list margin of 2 give 86.
            int scrollTargetBottomOffset = control.GetItemRectangle(
                items.IndexOfFirst(x => x.Item == item))
                .Bottom + category.HeaderButton.Height + category.HeaderButton.Margin.Vertical +
                control.Margin.Vertical;
            OnPreferredSizeChanged(category.HeaderButton, scrollTargetBottomOffset);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Headers are hidden exactly when no item in their category matches, so no visible
            // header means nothing matched the filter.
            if(!string.IsNullOrEmpty(searchFilter))
            {
                bool anyVisible = categories.Any(x => x.HeaderButton.Visible);
                if(!anyVisible)
                {
                    ContentControlSite.Painter.PaintNoResultsFound(e.Graphics, ClientRectangle, Font);
                }
            }
        }

        protected virtual ToolboxCategoryHeaderButton CreateCategoryHeaderButton(string categoryName)
        {
            ToolboxCategoryHeaderButton result = new ToolboxCategoryHeaderButton(this, categoryName);
            // An inline edit of a header's text triggers a rename through
            // CategoryName_TextChanged.
            result.TextChanged += CategoryName_TextChanged;

            return result;
        }

        protected virtual ToolboxCategoryItemsListBox CreateCategoryItemsControl(string categoryName)
        {
            return new ToolboxCategoryItemsListBox(this, categoryName);
        }

        /// <summary>
        /// Stacks categories from the top of DisplayRectangle, each control full width minus its
        /// margins and at its preferred height. For example, with a top of 0, a header margin of 2
        /// and a header height of 20, the header gets y 2 and bottom 22, and the next control
        /// starts at y 24, matching the 24 that GetPreferredSize counts.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs e)
        {
            var displayRectangle = DisplayRectangle;
            int x = displayRectangle.Left;
            int y = displayRectangle.Top;
            int width = displayRectangle.Width;

            foreach(var category in categories)
            {
                var headerButton = category.HeaderButton;
                if(headerButton.Visible)
                {
                    var headerButtonMargin = headerButton.Margin;
                    headerButton.Bounds = new Rectangle(
                        x: x + headerButtonMargin.Left,
                        y: y + headerButtonMargin.Top,
                        width: width - headerButtonMargin.Horizontal,
                        height: headerButton.PreferredSize.Height);
                    y = headerButton.Bounds.Bottom + headerButtonMargin.Bottom;
                }

                var itemsControl = category.ItemsControl;
                // Collapsed lists are hidden, and the next header starts right below this one.
                if(IsCategoryCollapsed(category.Name))
                {
                    itemsControl.Visible = false;
                }
                else
                {
                    itemsControl.Visible = true;
                    var itemsControlMargin = itemsControl.Margin;
                    itemsControl.Bounds = new Rectangle(
                        x: x + itemsControlMargin.Left,
                        y: y + itemsControlMargin.Top,
                        width: width - itemsControlMargin.Horizontal,
                        height: itemsControl.PreferredSize.Height);
                    y = itemsControl.Bounds.Bottom + itemsControlMargin.Bottom;
                }
            }
        }

        private void CategoryName_TextChanged(object sender, EventArgs e)
        {
            if(sender is ToolboxCategoryHeaderButton button)
            {
                // The rename uses the name of the category that owns the edited header as the old
                // name.
                var category = categories.FirstOrDefault(x => x.HeaderButton == button);
                // Text equal to another category's name is ignored here instead of throwing,
                // unlike a direct call to RenameCategory.
                if(category is not null && category.Name != button.Text && !DoesCategoryExist(button.Text))
                {
                    RenameCategory(category.Name, button.Text);
                }
            }
        }

        private Category? GetCategoryByName(string? categoryName)
        {
            // Returns null for a null or unknown name. Callers that dereference the result
            // therefore need an existing category.
            if(categoryName is null || !categoriesByName.TryGetValue(categoryName, out Category? result))
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Forwards to the site. The default of no control and offset zero means no scroll target.
        /// </summary>
        private void OnPreferredSizeChanged(Control controlToScrollTo = null, int scrollToVerticalOffset = 0)
        {
            ContentControlSite.OnContentPreferredSizeChanged(controlToScrollTo, scrollToVerticalOffset);
        }

        /// <summary>
        /// Name must stay equal to this category's key in categoriesByName.
        /// </summary>
        private class Category
        {
            public ToolboxCategoryHeaderButton HeaderButton { get; set; }

            /// <summary>
            /// Starts false, so a new category is expanded.
            /// </summary>
            public bool IsCollapsed { get; set; }

            public ToolboxCategoryItemsListBox ItemsControl { get; set; }

            public string Name { get; set; }
        }
    }
}

using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Veldevik.Common;
using Veldevik.FormDesigner.WinForms.Toolbox;
using static Veldevik.Common.InputSpy;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// Control that displays Toolbox items.
    /// </summary>
    [DesignerCategory("Code")]
    [ToolboxBitmap(typeof(FormDesignerControl), "Images.ToolboxControl.Icon.bmp")]
    public class ToolboxControl : Panel, IToolboxControl, IToolboxContentControlSite, ISupportInitialize
    {
        /// <summary>
        /// The default value for whether the Toolboux should be automatically
        /// filled with standard .NET Framework items.
        /// </summary>
        private const bool AutoFillWithStandardItemsDefaultValue = true;

        /// <summary>
        /// The default value for whether the Toolbox should use Metro icons for standard .NET Framework items.
        /// </summary>
        private const bool UseMetroIconsForStandardItemsDefaultValue = true;

        private const bool SearchEnabledDefaultValue = true;

        private const string ItemImageWasScaledPropertyKey = "ImageWasScaled";

        private MouseWheelCapturer mouseWheelCapturer;
        private ToolboxContentControl contentControl;
        private IToolboxPainter painter;
        private ToolboxItem pointer;
        private bool shownOnce;
        private bool selectingItemsBeforeContextMenu;
        private Timer showContextMenuTimer;
        private ToolboxContextMenu contextMenu;
        private ToolboxSerialization serialization;
        private bool hideContentsWhenNoFormDesignerIsSet;
        private ToolboxScrollingPanel scrollingPanel;
        private bool allowScrollToControl;
        private bool searchEnabled = SearchEnabledDefaultValue;
        private bool autoFillWithStandardItems = AutoFillWithStandardItemsDefaultValue;
        private bool useMetroIconsForStandardItems = UseMetroIconsForStandardItemsDefaultValue;
        private IFormDesignerControl formDesignerControl;
        private string searchFilter;

        /// <summary>
        /// Instantiates a new instance of the <see cref="ToolboxControl" /> class.
        /// </summary>
        public ToolboxControl()
        {
            // Must run before the content and scrolling panel are created. This works because the
            // lambdas read scrollingPanel only when an event arrives, not at registration.
            InitializeMouseWheelCapturer();

            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);

            // Painter must be set before the child controls are created. Its setter also assigns
            // BackColor and calls Refresh.
            SetDefaultPainter();

            InitializeContentControl();
            InitializeSearchControl();
            // SendToBack puts the search control last in z-order. Top-docked controls are laid out
            // first from the back, so the search box stays above the fill-docked scrolling panel.
            SearchControl.SendToBack();
            InitializePointerItem();
            UpdateContentControlVisibility();
        }

        /// <summary>
        /// Fires when toolbox items is double clicked.
        /// </summary>
        [Category("Behavior")]
        [Description("Event which is fired when user double clicks on a toolbox item.")]
        public event EventHandler<PlaceToolboxItemAtDefaultLocationEventArgs> PlaceItemAtDefaultLocation;

        /// <summary>
        /// Gets or sets whether the toolbox should be automatically filled with standard .NET Framework items.
        /// </summary>
        /// <value><c>true</c> if toolbox should be filled automatically; otherwise <c>false</c>.</value>
        [DefaultValue(AutoFillWithStandardItemsDefaultValue)]
        [Category("Behavior")]
        public bool AutoFillWithStandardItems
        {
            get
            {
                return autoFillWithStandardItems;
            }
            set
            {
                autoFillWithStandardItems = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the search is enabled.
        /// </summary>
        /// <value><c>true</c> if search is enabled; otherwise <c>false</c>.</value>
        [DefaultValue(SearchEnabledDefaultValue)]
        [Category("Behavior")]
        public bool SearchEnabled
        {
            get
            {
                return searchEnabled;
            }
            set
            {
                if (searchEnabled == value)
                {
                    return;
                }

                searchEnabled = value;

                ApplySearchEnabled();
            }
        }

        /// <summary>
        /// Gets the collection of toolbox category names in the toolbox.
        /// </summary>
        /// <value>The toolbox category names.</value>
        public CategoryNameCollection CategoryNames
        {
            get
            {
                return new CategoryNameCollection(contentControl.CategoryNames);
            }
        }

        /// <summary>
        /// Gets design host of this control.
        /// </summary>
        /// <value>
        /// The design host.
        /// </value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public IDesignerHost DesignerHost
        {
            get
            {
                if (formDesignerControl == null)
                {
                    return null;
                }

                return formDesignerControl.DesignerHost;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="IFormDesignerControl" /> instance for this <see cref="ToolboxControl" />.
        /// </summary>
        [DefaultValue(null)]
        public IFormDesignerControl FormDesignerControl
        {
            get
            {
                return formDesignerControl;
            }

            set
            {
                if (formDesignerControl == value)
                {
                    return;
                }

                formDesignerControl = value;
                UpdateContentControlVisibility();

                if (formDesignerControl != null)
                {
                    // This wires the link both ways. The equality check above stops the back
                    // assignment from recursing if the designer's setter sets this property again.
                    formDesignerControl.ToolboxControl = this;
                }
            }
        }

        /// <summary>
        /// Gets or sets painter for this control.
        /// </summary>
        /// <value>
        /// The painter.
        /// </value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public IToolboxPainter Painter
        {
            get
            {
                return painter;
            }
            set
            {
                if (painter == value)
                {
                    return;
                }

                if (value == null)
                {
                    // Null is rejected after the equality check. Painter therefore can never
                    // become null, which ShouldSerializeBackColor relies on.
                    throw new ArgumentNullException();
                }

                painter = value;
                ApplyPainter();
            }
        }

        /// <summary>
        /// The category that is currently selected in the toolbox, or null.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public string SelectedCategory
        {
            get
            {
                return contentControl.SelectedCategoryName;
            }

            set
            {
                contentControl.SelectedCategoryName = value;
            }
        }

        /// <summary>
        /// The tool (item) that is currently selected in the toolbox, or null.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public ToolboxItem SelectedTool
        {
            get
            {
                return contentControl.SelectedItem;
            }
        }

        /// <summary>
        /// Gets or sets whether the toolbox should use Metro icons for standard .NET Framework items.
        /// </summary>
        /// <value><c>true</c> if toolbox should use Metro icons; otherwise <c>false</c>.</value>
        [DefaultValue(UseMetroIconsForStandardItemsDefaultValue)]
        [Category("Behavior")]
        public bool UseMetroIconsForStandardItems
        {
            get
            {
                return useMetroIconsForStandardItems;
            }
            set
            {
                useMetroIconsForStandardItems = value;
            }
        }

        bool IToolboxContentControlSite.CategoryExpandToggleByMouseAllowed
        {
            get
            {
                return !selectingItemsBeforeContextMenu;
            }
        }

        IToolboxControl IToolboxContentControlSite.ToolboxControl
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Gets or sets whether contents of the control should be hidden when no <see cref="IFormDesignerControl" />
        /// is set.
        /// </summary>
        [Category("Behavior")]
        [DefaultValue(false)]
        public bool HideContentsWhenNoFormDesignerIsSet
        {
            get
            {
                return hideContentsWhenNoFormDesignerIsSet;
            }
            set
            {
                if (hideContentsWhenNoFormDesignerIsSet == value)
                {
                    return;
                }

                hideContentsWhenNoFormDesignerIsSet = value;
                UpdateContentControlVisibility();
            }
        }

        /// <summary>
        /// Filter to filter out a subset of visible tools if necessary.
        /// </summary>
        public string SearchFilter
        {
            get
            {
                return searchFilter;
            }
            set
            {
                if (searchFilter == value)
                {
                    return;
                }

                searchFilter = value;
                ApplySearchFilter();
            }
        }

        /// <summary>
        /// Gets or sets the back color of the control.
        /// </summary>
        /// <returns>
        /// A <see cref="Color"/> that is the back color of the control. 
        /// The default is the value of the <see cref="SystemColors.Control"/> color.
        /// </returns>
        [DefaultValue(typeof(Color), "Control")]
        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                base.BackColor = value;
            }
        }

        /// <summary>
        /// Gets a search control.
        /// </summary>
        protected ToolboxSearchControl SearchControl { get; private set; }

        private ToolboxSerialization Serialization
        {
            get
            {
                return serialization ?? (serialization = CreateSerialization());
            }
        }

        /// <summary>
        /// Indicates whether <see cref="SearchFilter"/> should be serialized to a text file.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if <see cref="SearchFilter"/> should be serialized; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool ShouldSerializeSearchFilter()
        {
            return !string.IsNullOrEmpty(SearchFilter);
        }

        /// <summary>
        /// Indicates whether <see cref="BackColor"/> should be serialized to a text file.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if <see cref="BackColor"/> should be serialized; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool ShouldSerializeBackColor()
        {
            return BackColor != painter.BackgroundColor;
        }

        /// <summary>
        /// Adds a toolbox category to the toolbox.
        /// </summary>
        /// <param name="categoryName">Category to add.</param>
        public void AddCategory(string categoryName)
        {
            EnsureCategoryDoesntExist(categoryName);

            contentControl.AddCategory(categoryName);
        }

        /// <summary>
        /// Inserts a toolbox category to the toolbox.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="categoryName">Category to insert.</param>
        public void InsertCategory(int index, string categoryName)
        {
            EnsureCategoryDoesntExist(categoryName);

            contentControl.InsertCategory(index, categoryName);
        }

        /// <summary>
        /// Adds an item to the given category.
        /// </summary>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="item">The item.</param>
        public void AddItem(string categoryName, ToolboxItem item)
        {
            AddItem(categoryName, item, true);
        }

        /// <summary>
        /// Inserts an item to the given category with desired index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="item">The item.</param>
        public void InsertItem(int index, string categoryName, ToolboxItem item)
        {
            if (!DoesCategoryExist(categoryName))
            {
                AddCategory(categoryName);
            }

            EnsureItemDoesntExist(categoryName, item);

            ScaleItemImage(item);

            contentControl.InsertItem(index, categoryName, item);
        }

        /// <summary>
        /// Adds toolbox item for the given <paramref name="type"/> to the given category.
        /// </summary>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="type">The type.</param>
        /// <param name="customImage">Image to use instead of default image in <see cref="ToolboxBitmapAttribute"/>.</param>
        public void AddItemForType(string categoryName, Type type, CustomToolboxImage customImage = null)
        {
            var item = new ToolboxItem(type);
            var bitmapHasHighResolution = false;

            if (customImage != null)
            {
                var image = new DisplayScaledImage(() => customImage.Image, () => customImage.ImageHighDpi);
                SetScaledItemBitmap(item, image);
            }
            else
            {
                var bitmap = LoadItemBitmapFromType(type);
                item.Bitmap = bitmap;
                // ToolboxBitmap images larger than 16×16 are treated as high resolution and are
                // not rescaled. Only 16×16 or smaller images pass scaleImage=true.
                // LoadItemBitmapFromType returns null when the type has no image (Mono's controls
                // carry none); the item then has no image.
                bitmapHasHighResolution = bitmap != null && (bitmap.Width > 16 || bitmap.Height > 16);
            }

            // Images from a custom CustomToolboxImage are already scaled through
            // SetScaledItemBitmap, so they are excluded from scaling here.
            AddItem(categoryName, item, customImage == null && !bitmapHasHighResolution);
        }

        /// <summary>
        /// Adds toolbox item for the given <paramref name="type"/> to the given category.
        /// </summary>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="type">The type.</param>
        /// <param name="displayName">Display name to use instead of default one.</param>
        /// <param name="customImage">Image to use instead of default image in <see cref="ToolboxBitmapAttribute"/>.</param>
        public void AddItemForType(string categoryName, Type type, string displayName, CustomToolboxImage customImage = null)
        {
            var item = new ToolboxItem(type);
            item.DisplayName = displayName;
            var bitmapHasHighResolution = false;

            if (customImage != null)
            {
                var image = new DisplayScaledImage(() => customImage.Image, () => customImage.ImageHighDpi);
                SetScaledItemBitmap(item, image);
            }
            else
            {
                var bitmap = LoadItemBitmapFromType(type);
                item.Bitmap = bitmap;
                bitmapHasHighResolution = bitmap != null && (bitmap.Width > 16 || bitmap.Height > 16);
            }

            AddItem(categoryName, item, customImage == null && !bitmapHasHighResolution);
        }

        /// <summary>
        /// Adds all supported items from the given assembly to the given category.
        /// </summary>
        /// <param name="categoryName">Name of the category.</param>
        public void AddItemsFromAssembly(string categoryName, Assembly assembly)
        {
            BeginUpdate();

            try
            {
                var types = AssemblyUtilities.GetExportedTypesSafe(assembly);

                foreach (Type type in types)
                {
                    if (type.IsAbstract || type.IsGenericTypeDefinition)
                        continue;

                    bool istool = typeof(IComponent).IsAssignableFrom(type);
                    // Only concrete, non-generic IComponent types are kept. The second test admits
                    // IComponent itself, but that type is an interface and already fails
                    // IsAbstract.
                    if (!istool && type != typeof(IComponent))
                    {
                        continue;
                    }

                    var toolattr = TypeDescriptor.GetAttributes(type)[typeof(ToolboxItemAttribute)] as ToolboxItemAttribute;

                    // An explicit ToolboxItemAttribute without an item type, as on
                    // ToolboxItem(false), marks the type as excluded from the toolbox.
                    if (toolattr != null && (toolattr.ToolboxItemType == null || toolattr.ToolboxItemTypeName == null))
                    {
                        continue;
                    }

                    var visattr = TypeDescriptor.GetAttributes(type)[typeof(DesignTimeVisibleAttribute)] as DesignTimeVisibleAttribute;

                    if (visattr != null && !visattr.Visible)
                    {
                        continue;
                    }

                    // A public parameterless constructor is required because the designer creates
                    // the component without arguments.
                    var constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.CreateInstance, null, new Type[0], null);

                    if (constructor == null)
                    {
                        continue;
                    }

                    try
                    {
                        AddItemForType(categoryName, type);
                    }
                    catch (ToolboxItemAlreadyExistsException e)
                    {
                        // A duplicate only reports an error and skips that type. Other types in
                        // the assembly are still added.
                        MessageBoxHandler.Show(string.Format("Unable to add toolbox items: {0}", e.Message), StringConsts.ErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            finally
            {
                // EndUpdate runs even on failure so the SuspendLayout from BeginUpdate is always
                // balanced.
                EndUpdate();
            }
        }

        /// <summary>
        /// Calls <see cref="BeginUpdate"/>, should be called before loading toolbox tools.
        /// </summary>
        public void BeginInit()
        {
            BeginUpdate();
        }

        /// <summary>
        /// Suspends displaying of the control, call <see cref="EndUpdate"/> to resume.
        /// </summary>
        public void BeginUpdate()
        {
            SuspendLayout();
            contentControl.BeginUpdate();
        }

        /// <summary>
        /// Removes all the items from given category.
        /// </summary>
        /// <param name="categoryName">Category name which items will be removed.</param>
        public void ClearItemsInCategory(string categoryName)
        {
            EnsureCategoryExists(categoryName);

            contentControl.ClearItemsInCategory(categoryName);
        }

        /// <summary>
        /// Checks if category exist.
        /// </summary>
        /// <param name="categoryName">Category name.</param>
        /// <returns></returns>
        public bool DoesCategoryExist(string categoryName)
        {
            return contentControl.DoesCategoryExist(categoryName);
        }

        /// <summary>
        /// Checks if item exists on the Toolbox.
        /// </summary>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="item">The item.</param>
        /// <returns>True if item exists; otherwise false.</returns>
        public bool DoesItemExist(string categoryName, ToolboxItem item)
        {
            return contentControl.DoesItemExist(categoryName, item);
        }

        /// <summary>
        /// Checks if item exists on the Toolbox.
        /// </summary>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="itemName">Name of the item.</param>
        /// <returns>True if item exists; otherwise false.</returns>
        public bool DoesItemExist(string categoryName, string itemName)
        {
            return contentControl.DoesItemExist(categoryName, itemName);
        }

        /// <summary>
        /// Calls <see cref="EndUpdate"/>, should be called after loading toolbox tools.
        /// </summary>
        public void EndInit()
        {
            EndUpdate();
        }

        /// <summary>
        /// Resumes displaying of the control after <see cref="BeginUpdate"/> call.
        /// </summary>
        public void EndUpdate()
        {
            contentControl.EndUpdate();
            // ResumeLayout runs before Relayout so the forced layout sees the final content size.
            // BeginUpdate and EndUpdate calls must be paired.
            ResumeLayout();

            Relayout(null, 0);
        }

        /// <summary>
        /// Fills standard .NET Framework items into the toolbox.
        /// </summary>
        /// <param name="useMetroIcons">If <c>true</c> will use Metro icons; otherwise <c>false</c>.</param>
        public void FillWithStandardItems(bool useMetroIcons)
        {
            BeginUpdate();

            try
            {
                foreach (var category in ToolboxStandardItems.TypesByCategoryName)
                {
                    foreach (Type type in category.Value)
                    {
                        CustomToolboxImage customImage = null;

                        if (useMetroIcons)
                        {
                            customImage = TryLoadMetroIconForStandardItem(type.Name);
                        }

                        AddItemForType(category.Key, type, customImage);
                    }
                }
            }
            finally
            {
                EndUpdate();
            }
        }

        /// <summary>
        /// Returns all toolbox items.
        /// </summary>
        public ToolboxItemCollection GetAllTools()
        {
            return new ToolboxItemCollection(contentControl.AllItems);
        }

        /// <summary>
        /// Gets toolbox items for the specific category.
        /// </summary>
        /// <param name="category"></param>
        /// <returns></returns>
        public ToolboxItemCollection GetToolsFromCategory(string category)
        {
            return new ToolboxItemCollection(contentControl.GetToolsFromCategory(category));
        }

        /// <summary>
        /// Returns whether a category is collapsed.
        /// </summary>
        /// <param name="categoryName"></param>
        public bool IsCategoryCollapsed(string categoryName)
        {
            EnsureCategoryExists(categoryName);

            return contentControl.IsCategoryCollapsed(categoryName);
        }

        void IToolboxContentControlSite.OnContentPreferredSizeChanged(Control controlToScrollTo, int scrollToVerticalOffset)
        {
            Relayout(controlToScrollTo, scrollToVerticalOffset);
        }

        void IToolboxContentControlSite.PlaceItemAtDefaultLocation(ToolboxItem item)
        {
            // Handlers of PlaceItemAtDefaultLocation may set Handled to replace the default
            // placement through the root designer's IToolboxUser.ToolPicked.
            if (PlaceItemAtDefaultLocation != null)
            {
                var args = new PlaceToolboxItemAtDefaultLocationEventArgs(item);
                PlaceItemAtDefaultLocation(this, args);

                if (args.Handled)
                {
                    return;
                }
            }

            var designerHost = DesignerHost;

            if (designerHost == null)
            {
                return;
            }

            var toolboxUser = designerHost.GetDesigner(designerHost.RootComponent) as IToolboxUser;

            if (toolboxUser != null)
            {
                toolboxUser.ToolPicked(item);
            }
        }

        /// <summary>
        /// Removes toolbox category from the toolbox.
        /// </summary>
        /// <param name="categoryName">Category name to remove.</param>
        public void RemoveCategory(string categoryName)
        {
            EnsureCategoryExists(categoryName);

            contentControl.RemoveCategory(categoryName);
        }

        /// <summary>
        /// Removes an item from the Toolbox in the specified category.
        /// </summary>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="item">The item.</param>
        public void RemoveItem(string categoryName, ToolboxItem item)
        {
            EnsureItemExists(categoryName, item);

            contentControl.RemoveItem(categoryName, item);
        }

        /// <summary>
        /// Selects pointer item. So nothing will be inserted when user clicks on form.
        /// </summary>
        public void SelectPointer()
        {
            SelectedCategory = null;
        }

        DataObject IToolboxContentControlSite.SerializeItemForDragAndDrop(ToolboxItem item)
        {
            // Without a designer host no IToolboxService can be resolved, so drag data falls back
            // to a DataObject that wraps the item directly.
            if (DesignerHost == null)
            {
                return CreateItemDataObjectForNoDesigner(item);
            }

            return DesignerHost.Resolve<IToolboxService>().SerializeToolboxItem(item) as DataObject;
        }

        /// <summary>
        /// Collapses or expands category.
        /// </summary>
        /// <param name="categoryName">Category name.</param>
        /// <param name="collapsed">Whether to collapse or expand.</param>
        public void SetCategoryCollapsed(string categoryName, bool collapsed)
        {
            EnsureCategoryExists(categoryName);

            contentControl.SetCategoryCollapsed(categoryName, collapsed);
        }

        /// <summary>
        /// Sets selected tool in the toolbox.
        /// </summary>
        /// <param name="categoryName">Category name.</param>
        /// <param name="item">Item in the category or <c>null</c> for pointer.</param>
        public void SetSelectedItem(string categoryName, ToolboxItem item)
        {
            if (item != null)
            {
                EnsureItemExists(categoryName, item);
            }
            else
            if (categoryName != null)
            {
                // A null item means the pointer. A null category is allowed and clears the
                // selection, which is how SelectPointer works.
                EnsureCategoryExists(categoryName);
            }

            contentControl.SetSelectedItem(categoryName, item);
        }

        /// <summary>
        /// Edits the specified category.
        /// </summary>
        /// <param name="name">Category name.</param>
        public void EditCategory(string name)
        {
            contentControl.EditCategory(name);
        }

        /// <summary>
        /// Edits the selected item.
        /// </summary>
        public void EditItem()
        {
            contentControl.EditItem();
        }

        /// <summary>
        /// Renames the category.
        /// </summary>
        /// <param name="oldName">Old name.</param>
        /// <param name="newName">New name.</param>
        public void RenameCategory(string oldName, string newName)
        {
            contentControl.RenameCategory(oldName, newName);
        }

        /// <summary>
        /// Moves the item in the given category's items.
        /// </summary>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="item">The item.</param>
        /// <param name="positionDifference">The position difference. Use plus to move down, and minus to move up.</param>
        public void MoveItem(string categoryName, ToolboxItem item, int positionDifference)
        {
            var itemsInCategory = GetToolsFromCategory(categoryName);
            // IndexOf returns -1 for a missing item, so the target index is off by one. The range
            // check then rejects targets outside the list, and RemoveItem still throws for unknown
            // items.
            var index = itemsInCategory.IndexOf(item) + positionDifference;

            if (index < 0 || index >= itemsInCategory.Count)
            {
                return;
            }

            // Removing before inserting means the index refers to the list without the item.
            // Moving the 2nd of 4 items by +2 gives index 3, which is the last slot.
            RemoveItem(categoryName, item);
            InsertItem(index, categoryName, item);
        }

        /// <summary>
        /// Moves the category.
        /// </summary>
        /// <param name="categoryName">Category name.</param>
        /// <param name="positionDifference">The position difference. Use plus to move down, and minus to move up.</param>
        public void MoveCategory(string categoryName, int positionDifference)
        {
            contentControl.MoveCategory(categoryName, positionDifference);
        }

        /// <summary>
        /// Scroll control to specified category name.
        /// </summary>
        /// <param name="categoryName"></param>
        public void ScrollToCategory(string categoryName)
        {
            EnsureCategoryExists(categoryName);

            contentControl.ScrollToCategory(categoryName);
        }

        /// <summary>
        /// Scroll control to specified item.
        /// </summary>
        /// <param name="categoryName"></param>
        /// <param name="item"></param>
        public void ScrollToItem(string categoryName, ToolboxItem item)
        {
            EnsureItemExists(categoryName, item);

            contentControl.ScrollToItem(categoryName, item);
        }

        /// <summary>
        /// Resets the Toolbox back to its default state.
        /// </summary>
        public void Reset()
        {
            RemoveAllCategories();

            if (AutoFillWithStandardItems)
            {
                FillWithStandardItems(UseMetroIconsForStandardItems);
            }
        }

        /// <summary>
        /// Removes all categories from the toolbox.
        /// </summary>
        public void RemoveAllCategories()
        {
            BeginUpdate();

            try
            {
                // CategoryNames returns a new collection, so removing categories while iterating
                // does not modify the collection being enumerated.
                foreach (string categoryName in CategoryNames)
                {
                    RemoveCategory(categoryName);
                }
            }
            finally
            {
                EndUpdate();
            }
        }

        /// <summary>
        /// Serializes the current Toolbox data.
        /// </summary>
        /// <param name="stream">The stream to serialize the data to.</param>
        public void Save(Stream stream)
        {
            Serialization.Save(this, stream);
        }

        /// <summary>
        /// Deserializes the current Toolbox data.
        /// </summary>
        /// <param name="stream">The stream to serialize the data from.</param>
        public void Load(Stream stream)
        {
            // The stream is parsed before any existing category is removed. If Load throws, the
            // current toolbox stays intact.
            var loadedCategories = Serialization.Load(stream);
            RemoveAllCategories();

            BeginUpdate();

            try
            {
                foreach (var category in loadedCategories)
                {
                    AddCategory(category.Name);

                    foreach (var item in category.Items)
                    {
                        AddLoadedItem(category.Name, item.Type, item.ToolboxItem);
                    }
                }
            }
            finally
            {
                EndUpdate();
            }
        }

        /// <summary>
        /// Applies search enabled states.
        /// </summary>
        protected virtual void ApplySearchEnabled()
        {
            SearchControl.Visible = SearchEnabled;
        }

        /// <summary>
        /// Creates <see cref="DataObject"/> for given item on the toolbox when <see cref="DesignerHost"/> is <c>null</c>.
        /// </summary>
        protected virtual DataObject CreateItemDataObjectForNoDesigner(ToolboxItem item)
        {
            return new DataObject(item);
        }

        /// <summary>
        /// Creates new instance of the <see cref="ToolboxSerialization"/> class.
        /// </summary>
        /// <returns></returns>
        protected virtual ToolboxSerialization CreateSerialization()
        {
            return new ToolboxSerialization();
        }

        /// <summary>
        /// Creates a new instance of the <see cref="ToolboxContentControl"/> class.
        /// </summary>
        /// <returns></returns>
        protected virtual ToolboxContentControl CreateContentControl()
        {
            return new ToolboxContentControl(this);
        }

        /// <summary>
        /// Creates a new instance of the <see cref="ToolboxSearchControl"/> class.
        /// </summary>
        /// <returns></returns>
        protected virtual ToolboxSearchControl CreateSearchControl()
        {
            return new ToolboxSearchControl(this);
        }

        /// <summary>
        /// Override in derived classes to customize the default painter.
        /// </summary>
        protected virtual IToolboxPainter CreateDefaultPainter()
        {
            return new VisualStudioToolboxPainter();
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="ToolboxControl"/> control and its child controls and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                // The listener is registered in the constructor with a global hook, so it must be
                // unregistered here. Otherwise the hook keeps referencing this disposed control.
                InputSpy.UnregisterListener(mouseWheelCapturer);
            }
        }

        /// <summary>
        /// Raises the <see cref="Control.VisibleChanged" /> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.EventArgs" /> that contains the event data.</param>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            // The first time the control is shown at run time, an empty toolbox is filled through
            // Reset. This never happens in the designer, so the standard items are not persisted
            // into the form.
            if (!IsInDesignMode() && !shownOnce)
            {
                shownOnce = true;

                if (CategoryNames.Count == 0)
                {
                    Reset();
                }
            }
        }

        protected override Point ScrollToControl(Control activeControl)
        {
            // Returning the current display location suppresses the automatic scroll WinForms
            // performs when a child gains focus, so clicking an item does not make the view jump.
            if (!allowScrollToControl)
            {
                return DisplayRectangle.Location;
            }

            return base.ScrollToControl(activeControl);
        }

        /// <inheritdoc/>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            if (e.Button == MouseButtons.Right)
            {
                SelectItemUnderCursorAndShowContextMenu();
            }
        }

        /// <summary>
        /// The menu is created lazily on first use and reused afterwards. It is shown at the
        /// current screen mouse position.
        /// </summary>
        protected virtual void ShowContextMenu()
        {
            if (contextMenu == null)
            {
                contextMenu = CreateContextMenu();
            }

            contextMenu.ShowContextMenu(MousePosition);
        }

        /// <summary>
        /// Creates <see cref="ToolboxContextMenu"/> for this control.
        /// </summary>
        protected virtual ToolboxContextMenu CreateContextMenu()
        {
            return new ToolboxContextMenu(this);
        }

        private static void SetScaledItemBitmap(ToolboxItem item, DisplayScaledImage image)
        {
            // This records that the bitmap is already display-scaled, so ScaleItemImage skips it.
            // Properties.Add throws if the key is already present, so this must be called at most
            // once per item.
            item.Bitmap = (Bitmap)image.Image;

            // We need to indicate that bitmap was scaled already.
            // Without the flag it is scaled again and we get artifacts.
            item.Properties.Add(ItemImageWasScaledPropertyKey, true);
        }

        private void ApplySearchFilter()
        {
            // Drawing is suspended around filtering so items hidden and shown one by one do not
            // flicker.
            ControlUtilities.SuspendDrawing(scrollingPanel);
            contentControl.ApplySearchFilter(searchFilter);
            ControlUtilities.ResumeDrawing(scrollingPanel);
        }

        private void AddLoadedItem(string categoryName, Type type, ToolboxItem item)
        {
            CustomToolboxImage customImage = null;

            if (UseMetroIconsForStandardItems)
            {
                customImage = TryLoadMetroIconForStandardItem(type.Name);
            }

            try
            {
                // A duplicate display name raises ToolboxItemAlreadyExistsException, which is
                // swallowed here, so loading continues past repeated items.
                AddItemForType(categoryName, type, item.DisplayName, customImage);
            }
            catch (ToolboxItemAlreadyExistsException)
            {
                // Item was already loaded as a standard item from .NET Framework
            }
        }

        private Bitmap LoadItemBitmapFromType(Type type)
        {
            if (TypeDescriptor.GetAttributes(type)[typeof(ToolboxBitmapAttribute)] is ToolboxBitmapAttribute attribute)
            {
                return attribute.GetImage(type) as Bitmap;
            }

            return null;
        }

        private void UpdateContentControlVisibility()
        {
            if (HideContentsWhenNoFormDesignerIsSet)
            {
                // Content is hidden only when the option is enabled and no designer is attached.
                // Otherwise it is always visible.
                contentControl.Visible = formDesignerControl != null;
            }
            else
            {
                contentControl.Visible = true;
            }
        }

        private void AddItem(string categoryName, ToolboxItem item, bool scaleImage)
        {
            if (!DoesCategoryExist(categoryName))
            {
                AddCategory(categoryName);
            }

            // The duplicate check in this overload is by display name, while InsertItem checks by
            // item. Two types with the same DisplayName in a category therefore collide here.
            EnsureItemDoesntExist(categoryName, item.DisplayName);

            if (scaleImage)
            {
                ScaleItemImage(item);
            }

            contentControl.AddItem(categoryName, item);
        }

        private void ScaleItemImage(ToolboxItem item)
        {
            // A missing bitmap or an image that is already scaled is left untouched. Scaling twice
            // causes visual artifacts.
            if (item.Bitmap == null || item.Properties.Contains(ItemImageWasScaledPropertyKey))
            {
                return;
            }

            var image = new DisplayScaledImage(() => item.Bitmap, () => null);
            SetScaledItemBitmap(item, image);
        }

        private void ApplyPainter()
        {
            // At design time BackColor is not forced, so a color chosen in the designer is kept.
            // ShouldSerializeBackColor compares against painter.BackgroundColor.
            if (LicenseManager.UsageMode != LicenseUsageMode.Designtime)
            {
                BackColor = painter.BackgroundColor;
            }

            Refresh();
        }

        private void EnsureCategoryDoesntExist(string categoryName)
        {
            if (DoesCategoryExist(categoryName))
            {
                throw new Exception("Toolbox category with this name already exists: " + categoryName);
            }
        }

        private void EnsureCategoryExists(string categoryName)
        {
            if (!DoesCategoryExist(categoryName))
            {
                throw new Exception("Toolbox category with this name does not exist: " + categoryName);
            }
        }

        private void EnsureItemDoesntExist(string categoryName, ToolboxItem item)
        {
            EnsureCategoryExists(categoryName);

            if (DoesItemExist(categoryName, item))
            {
                throw new ToolboxItemAlreadyExistsException("Toolbox item already exists.");
            }
        }

        private void EnsureItemDoesntExist(string categoryName, string itemName)
        {
            EnsureCategoryExists(categoryName);

            if (DoesItemExist(categoryName, itemName))
            {
                throw new ToolboxItemAlreadyExistsException("Toolbox item already exists.");
            }
        }

        private void EnsureItemExists(string categoryName, ToolboxItem item)
        {
            EnsureCategoryExists(categoryName);

            if (!DoesItemExist(categoryName, item))
            {
                throw new Exception("Toolbox item does not exist.");
            }
        }

        private void InitializeContentControl()
        {
            contentControl = CreateContentControl();

            scrollingPanel = new ToolboxScrollingPanel(contentControl);
            Controls.Add(scrollingPanel);
            scrollingPanel.Dock = DockStyle.Fill;
        }

        private void InitializeSearchControl()
        {
            SearchControl = CreateSearchControl();
            Controls.Add(SearchControl);
            SearchControl.Dock = DockStyle.Top;

            ApplySearchEnabled();
        }

        private void InitializeMouseWheelCapturer()
        {
            // Mouse input is received through a global InputSpy hook, not only through this
            // control's own messages. This lets wheel events over child controls scroll the panel
            // and right clicks reach OnMouseUp.
            mouseWheelCapturer = new MouseWheelCapturer(
                this,
                e => scrollingPanel.RaiseMouseWheel(e),
                e =>
                {
                    OnMouseUp(e);
                    // Returning true for right button events tells InputSpy the event was
                    // consumed, so the normal right-click handling of the child under the cursor
                    // does not also run. Other buttons pass through.
                    return e.Button == MouseButtons.Right;
                });

            InputSpy.RegisterListener(mouseWheelCapturer);
        }

        private void InitializePointerItem()
        {
            pointer = new ToolboxItem();
            pointer.DisplayName = "<Pointer>";

            // This bitmap should be empty
            pointer.Bitmap = new Bitmap(16, 16);
        }

        private bool IsInDesignMode()
        {
            if (Site != null)
            {
                var host = Site.GetService(typeof(IDesignerHost)) as IDesignerHost;

                if (host != null)
                {
                    // This reads the design mode of the root component's site, so the check works
                    // when the toolbox is nested inside another designed component.
                    return host.RootComponent.Site.DesignMode;
                }
            }

            return false;
        }

        private void ScrollToPosition(int position)
        {
            // A temporary 1-pixel-high control is placed at the target Y as an anchor for
            // ScrollControlIntoView, then disposed. The using block removes it so no stray child
            // remains.
            using (var control = new Control())
            {
                control.Parent = this;
                control.Height = 1;
                control.Top = position;

                scrollingPanel.ScrollControlIntoView(control);
            }
        }

        private void Relayout(Control controlToScrollTo, int scrollToVerticalOffset)
        {
            // Layout is performed twice in a row. Removing the second call may change the final
            // layout of the scrolling panel, so keep both when editing.
            scrollingPanel.PerformLayout();
            scrollingPanel.PerformLayout();

            if (controlToScrollTo != null)
            {
                // ScrollToControl is overridden to keep the current position unless this flag is
                // set. Only this explicit scroll may move the view, and the finally block restores
                // the flag even if scrolling throws.
                allowScrollToControl = true;

                try
                {
                    if (scrollToVerticalOffset == 0)
                    {
                        scrollingPanel.ScrollControlIntoView(controlToScrollTo);
                    }
                    else
                    {
                        // Converts a point offsetVertical pixels below the top of
                        // controlToScrollTo into this control's client coordinates. For example, a
                        // control at client Y 120 with an offset of 30 scrolls to position 150.
                        ScrollToPosition(PointToClient(controlToScrollTo.PointToScreen(new Point(0, scrollToVerticalOffset))).Y);
                    }
                }
                finally
                {
                    allowScrollToControl = false;
                }
            }
        }

        private void SetDefaultPainter()
        {
            Painter = CreateDefaultPainter();
        }

        private CustomToolboxImage TryLoadMetroIconForStandardItem(string typeName)
        {
            // The resource name follows the pattern namespace + type name + ".png", for example
            // MetroToolboxIcons.Button.png for typeName "Button".
            var normalIconStream = typeof(ToolboxControl).Assembly.GetManifestResourceStream($"Veldevik.FormDesigner.WinForms.Classes.Toolbox.MetroToolboxIcons.{typeName}.png");
            var highDpiIconStream = typeof(ToolboxControl).Assembly.GetManifestResourceStream($"Veldevik.FormDesigner.WinForms.Classes.Toolbox.MetroToolboxIcons.HighDpi.{typeName}_HighDpi.png");

            if (normalIconStream == null && highDpiIconStream == null)
            {
                return null;
            }

            // Returns null only when both resource streams are missing. If just one exists,
            // Image.FromStream receives null for the other.
            return new CustomToolboxImage(Image.FromStream(normalIconStream), Image.FromStream(highDpiIconStream));
        }

        private void SelectItemUnderCursorAndShowContextMenu()
        {
            // Right clicks outside the scrolling panel, for example on the search box, neither
            // select anything nor open the menu.
            if (!scrollingPanel.RectangleToScreen(scrollingPanel.ClientRectangle).Contains(MousePosition))
            {
                return;
            }

            // We need to simulate mouse left click because item under cursor
            // won't be selected if right-click was used.
            selectingItemsBeforeContextMenu = true;
            // While selectingItemsBeforeContextMenu is true, CategoryExpandToggleByMouseAllowed
            // returns false, so this synthetic click selects an item but cannot toggle a category
            // header.
            MouseUtilities.SimulateMouseLeftButtonClick();

            // To prevent selection problems and do the job consistently we use a timer.
            if (showContextMenuTimer == null)
            {
                // Interval of 1 ms defers the menu to the next timer tick, so the simulated left
                // click is processed and the item under the cursor is selected before the menu
                // opens. The timer is created once and reused on later right clicks.
                showContextMenuTimer = new Timer() { Interval = 1 };

                showContextMenuTimer.Tick += (o, ea) =>
                {
                    // Stop first so the one-shot tick does not repeat. Clearing the flag here lets
                    // category expand/collapse by mouse work again only after the simulated click
                    // has been handled.
                    showContextMenuTimer.Stop();
                    selectingItemsBeforeContextMenu = false;

                    ShowContextMenu();
                };
            }

            showContextMenuTimer.Start();
        }

        private class MouseWheelCapturer : IInputSpyMouseListener
        {
            private Control control;
            private Action<MouseEventArgs> onMouseWheel;
            private Func<MouseEventArgs, bool> onMouseUp;

            public MouseWheelCapturer(Control control, Action<MouseEventArgs> onMouseWheel, Func<MouseEventArgs, bool> onMouseUp)
            {
                this.control = control;
                this.onMouseWheel = onMouseWheel;
                this.onMouseUp = onMouseUp;
            }

            public bool OnInputSpyMouseDown(InputSpyMouseEventArgs e)
            {
                return false;
            }

            public bool OnInputSpyMouseMove(InputSpyMouseEventArgs e)
            {
                return false;
            }

            public bool OnInputSpyMouseUp(InputSpyMouseEventArgs e)
            {
                if (IsMouseOutsideOfControl(e))
                {
                    return false;
                }

                return onMouseUp(e);
            }

            public bool OnInputSpyMouseWheel(InputSpyMouseEventArgs e)
            {
                if (IsMouseOutsideOfControl(e))
                {
                    return false;
                }

                onMouseWheel(e);
                // Wheel events are forwarded but never consumed, so the target window still
                // receives them.
                return false;
            }

            private bool IsMouseOutsideOfControl(InputSpyMouseEventArgs e)
            {
                // The event is inside the control when it targets this control's handle or any
                // descendant handle. Reading Handle creates the handle if it does not exist yet.
                return (e.WindowHandle != control.Handle) && !ControlUtilities.IsChildHandle(control, e.WindowHandle);
            }
        }
    }
}

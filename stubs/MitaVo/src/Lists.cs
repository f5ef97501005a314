// Stand-in for the maker's MitaVo UI toolkit: list, combo, list view and tree controls.
// They keep items, selection and checked/expanded state and raise their events; nothing is drawn.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Veldevik.Drawing;

namespace MitaVo
{
    public class ListControlItem
    {
        private bool isChecked;

        public ListControlItem()
        {
        }

        public ListControlItem(string text)
        {
            Text = text;
        }

        public ListControlItem(string value, object userObject)
        {
            Text = value;
            Value = userObject;
        }

        public string Text { get; set; } = string.Empty;
        public string DisplayText { get; set; }
        public object Value { get; set; }
        public object Tag { get; set; }
        public int ImageIndex { get; set; } = -1;
        public Image Image { get; set; }
        public Color ForegroundColor { get; set; }
        public bool HideSelection { get; set; }

        /// <summary>Setting it raises the owning list's CheckedChanged.</summary>
        public bool IsChecked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                OwnerList?.RaiseCheckedChanged(this);
            }
        }

        internal VirtualListBox OwnerList { get; set; }

        public override string ToString() => DisplayText ?? Text;
    }

    /// <summary>Items with a selection of any number of them.</summary>
    public abstract class ListControlBase<TItem> : Control
        where TItem : class
    {
        private readonly List<TItem> selected = new();

        protected ListControlBase()
        {
            Items.ItemRemoved += item =>
            {
                if (selected.Remove(item))
                    OnSelectionChanged();
            };
            Items.ItemAdded += OnItemAdded;
        }

        public event EventHandler SelectionChanged;

        public NotifyCollection<TItem> Items { get; } = new();

        public bool MultipleSelection { get; set; } = true;

        public IReadOnlyList<TItem> SelectedItems => Items.Where(selected.Contains).ToList();

        public IReadOnlyList<int> SelectedIndices => Items.Select((x, i) => (x, i)).Where(p => selected.Contains(p.x)).Select(p => p.i).ToList();

        public TItem SelectedItem
        {
            get => SelectedItems.FirstOrDefault();
            set
            {
                if (value is null)
                {
                    ClearSelected();
                    return;
                }

                if (selected.Count == 1 && selected[0] == value)
                    return;
                if (!Items.Contains(value))
                    throw new ArgumentException("The item is not in the list.", nameof(value));
                selected.Clear();
                selected.Add(value);
                OnSelectionChanged();
            }
        }

        public int SelectedIndex
        {
            get => SelectedItem is { } item ? Items.IndexOf(item) : -1;
            set => SelectedItem = value >= 0 && value < Items.Count ? Items[value] : null;
        }

        public bool IsSelected(int index) => index >= 0 && index < Items.Count && selected.Contains(Items[index]);

        public void SetSelected(int index, bool value)
        {
            if (index < 0 || index >= Items.Count)
                throw new ArgumentOutOfRangeException(nameof(index));
            var item = Items[index];
            if (value == selected.Contains(item))
                return;
            if (value)
            {
                if (!MultipleSelection)
                    selected.Clear();
                selected.Add(item);
            }
            else
            {
                selected.Remove(item);
            }

            OnSelectionChanged();
        }

        public void ClearSelected()
        {
            if (selected.Count == 0)
                return;
            selected.Clear();
            OnSelectionChanged();
        }

        public void SelectAll()
        {
            foreach (var item in Items)
            {
                if (!selected.Contains(item))
                    selected.Add(item);
            }

            OnSelectionChanged();
        }

        protected virtual void OnItemAdded(TItem item)
        {
        }

        protected virtual void OnSelectionChanged() => SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    public class VirtualListBox : ListControlBase<ListControlItem>
    {
        public VirtualListBox()
        {
            Items.ItemRemoved += item =>
            {
                if (item.OwnerList == this)
                    item.OwnerList = null;
            };
        }

        public event EventHandler CheckedChanged;

        public bool CheckBoxVisible { get; set; }

        internal void RaiseCheckedChanged(ListControlItem item) => CheckedChanged?.Invoke(this, EventArgs.Empty);

        protected override void OnItemAdded(ListControlItem item) => item.OwnerList = this;
    }

    public interface IComboBoxItemPainter
    {
        SizeD GetSize(ComboBox sender, int index);
        void Paint(ComboBox sender, Graphics dc, RectD rect, int index);
    }

    public class DefaultItemPainter : IComboBoxItemPainter
    {
        public SizeD GetSize(ComboBox sender, int index) => new SizeD(-1, -1);
        public void Paint(ComboBox sender, Graphics dc, RectD rect, int index) { }
    }

    public class ComboBoxItemPaintDefaults
    {
        public bool SelectionUnderImage { get; set; } = true;
    }

    public class ComboBox : ListControlBase<ListControlItem>
    {
        public ComboBox()
        {
            MultipleSelection = false;
        }

        public bool IsEditable { get; set; } = true;
        public IComboBoxItemPainter ItemPainter { get; set; }
        public bool OwnerDrawItem { get; set; }
        public bool OwnerDrawItemBackground { get; set; }
        public ComboBoxItemPaintDefaults OwnerDrawItemDefaults { get; } = new();
        public int TextSelectionStart { get; private set; }
        public int TextSelectionLength { get; private set; }

        public void SelectTextRange(int start, int length)
        {
            TextSelectionStart = Math.Clamp(start, 0, Text.Length);
            TextSelectionLength = Math.Clamp(length, 0, Text.Length - TextSelectionStart);
        }

        public void SelectAllText() => SelectTextRange(0, Text.Length);

        protected override void OnSelectionChanged()
        {
            if (SelectedItem is { } item)
                Text = item.Text;
            base.OnSelectionChanged();
        }
    }

    public class ListViewItem
    {
        public ListViewItem()
        {
        }

        public ListViewItem(string text)
        {
            Cells.Add(text);
        }

        public ListViewItem(string[] cells)
        {
            Cells.AddRange(cells);
        }

        public List<string> Cells { get; } = new();
        public string Text => Cells.Count > 0 ? Cells[0] : string.Empty;
        public object Tag { get; set; }
        public int ImageIndex { get; set; } = -1;
        public override string ToString() => string.Join(" | ", Cells);
    }

    public class ListViewColumn
    {
        public ListViewColumn()
        {
        }

        public ListViewColumn(string title)
        {
            Title = title;
        }

        public string Title { get; set; }
        public double Width { get; set; }
        public double MinAutoWidth { get; set; }
        public ListViewColumnWidthMode WidthMode { get; set; }
    }

    public class ListView : ListControlBase<ListViewItem>
    {
        public ListViewView View { get; set; } = ListViewView.List;
        public NotifyCollection<ListViewColumn> Columns { get; } = new();
        public ImageList SmallImageList { get; set; }
        public ImageList LargeImageList { get; set; }
    }

    public class TreeControlEventArgs : BaseEventArgs
    {
        public TreeControlEventArgs(TreeControlItem item)
        {
            Item = item;
        }

        public TreeControlItem Item { get; }
    }

    public class TreeControlCancelEventArgs : CancelEventArgs
    {
        public TreeControlCancelEventArgs(TreeControlItem item)
        {
            Item = item;
        }

        public TreeControlItem Item { get; }
    }

    public class TreeControlItem : ListControlItem
    {
        private readonly List<TreeControlItem> items = new();
        private TreeControlItem parentItem;
        private bool isExpanded;

        public TreeControlItem()
        {
        }

        public TreeControlItem(string text)
            : base(text)
        {
        }

        public DrawLabelFlags LabelFlags { get; set; }

        /// <summary>The parent item; null for the items at the top of the tree.</summary>
        public TreeControlItem Parent => parentItem is { IsRoot: false } ? parentItem : null;

        public virtual IReadOnlyList<TreeControlItem> Items => items;

        public int ItemCount => Items.Count;

        public bool HasItems => ItemCount > 0;

        public bool IsExpanded => isExpanded;

        public VirtualTreeControl Owner
        {
            get
            {
                var item = this;
                while (item.parentItem != null)
                    item = item.parentItem;
                return item.RootOwner;
            }
        }

        internal VirtualTreeControl RootOwner { get; set; }

        internal bool IsRoot => RootOwner != null;

        public TreeControlItem GetItem(int index) => index >= 0 && index < Items.Count ? Items[index] : null;

        public void Add(TreeControlItem item) => Insert(Items.Count, item);

        public virtual void Insert(int index, TreeControlItem item)
        {
            item.parentItem?.Remove(item);
            item.parentItem = this;
            items.Insert(index, item);
            Owner?.OnTreeChanged();
        }

        public void Remove(TreeControlItem item)
        {
            if (!items.Remove(item))
                return;
            item.parentItem = null;
            Owner?.OnTreeChanged();
        }

        public void Clear()
        {
            if (items.Count == 0)
                return;
            foreach (var item in items)
                item.parentItem = null;
            items.Clear();
            Owner?.OnTreeChanged();
        }

        /// <summary>Raises the tree's BeforeExpand (which may cancel) and AfterExpand.</summary>
        public void Expand()
        {
            if (isExpanded)
                return;
            var owner = Owner;
            if (owner != null && !owner.RaiseBeforeExpand(this))
                return;
            isExpanded = true;
            owner?.OnTreeChanged();
            owner?.RaiseAfterExpand(this);
        }

        public void Collapse()
        {
            if (!isExpanded)
                return;
            isExpanded = false;
            var owner = Owner;
            owner?.OnTreeChanged();
            owner?.RaiseAfterCollapse(this);
        }
    }

    /// <summary>
    /// A tree shown as a list: <see cref="ListBox"/> holds the visible rows (the items whose
    /// parents are expanded) and the selection.
    /// </summary>
    public class VirtualTreeControl : Control
    {
        public VirtualTreeControl()
        {
            RootItem = new TreeControlItem { RootOwner = this };
            ListBox = new VirtualListBox { Parent = this, HasBorder = false, MultipleSelection = false };
            ListBox.SelectionChanged += (s, e) => SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler SelectionChanged;
        public event EventHandler<TreeControlCancelEventArgs> BeforeExpand;
        public event EventHandler<TreeControlEventArgs> AfterExpand;
        public event EventHandler<TreeControlEventArgs> AfterCollapse;

        public TreeControlItem RootItem { get; }
        public VirtualListBox ListBox { get; }
        public ImageList ImageList { get; set; }

        public TreeControlItem SelectedItem
        {
            get => ListBox.SelectedItem as TreeControlItem;
            set
            {
                if (value != null)
                {
                    for (var p = value.Parent; p != null; p = p.Parent)
                        p.Expand();
                    SyncRows();
                }

                ListBox.SelectedItem = value;
            }
        }

        /// <summary>The rows shown, top to bottom.</summary>
        public IReadOnlyList<TreeControlItem> VisibleItems => ListBox.Items.Cast<TreeControlItem>().ToList();

        public void Add(TreeControlItem item, bool select = false)
        {
            RootItem.Add(item);
            if (select)
                SelectedItem = item;
        }

        public void Clear() => RootItem.Clear();

        /// <summary>There is no mouse: the item under the pointer is taken to be the selected one.</summary>
        public TreeControlItem GetNodeAtMouseCursor() => SelectedItem;

        internal bool RaiseBeforeExpand(TreeControlItem item)
        {
            var e = new TreeControlCancelEventArgs(item);
            BeforeExpand?.Invoke(this, e);
            return !e.Cancel;
        }

        internal void RaiseAfterExpand(TreeControlItem item) => AfterExpand?.Invoke(this, new TreeControlEventArgs(item));

        internal void RaiseAfterCollapse(TreeControlItem item) => AfterCollapse?.Invoke(this, new TreeControlEventArgs(item));

        internal void OnTreeChanged()
        {
            if (!InUpdates)
                SyncRows();
        }

        protected override void OnEndUpdate() => SyncRows();

        private void SyncRows()
        {
            lock (App.UILock)
            {
                var rows = new List<TreeControlItem>();
                void AddRows(TreeControlItem parent)
                {
                    foreach (var item in parent.Items)
                    {
                        rows.Add(item);
                        if (item.IsExpanded)
                            AddRows(item);
                    }
                }

                AddRows(RootItem);
                if (rows.SequenceEqual(ListBox.Items.Cast<TreeControlItem>()))
                    return;

                var selected = ListBox.SelectedItems;
                ListBox.Items.Clear();
                ListBox.Items.AddRange(rows);
                foreach (var item in selected)
                {
                    int index = ListBox.Items.IndexOf(item);
                    if (index >= 0)
                        ListBox.SetSelected(index, true);
                }
            }
        }
    }
}

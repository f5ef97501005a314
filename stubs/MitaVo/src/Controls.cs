// Stand-in for the maker's MitaVo UI toolkit: the control base and simple controls.
// Controls keep their state and raise their events; nothing is drawn and no window opens.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Veldevik.Drawing;

namespace MitaVo
{
    /// <summary>A list that tells its owner about every change.</summary>
    public class NotifyCollection<T> : Collection<T>
    {
        public event EventHandler Changed;
        public event Action<T> ItemAdded;
        public event Action<T> ItemRemoved;

        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
                Add(item);
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            ItemAdded?.Invoke(item);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            ItemRemoved?.Invoke(item);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        protected override void SetItem(int index, T item)
        {
            var old = this[index];
            base.SetItem(index, item);
            ItemRemoved?.Invoke(old);
            ItemAdded?.Invoke(item);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        protected override void ClearItems()
        {
            var old = this.ToArray();
            base.ClearItems();
            foreach (var item in old)
                ItemRemoved?.Invoke(item);
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class AbstractControl : BaseObject, IDisposableObject
    {
        private static AbstractControl focusedControl;
        private readonly NotifyCollection<Control> children = new();
        private Control parent;
        private string text = string.Empty;
        private bool enabled = true;
        private bool visible = true;
        private int updateCount;
        private bool disposingOrDisposed;
        private double height;
        private double width;
        private ControlCollection controls;
        private ContextMenuStrip contextMenuStrip;
        private readonly Dictionary<bool, ScrollBarInfo> scrollBars = new();

        public static Font DefaultMonoFont { get; set; } = new Font(FontFamily.GenericMonospace, 10);
        public static Font DefaultFont { get; set; } = new Font(FontFamily.GenericSansSerif, 9);

        public event EventHandler TextChanged;
        public event EventHandler SizeChanged;
        public event EventHandler EnabledChanged;
        public event EventHandler VisibleChanged;
        public event EventHandler ParentChanged;
        public event EventHandler Click;
        public event EventHandler Disposed;
        public event EventHandler GotFocus;
        public event EventHandler LostFocus;
        public event EventHandler<KeyEventArgs> KeyDown;
        public event EventHandler<KeyEventArgs> KeyUp;
        public event EventHandler<MouseEventArgs> MouseDoubleClick;
        public event EventHandler<MouseEventArgs> MouseDown;
        public event EventHandler<DragEventArgs> DragEnter;
        public event EventHandler<DragEventArgs> DragOver;
        public event EventHandler<DragEventArgs> DragDrop;

        public string Name { get; set; }
        public object Tag { get; set; }

        public virtual string Text
        {
            get => text;
            set
            {
                value ??= string.Empty;
                if (text == value)
                    return;
                text = value;
                OnTextChanged(EventArgs.Empty);
            }
        }

        public bool Enabled
        {
            get => enabled;
            set
            {
                if (enabled == value)
                    return;
                enabled = value;
                EnabledChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsEnabled { get => Enabled; set => Enabled = value; }

        public bool Visible
        {
            get => visible;
            set
            {
                if (visible == value)
                    return;
                visible = value;
                VisibleChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsVisible { get => Visible; set => Visible = value; }

        public Control Parent
        {
            get => parent;
            set
            {
                if (parent == value)
                    return;
                parent?.children.Remove((Control)this);
                parent = value;
                parent?.children.Add((Control)this);
                ParentChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public NotifyCollection<Control> Children => children;

        /// <summary>The child controls; adding one makes this control its parent.</summary>
        public ControlCollection Controls => controls ??= new ControlCollection(this);
        public bool HasChildren => children.Count > 0;

        public Thickness Margin { get; set; }
        public Thickness Padding { get; set; }
        public Thickness MinChildMargin { get; set; }
        public double MinWidth { get; set; }
        public double MinHeight { get; set; }
        public double SuggestedWidth { get; set; } = double.NaN;
        public double SuggestedHeight { get; set; } = double.NaN;

        /// <summary>The height the layout gave the control (set by the host; nothing lays out here).</summary>
        public double Height
        {
            get => height;
            set
            {
                if (height == value)
                    return;
                height = value;
                SizeChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        /// <summary>The width the layout gave the control (set by the host; nothing lays out here).</summary>
        public double Width
        {
            get => width;
            set
            {
                if (width == value)
                    return;
                width = value;
                SizeChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Stretch;
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;
        public LayoutStyle Layout { get; set; }
        public DockStyle Dock { get; set; }
        public bool HasBorder { get; set; } = true;
        public bool AllowDrop { get; set; }
        public bool TabStop { get; set; } = true;
        public Color BackgroundColor { get; set; }
        public Color ForegroundColor { get; set; }
        public Font Font { get; set; }
        public Font RealFont => Font ?? Parent?.RealFont ?? DefaultFont;
        public virtual bool IsDarkBackground => BackgroundColor.IsEmpty ? false : ControlPaint.IsDark(BackgroundColor);
        public double ScaleFactor => Display.Primary.ScaleFactor;
        public bool IsHandleCreated => !DisposingOrDisposed;
        public bool IsMouseOver { get; set; }
        public Caret Caret { get; set; }
        public Cursor Cursor { get; set; }
        public Graphics MeasureCanvas { get; } = new Graphics();

        public ContextMenuStrip ContextMenuStrip
        {
            get => contextMenuStrip;
            set => contextMenuStrip = value;
        }

        /// <summary>The context menu; created on first use when none was set.</summary>
        public ContextMenuStrip ContextMenu
        {
            get => contextMenuStrip ??= new ContextMenuStrip();
            set => contextMenuStrip = value;
        }

        public bool Focused => focusedControl == this;
        public static AbstractControl FocusedControl => focusedControl;
        public virtual bool CanFocus => Visible && Enabled && !DisposingOrDisposed;

        public Window ParentWindow
        {
            get
            {
                for (var c = Parent; c != null; c = c.Parent)
                {
                    if (c is Window w)
                        return w;
                }

                return null;
            }
        }

        public bool InUpdates => updateCount > 0;
        /// <summary>How many <see cref="BeginUpdate"/> calls are not ended yet.</summary>
        protected int UpdateDepth => updateCount;
        public override bool DisposingOrDisposed => disposingOrDisposed;

        public bool SetFocus()
        {
            if (!CanFocus)
                return false;
            var old = focusedControl;
            if (old == this)
                return true;
            focusedControl = this;
            old?.LostFocus?.Invoke(old, EventArgs.Empty);
            GotFocus?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public bool SetFocusIfPossible() => SetFocus();

        public void BeginUpdate() => updateCount++;

        public void EndUpdate()
        {
            if (updateCount == 0)
                return;
            updateCount--;
            if (updateCount == 0)
                OnEndUpdate();
        }

        public void DoInsideUpdate(Action action)
        {
            BeginUpdate();
            try
            {
                action();
            }
            finally
            {
                EndUpdate();
            }
        }

        public void Invalidate() { }
        public void Refresh() { }
        public void Update() { }

        public ControlSet Group(params AbstractControl[] controls) => new ControlSet(controls);

        public SizeD GetDPI() => Display.Primary.DPI;
        public double PixelToDip(int value) => value / ScaleFactor;
        public int PixelFromDip(double value) => (int)Math.Round(value * ScaleFactor);

        public ScrollBarInfo GetScrollBarInfo(bool isVertical) => scrollBars.TryGetValue(isVertical, out var i) ? i : ScrollBarInfo.Default;
        public void SetScrollBarInfo(bool isVertical, ScrollBarInfo value) => scrollBars[isVertical] = value;
        public int GetScrollBarValue(bool isVertical) => GetScrollBarInfo(isVertical).Position;
        public int GetScrollBarLargeChange(bool isVertical) => GetScrollBarInfo(isVertical).LargeChange;

        /// <summary>Raises Click (as a click with the mouse or Enter would), if enabled and visible.</summary>
        public virtual void PerformClick()
        {
            if (Enabled && Visible)
                OnClick(EventArgs.Empty);
        }

        public void RaiseKeyDown(KeyEventArgs e) => KeyDown?.Invoke(this, e);
        public void RaiseKeyUp(KeyEventArgs e) => KeyUp?.Invoke(this, e);
        public void RaiseMouseDown(MouseEventArgs e) => MouseDown?.Invoke(this, e);
        public void RaiseMouseDoubleClick(MouseEventArgs e) => MouseDoubleClick?.Invoke(this, e);
        public void RaiseDragEnter(DragEventArgs e) => DragEnter?.Invoke(this, e);
        public void RaiseDragOver(DragEventArgs e) => DragOver?.Invoke(this, e);
        public void RaiseDragDrop(DragEventArgs e) => DragDrop?.Invoke(this, e);

        public void Dispose()
        {
            if (DisposingOrDisposed)
                return;
            disposingOrDisposed = true;
            if (focusedControl == this)
                focusedControl = null;
            foreach (var child in children.ToArray())
                child.Dispose();
            Parent = null;
            DisposeManaged();
            Disposed?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void DisposeManaged()
        {
        }

        protected virtual void OnTextChanged(EventArgs e) => TextChanged?.Invoke(this, e);

        protected virtual void OnClick(EventArgs e) => Click?.Invoke(this, e);

        protected virtual void OnEndUpdate()
        {
        }
    }

    public class Control : AbstractControl
    {
    }

    public class ControlCollection : IEnumerable<Control>
    {
        private readonly AbstractControl owner;

        internal ControlCollection(AbstractControl owner)
        {
            this.owner = owner;
        }

        public int Count => owner.Children.Count;
        public Control this[int index] => owner.Children[index];
        public void Add(Control control) => control.Parent = (Control)owner;
        public void AddRange(IEnumerable<Control> controls) { foreach (var c in controls) Add(c); }
        public bool Contains(Control control) => owner.Children.Contains(control);

        public void Remove(Control control)
        {
            if (control.Parent == owner)
                control.Parent = null;
        }

        public void Clear()
        {
            foreach (var c in owner.Children.ToArray())
                c.Parent = null;
        }

        public IEnumerator<Control> GetEnumerator() => owner.Children.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ControlSet
    {
        private readonly AbstractControl[] items;

        public ControlSet(IEnumerable<AbstractControl> items)
        {
            this.items = items.ToArray();
        }

        public IReadOnlyList<AbstractControl> Items => items;

        /// <summary>The largest height of the set.</summary>
        public double MaxHeight => items.Select(x => x.Height).DefaultIfEmpty(0).Max();

        /// <summary>Gives every control of the set <paramref name="value"/> as its minimum height.</summary>
        public ControlSet MinHeight(double value)
        {
            foreach (var item in items)
                item.MinHeight = value;
            return this;
        }

        /// <summary>Gives every control the largest suggested width of the set.</summary>
        public ControlSet SuggestedWidthToMax()
        {
            double max = items.Select(x => double.IsNaN(x.SuggestedWidth) ? Math.Max(x.MinWidth, x.Text.Length * 7 + 20) : x.SuggestedWidth)
                .DefaultIfEmpty(0).Max();
            foreach (var item in items)
                item.SuggestedWidth = max;
            return this;
        }
    }

    public class Panel : Control
    {
    }

    public class StackPanel : Panel
    {
        public StackPanel()
        {
            Layout = LayoutStyle.Vertical;
        }
    }

    public class Label : Control
    {
        public Label()
        {
        }

        public Label(string text)
        {
            Text = text;
        }
    }

    public class Button : Control
    {
        public Button()
        {
        }

        public Button(string text)
        {
            Text = text;
        }
    }

    public class CheckBox : Control
    {
        private bool isChecked;

        public event EventHandler CheckedChanged;

        public bool IsChecked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                CheckedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void OnClick(EventArgs e)
        {
            IsChecked = !IsChecked;
            base.OnClick(e);
        }
    }

    public class TextBox : Control
    {
        private int selectionStart;
        private int selectionLength;

        public event EventHandler SelectionChanged;

        public bool ReadOnly { get; set; }
        public bool AllowDefaultContextMenu { get; set; } = true;
        public bool IsEmpty => Text.Length == 0;
        public int TextLength => Text.Length;

        public int SelectionStart
        {
            get => Math.Min(selectionStart, Text.Length);
            set => SetSelection(value, value + SelectionLength);
        }

        public int SelectionLength
        {
            get => Math.Max(0, Math.Min(selectionLength, Text.Length - SelectionStart));
            set => SetSelection(SelectionStart, SelectionStart + value);
        }

        public string SelectedText => Text.Substring(SelectionStart, SelectionLength);

        public void SetSelection(int start, int end)
        {
            start = Math.Clamp(start, 0, Text.Length);
            end = Math.Clamp(end, start, Text.Length);
            if (start == selectionStart && end - start == selectionLength)
                return;
            selectionStart = start;
            selectionLength = end - start;
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public void SelectAll() => SetSelection(0, Text.Length);

        public void AppendText(string value) => Text += value;

        public void Clear() => Text = string.Empty;

        public void MoveToEndOfText() => SetSelection(Text.Length, Text.Length);

        protected override void OnTextChanged(EventArgs e)
        {
            if (selectionStart + selectionLength > Text.Length)
                SetSelection(Math.Min(selectionStart, Text.Length), Text.Length);
            base.OnTextChanged(e);
        }
    }

    public class Splitter : Control
    {
        public double SplitPosition { get; set; }
    }

    public class MultilineTextBox : TextBox
    {
        public string[] Lines => StringUtils.Split(Text, false);
    }
}

// Stand-in for the maker's MitaVo UI toolkit: menus, tool bars and windows.
// Menus and tool bars keep their items; windows keep their state; none is shown on a screen.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Veldevik.Drawing;

namespace MitaVo
{
    public class MenuItemCollection : NotifyCollection<MenuItem>
    {
        /// <summary>"-" adds a separator.</summary>
        public MenuItem Add(string text)
        {
            var item = new MenuItem(text);
            Add(item);
            return item;
        }
    }

    public class MenuItem : Control
    {
        private bool isChecked;

        public MenuItem()
        {
        }

        /// <summary>"-" makes a separator.</summary>
        public MenuItem(string text)
        {
            Text = text;
        }

        public MenuItem(string text, Action action)
        {
            Text = text;
            ClickAction = action;
        }

        public event EventHandler CheckedChanged;

        public MenuItemCollection Items { get; } = new();
        public bool IsSeparator => Text == "-";
        public Keys ShortcutKeys { get; set; }
        public ImageSet Image { get; set; }
        public ImageSet DisabledImage { get; set; }
        public Action ClickAction { get; set; }

        public bool Checked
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

        public MenuItem Add(MenuItem item)
        {
            Items.Add(item);
            return item;
        }

        public MenuItem Add(string text, Action action = null) => Add(new MenuItem(text, action));

        public MenuItem AddSeparator() => Add(new MenuItem("-"));

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            ClickAction?.Invoke();
        }
    }

    public class ToolStripMenuItem : MenuItem
    {
        public ToolStripMenuItem()
        {
        }

        public ToolStripMenuItem(string text, ImageSet image, EventHandler onClick)
            : base(text)
        {
            Image = image;
            if (onClick != null)
                Click += onClick;
        }
    }

    public class ContextMenuStrip : Control
    {
        public event EventHandler<CancelEventArgs> Opening;
        public event EventHandler Closing;

        public MenuItemCollection Items { get; } = new();

        public bool IsOpen { get; private set; }

        public MenuItem Add(MenuItem item)
        {
            Items.Add(item);
            return item;
        }

        /// <summary>"-" adds a separator.</summary>
        public MenuItem Add(string text) => Add(new MenuItem(text));

        public MenuItem Add(string text, Action action) => Add(new MenuItem(text, action));

        public MenuItem AddSeparator() => Add(new MenuItem("-"));

        /// <summary>Raises Opening; the menu counts as open unless a handler cancels.</summary>
        public bool Show(AbstractControl control = null)
        {
            var e = new CancelEventArgs();
            Opening?.Invoke(this, e);
            IsOpen = !e.Cancel;
            return IsOpen;
        }

        public void Close()
        {
            if (!IsOpen)
                return;
            IsOpen = false;
            Closing?.Invoke(this, EventArgs.Empty);
        }
    }

    public class MainMenu : Control
    {
        public MenuItemCollection Items { get; } = new();

        public MenuItem Add(MenuItem item)
        {
            Items.Add(item);
            return item;
        }
    }

    public class TabPage : Control
    {
        public TabPage()
        {
        }

        public TabPage(string title)
        {
            Text = title;
        }

        public string Title { get => Text; set => Text = value; }
    }

    /// <summary>Pages with one selected; the selection moves to a neighbour when the selected page goes.</summary>
    public class TabControl : Control
    {
        private TabPage selectedPage;

        public TabControl()
        {
            Pages.ItemAdded += page =>
            {
                page.Parent = this;
                SelectedPage ??= page;
            };
            Pages.ItemRemoved += page =>
            {
                if (page.Parent == this)
                    page.Parent = null;
                if (selectedPage == page)
                    SelectedPage = Pages.Count > 0 ? Pages[0] : null;
            };
        }

        public event EventHandler SelectedPageChanged;

        public NotifyCollection<TabPage> Pages { get; } = new();

        public TabPage SelectedPage
        {
            get => selectedPage;
            set
            {
                if (selectedPage == value)
                    return;
                if (value != null && !Pages.Contains(value))
                    throw new ArgumentException("The page is not in this tab control.", nameof(value));
                selectedPage = value;
                SelectedPageChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public int SelectedIndex
        {
            get => selectedPage == null ? -1 : Pages.IndexOf(selectedPage);
            set => SelectedPage = value >= 0 && value < Pages.Count ? Pages[value] : null;
        }

        public TabPage Add(string title, Control content)
        {
            var page = new TabPage(title);
            content.Parent = page;
            Pages.Add(page);
            return page;
        }
    }

    public enum ToolBarItemKind { Button, StickyButton, Text, Separator, Control }

    /// <summary>One item of a <see cref="ToolBar"/>.</summary>
    public class ToolBarItem : Control
    {
        public ToolBarItemKind Kind { get; set; }
        public string ShortHelp { get; set; }
        public SvgImage Image { get; set; }
        public bool IsSticky { get; set; }
        public Keys Shortcut { get; set; }
    }

    /// <summary>Items are found by the unique id their Add method returned.</summary>
    public class ToolBar : Control
    {
        public bool TextVisible { get; set; }
        public double ItemSize { get; set; } = 24;
        public (bool Left, bool Top, bool Right, bool Bottom) VisibleBorders { get; private set; }

        public IReadOnlyList<ToolBarItem> Items => Children.OfType<ToolBarItem>().ToList();

        public ObjectUniqueId AddSpeedBtn(string text, SvgImage image, string shortHelp, EventHandler action)
            => AddItem(ToolBarItemKind.Button, text, image, shortHelp, action).UniqueId;

        public ObjectUniqueId AddSpeedBtn(string text, SvgImage image, EventHandler action)
            => AddSpeedBtn(text, image, text, action);

        public ObjectUniqueId AddStickyBtn(string text, SvgImage image, string shortHelp, EventHandler action)
            => AddItem(ToolBarItemKind.StickyButton, text, image, shortHelp, action).UniqueId;

        public ObjectUniqueId AddText(string text) => AddTextCore(text).UniqueId;

        public ToolBarItem AddTextCore(string text) => AddItem(ToolBarItemKind.Text, text, null, null, null);

        public ObjectUniqueId AddSeparator() => AddItem(ToolBarItemKind.Separator, "-", null, null, null).UniqueId;

        public ToolBarItem FindTool(ObjectUniqueId id) => Items.FirstOrDefault(x => x.UniqueId == id);

        public void SetToolText(ObjectUniqueId id, string text) => Get(id).Text = text;
        public string GetToolText(ObjectUniqueId id) => Get(id).Text;
        public void SetToolShortHelp(ObjectUniqueId id, string value) => Get(id).ShortHelp = value;
        public string GetToolShortHelp(ObjectUniqueId id) => Get(id).ShortHelp;
        public void SetToolEnabled(ObjectUniqueId id, bool value) => Get(id).Enabled = value;
        public bool GetToolEnabled(ObjectUniqueId id) => Get(id).Enabled;
        public void SetToolVisible(ObjectUniqueId id, bool value) => Get(id).Visible = value;
        public bool GetToolVisible(ObjectUniqueId id) => Get(id).Visible;
        public void SetToolSticky(ObjectUniqueId id, bool value) => Get(id).IsSticky = value;
        public bool GetToolSticky(ObjectUniqueId id) => Get(id).IsSticky;
        public void SetToolShortcut(ObjectUniqueId id, Keys keys) => Get(id).Shortcut = keys;
        public Keys GetToolShortcut(ObjectUniqueId id) => Get(id).Shortcut;
        public void SetToolImage(ObjectUniqueId id, SvgImage image) => Get(id).Image = image;

        /// <summary>Clicks the tool as the user would: only an enabled, visible tool reacts.</summary>
        public void ClickTool(ObjectUniqueId id) => Get(id).PerformClick();

        public void SetVisibleBorders(bool left, bool top, bool right, bool bottom) => VisibleBorders = (left, top, right, bottom);

        private ToolBarItem Get(ObjectUniqueId id) => FindTool(id) ?? throw new ArgumentException("No tool with this id.", nameof(id));

        private ToolBarItem AddItem(ToolBarItemKind kind, string text, SvgImage image, string shortHelp, EventHandler action)
        {
            var item = new ToolBarItem { Kind = kind, Text = text, Image = image, ShortHelp = shortHelp, Parent = this };
            if (action != null)
                item.Click += action;
            return item;
        }
    }

    public class Window : Control
    {
        private static readonly List<Window> shown = new();

        public event EventHandler Load;
        public event EventHandler AfterShow;
        public event EventHandler<WindowClosingEventArgs> Closing;
        public event EventHandler Closed;

        internal static IReadOnlyList<Window> Shown { get { lock (shown) return shown.ToArray(); } }

        public string Title { get; set; } = string.Empty;
        public WindowStartLocation StartLocation { get; set; }
        public AbstractControl ActiveControl { get; set; }
        public Window Owner { get; set; }
        public bool MinimizeEnabled { get; set; } = true;
        public bool MaximizeEnabled { get; set; } = true;
        public bool HasSystemMenu { get; set; } = true;
        public bool Resizable { get; set; } = true;
        public WindowState State { get; set; }
        public WindowSizeToContentMode SizeToContentMode { get; private set; }
        public MainMenu Menu { get; set; }
        public bool IsShown { get; private set; }
        public bool IsLoaded { get; private set; }

        public static Window ActiveWindow => Shown.LastOrDefault();

        public void SetSizeToContent(WindowSizeToContentMode mode = WindowSizeToContentMode.WidthAndHeight) => SizeToContentMode = mode;

        /// <summary>Raises Load (the first time) and AfterShow; the window counts as shown.</summary>
        public void Show()
        {
            if (IsShown)
                return;
            IsShown = true;
            Visible = true;
            lock (shown)
                shown.Add(this);
            if (!IsLoaded)
            {
                IsLoaded = true;
                Load?.Invoke(this, EventArgs.Empty);
            }

            ActiveControl?.SetFocusIfPossible();
            AfterShow?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Raises Closing (which may cancel) and Closed.</summary>
        public bool Close()
        {
            if (!IsShown)
                return true;
            var e = new WindowClosingEventArgs();
            Closing?.Invoke(this, e);
            if (e.Cancel)
                return false;
            IsShown = false;
            Visible = false;
            lock (shown)
                shown.Remove(this);
            OnClosed();
            Closed?.Invoke(this, EventArgs.Empty);
            return true;
        }

        protected virtual void OnClosed()
        {
        }
    }

    public class DialogWindow : Window
    {
        private ModalResult modalResult;
        private Action<bool> onModalClose;
        private bool isModal;

        public bool IsModal => isModal;

        /// <summary>Setting a result other than None closes a dialog shown with ShowDialogAsync.</summary>
        public ModalResult ModalResult
        {
            get => modalResult;
            set
            {
                modalResult = value;
                if (isModal && value != ModalResult.None)
                    Close();
            }
        }

        /// <summary>Shows the dialog; <paramref name="onClose"/> gets true when it closes with OK.</summary>
        public void ShowDialogAsync(Window owner = null, Action<bool> onClose = null)
        {
            Owner = owner;
            modalResult = ModalResult.None;
            onModalClose = onClose;
            isModal = true;
            Show();
        }

        protected override void OnClosed()
        {
            if (!isModal)
                return;
            isModal = false;
            var callback = onModalClose;
            onModalClose = null;
            callback?.Invoke(modalResult == ModalResult.OK);
        }
    }
}

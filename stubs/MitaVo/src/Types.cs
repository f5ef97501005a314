// Stand-in for the maker's MitaVo UI toolkit: enums, event args, system services.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Veldevik.Drawing;

namespace MitaVo
{
    /// <summary>Key codes and modifiers (the values of the usual Windows virtual keys).</summary>
    [Flags]
    public enum Keys
    {
        None = 0, LButton = 1, RButton = 2, Cancel = 3, MButton = 4,
        Back = 8, Tab = 9, LineFeed = 10, Clear = 12, Return = 13, Enter = 13,
        ShiftKey = 16, ControlKey = 17, Menu = 18, Pause = 19, Capital = 20, CapsLock = 20,
        Escape = 27, Space = 32, PageUp = 33, Prior = 33, Next = 34, PageDown = 34, End = 35, Home = 36,
        Left = 37, Up = 38, Right = 39, Down = 40, Select = 41, Print = 42, Execute = 43, PrintScreen = 44,
        Insert = 45, Delete = 46, Help = 47,
        D0 = 48, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LWin = 91, RWin = 92, Apps = 93,
        NumPad0 = 96, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9,
        Multiply = 106, Add = 107, Separator = 108, Subtract = 109, Decimal = 110, Divide = 111,
        F1 = 112, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        NumLock = 144, Scroll = 145,
        LShiftKey = 160, RShiftKey = 161, LControlKey = 162, RControlKey = 163, LMenu = 164, RMenu = 165,
        OemSemicolon = 186, OemPlus = 187, OemComma = 188, OemMinus = 189, OemPeriod = 190, OemQuestion = 191,
        OemTilde = 192, OemOpenBrackets = 219, OemPipe = 220, OemCloseBrackets = 221, OemQuotes = 222,
        KeyCode = 0xFFFF, Shift = 0x10000, Control = 0x20000, Alt = 0x40000, Modifiers = unchecked((int)0xFFFF0000),
    }

    public class KeyEventArgs : BaseEventArgs
    {
        public KeyEventArgs(Keys keyData)
        {
            KeyData = keyData;
        }

        public Keys KeyData { get; }
        public Keys KeyCode => KeyData & Keys.KeyCode;
        public Keys Modifiers => KeyData & Keys.Modifiers;
        public bool Shift => (KeyData & Keys.Shift) != 0;
        public bool Control => (KeyData & Keys.Control) != 0;
        public bool Alt => (KeyData & Keys.Alt) != 0;
        public bool Handled { get; set; }
    }

    public enum MouseButton { None, Left, Middle, Right }

    public class MouseEventArgs : BaseEventArgs
    {
        public MouseEventArgs(PointD location, MouseButton button = MouseButton.Left, int clicks = 1)
        {
            Location = location;
            Button = button;
            ClickCount = clicks;
        }

        public PointD Location { get; }
        public MouseButton Button { get; }
        public int ClickCount { get; }
        public bool Handled { get; set; }
    }

    [Flags]
    public enum DragDropEffects { None = 0, Copy = 1, Move = 2, Link = 4, Scroll = unchecked((int)0x80000000), All = Copy | Move | Scroll }

    public static class DataFormats
    {
        public const string Text = "Text";
        public const string StringFormat = "System.String";
        public const string FileDrop = "FileDrop";
    }

    public interface IDataObject
    {
        object GetData(string format);
        bool GetDataPresent(string format);
    }

    public class DataObject : IDataObject
    {
        private readonly Dictionary<string, object> data = new();

        public DataObject()
        {
        }

        public DataObject(string text)
        {
            SetData(DataFormats.StringFormat, text);
            SetData(DataFormats.Text, text);
        }

        public void SetData(string format, object value) => data[format] = value;
        public object GetData(string format) => data.TryGetValue(format, out var v) ? v : null;
        public bool GetDataPresent(string format) => data.ContainsKey(format);
    }

    public class DragEventArgs : BaseEventArgs
    {
        public DragEventArgs(IDataObject data, PointD location = default, DragDropEffects allowedEffect = DragDropEffects.All)
        {
            Data = data;
            Location = location;
            AllowedEffect = allowedEffect;
        }

        public IDataObject Data { get; }
        public PointD Location { get; }
        public DragDropEffects AllowedEffect { get; }
        public DragDropEffects Effect { get; set; }
    }

    public enum DialogResult { None, OK, Cancel, Abort, Retry, Ignore, Yes, No }

    public enum ModalResult { None, OK, Cancel, Accepted = OK, Canceled = Cancel }

    public enum MessageBoxButtons { OK, OKCancel, AbortRetryIgnore, YesNoCancel, YesNo, RetryCancel }

    public enum MessageBoxIcon { None, Error, Hand = Error, Stop = Error, Question, Warning, Exclamation = Warning, Information, Asterisk = Information }

    public enum MessageBoxDefaultButton { Button1, Button2, Button3 }

    public class MessageBoxInfo
    {
        public Window Owner { get; set; }
        public string Text { get; set; }
        public string Caption { get; set; }
        public MessageBoxButtons Buttons { get; set; }
        public MessageBoxIcon Icon { get; set; }
        public DialogResult Result { get; set; }
    }

    public delegate void MessageBoxResultDelegate(MessageBoxInfo info);

    /// <summary>
    /// No box is shown: each message is recorded in <see cref="Shown"/>, <see cref="Showing"/> is
    /// raised (a handler may set the Result) and the callback gets the result, by default the
    /// first button (OK, Abort, Yes or Retry).
    /// </summary>
    public static class MessageBox
    {
        private static readonly List<MessageBoxInfo> shown = new();

        public static event EventHandler<MessageBoxInfo> Showing;

        public static IReadOnlyList<MessageBoxInfo> Shown { get { lock (shown) return shown.ToArray(); } }

        public static MessageBoxInfo LastShown { get { lock (shown) return shown.LastOrDefault(); } }

        public static void ClearShown() { lock (shown) shown.Clear(); }

        public static void Show(string text, MessageBoxResultDelegate onClose = null)
            => Show(null, text, null, MessageBoxButtons.OK, MessageBoxIcon.None, onClose);

        public static void Show(string text, string caption, MessageBoxResultDelegate onClose = null)
            => Show(null, text, caption, MessageBoxButtons.OK, MessageBoxIcon.None, onClose);

        public static void Show(Window owner, string text, string caption, MessageBoxResultDelegate onClose = null)
            => Show(owner, text, caption, MessageBoxButtons.OK, MessageBoxIcon.None, onClose);

        public static void Show(string text, string caption, MessageBoxButtons buttons, MessageBoxResultDelegate onClose = null)
            => Show(null, text, caption, buttons, MessageBoxIcon.None, onClose);

        public static void Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxResultDelegate onClose = null)
            => Show(null, text, caption, buttons, icon, onClose);

        public static void Show(Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxResultDelegate onClose = null)
        {
            var info = new MessageBoxInfo
            {
                Owner = owner,
                Text = text,
                Caption = caption,
                Buttons = buttons,
                Icon = icon,
                Result = buttons switch
                {
                    MessageBoxButtons.AbortRetryIgnore => DialogResult.Abort,
                    MessageBoxButtons.YesNo or MessageBoxButtons.YesNoCancel => DialogResult.Yes,
                    MessageBoxButtons.RetryCancel => DialogResult.Retry,
                    _ => DialogResult.OK,
                },
            };
            lock (shown)
                shown.Add(info);
            Showing?.Invoke(null, info);
            onClose?.Invoke(info);
        }
    }

    public struct Thickness : IEquatable<Thickness>
    {
        public Thickness(double all) : this(all, all, all, all) { }
        public Thickness(double horizontal, double vertical) : this(horizontal, vertical, horizontal, vertical) { }
        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left; Top = top; Right = right; Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public double Horizontal => Left + Right;
        public double Vertical => Top + Bottom;
        public static implicit operator Thickness(double all) => new Thickness(all);
        public bool Equals(Thickness o) => Left == o.Left && Top == o.Top && Right == o.Right && Bottom == o.Bottom;
        public override bool Equals(object obj) => obj is Thickness t && Equals(t);
        public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);
    }

    public enum LayoutStyle { Basic, Vertical, Horizontal, Dock, None }

    public enum HorizontalAlignment { Left, Center, Right, Stretch, Fill = Stretch }

    public enum VerticalAlignment { Top, Center, Bottom, Stretch, Fill = Stretch }

    public enum DockStyle { None, Top, Bottom, Left, Right, Fill }

    public enum WindowStartLocation { Default, CenterScreen, CenterParent, Manual }

    public enum WindowSizeToContentMode { None, Width, Height, WidthAndHeight }

    public enum WindowState { Normal, Minimized, Maximized }

    public class HandledEventArgs<T> : HandledEventArgs
    {
        public HandledEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }

    public class HelpEventArgs : BaseEventArgs
    {
        public HelpEventArgs(PointD mousePos)
        {
            MousePos = mousePos;
        }

        public PointD MousePos { get; }
        public bool Handled { get; set; }
    }

    public delegate void HelpEventHandler(object sender, HelpEventArgs e);

    public class PaintEventArgs : BaseEventArgs
    {
        public PaintEventArgs(Graphics graphics, RectD clipRectangle)
        {
            Graphics = graphics;
            ClipRectangle = clipRectangle;
        }

        public Graphics Graphics { get; }
        public RectD ClipRectangle { get; }
    }

    public delegate void PaintEventHandler(object sender, PaintEventArgs e);

    /// <summary>An owner window handle, as dialogs take it.</summary>
    public interface IWin32Window
    {
    }

    public class WindowClosingEventArgs : CancelEventArgs
    {
    }

    [Flags]
    public enum DrawLabelFlags { None = 0, TextHasBold = 1, TextHasUnderline = 2 }

    public enum ListViewView { List, Details, SmallIcon, LargeIcon }

    public enum ListViewColumnWidthMode { Fixed, AutoSize, AutoSizeHeader, FixedInPercent, Star }

    public enum HiddenOrVisible { Auto, Hidden, Visible }

    public enum ScrollEventType { SmallDecrement, SmallIncrement, LargeDecrement, LargeIncrement, ThumbPosition, ThumbTrack, First, Last, EndScroll }

    /// <summary>The state of one scroll bar; compared by value.</summary>
    public struct ScrollBarInfo : IEquatable<ScrollBarInfo>
    {
        public static ScrollBarInfo Default => new() { Visibility = HiddenOrVisible.Auto };

        public HiddenOrVisible Visibility { get; set; }
        public int Position { get; set; }
        public int Range { get; set; }
        public int PageSize { get; set; }
        public int LargeChange => PageSize;

        public ScrollBarInfo Clone() => this;

        public ScrollBarInfo WithPosition(int position) => this with { Position = position };

        public bool Equals(ScrollBarInfo o) => Visibility == o.Visibility && Position == o.Position && Range == o.Range && PageSize == o.PageSize;
        public override bool Equals(object obj) => obj is ScrollBarInfo o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(Visibility, Position, Range, PageSize);
        public static bool operator ==(ScrollBarInfo a, ScrollBarInfo b) => a.Equals(b);
        public static bool operator !=(ScrollBarInfo a, ScrollBarInfo b) => !a.Equals(b);
    }

    public enum SystemSettingsMetric { ScrollWidth, ScrollHeight, CaretWidth, CaretHeight }

    public static class SystemSettings
    {
        public static event Action SystemColorsChanged;

        public static int GetMetric(SystemSettingsMetric metric) => metric switch
        {
            SystemSettingsMetric.ScrollWidth or SystemSettingsMetric.ScrollHeight => 17,
            SystemSettingsMetric.CaretWidth => 1,
            _ => 16,
        };

        public static void RaiseSystemColorsChanged() => SystemColorsChanged?.Invoke();
    }

    /// <summary>One display at 96 dpi (scale factor 1).</summary>
    public class Display
    {
        public static bool HasFactory => true;
        public static double MaxScaleFactor => Primary.ScaleFactor;
        public static bool SuggestedLargeImages => MaxScaleFactor > 1;
        public static Display Primary { get; } = new Display();
        public SizeI DPI => new SizeI(96, 96);
        public double ScaleFactor => 1.0;
        public RectI Bounds => new RectI(0, 0, 1920, 1080);
    }

    public static class Mouse
    {
        public static PointD Position { get; set; }

        public static PointD GetPosition(double scaleFactor) => new PointD(Position.X / scaleFactor, Position.Y / scaleFactor);
    }

    public class Caret : IDisposable
    {
        public Caret(AbstractControl owner, int width, int height)
        {
            Owner = owner;
            Size = new SizeI(width, height);
        }

        public AbstractControl Owner { get; }
        public SizeI Size { get; }
        public PointI Position { get; set; }
        public bool Visible { get; private set; }
        public void Show(bool show = true) => Visible = show;
        public void Hide() => Visible = false;
        public void Dispose() => Visible = false;
    }

    public enum BitmapType { Any, Bmp, Ico, Cur, Png }

    public enum CursorType { Arrow, IBeam, Wait, Hand, SizeWE, SizeNS, Cross, Custom }

    public class Cursor : IDisposable
    {
        public Cursor(CursorType type)
        {
            Type = type;
        }

        public Cursor(Stream stream, BitmapType bitmapType)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            Type = CursorType.Custom;
        }

        public CursorType Type { get; }
        public void Dispose() { }
    }

    public static class Cursors
    {
        public static Cursor Arrow { get; } = new(CursorType.Arrow);
        public static Cursor IBeam { get; } = new(CursorType.IBeam);
        public static Cursor Wait { get; } = new(CursorType.Wait);
        public static Cursor Hand { get; } = new(CursorType.Hand);
        public static Cursor SizeWE { get; } = new(CursorType.SizeWE);
        public static Cursor SizeNS { get; } = new(CursorType.SizeNS);
        public static Cursor Default => Arrow;
    }

    public static class DrawingUtils
    {
        public static void DrawHorzLine(Graphics dc, Brush brush, PointD point, double length, double width)
            => dc.FillRectangle(brush, new RectD(point.X, point.Y, length, width));

        public static void DrawVertLine(Graphics dc, Brush brush, PointD point, double length, double width)
            => dc.FillRectangle(brush, new RectD(point.X, point.Y, width, length));

        public static void DrawBorderWithBrush(Graphics dc, Brush brush, RectD rect, double width)
        {
            DrawHorzLine(dc, brush, rect.Location, rect.Width, width);
            DrawHorzLine(dc, brush, new PointD(rect.Left, rect.Bottom - width), rect.Width, width);
            DrawVertLine(dc, brush, rect.Location, rect.Height, width);
            DrawVertLine(dc, brush, new PointD(rect.Right - width, rect.Top), rect.Height, width);
        }
    }

    internal static class BlankSvg
    {
        public const string Text = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" viewBox=\"0 0 16 16\"/>";
    }

    public static class KnownSvgImages
    {
        public static SvgImage ImgEmpty { get; set; } = new SvgImage("toolkit:empty", BlankSvg.Text);
        public static SvgImage ImgMessageBoxError { get; set; } = new SvgImage("toolkit:messagebox-error", BlankSvg.Text);
        public static SvgImage ImgMessageBoxWarning { get; set; } = new SvgImage("toolkit:messagebox-warning", BlankSvg.Text);
        public static SvgImage ImgMessageBoxInformation { get; set; } = new SvgImage("toolkit:messagebox-information", BlankSvg.Text);
    }

    public static class KnownColorSvgImages
    {
        public static SvgImage ImgError { get; set; } = new SvgImage("toolkit:error", BlankSvg.Text);
        public static SvgImage ImgWarning { get; set; } = new SvgImage("toolkit:warning", BlankSvg.Text);
        public static SvgImage ImgInformation { get; set; } = new SvgImage("toolkit:information", BlankSvg.Text);
    }

    /// <summary>
    /// Images for the values of an enum, loaded from embedded PNG resources: one set of names
    /// for normal resolution and one for high resolution.
    /// </summary>
    public class EnumImages<TEnum>
        where TEnum : struct, Enum
    {
        private readonly Dictionary<TEnum, string> names = new();
        private readonly Dictionary<TEnum, string> namesHighDpi = new();
        private readonly Dictionary<TEnum, Image> images = new();
        private readonly Dictionary<TEnum, Image> imagesHighDpi = new();

        /// <summary>Sets the resource name of <paramref name="key"/>; with <paramref name="alsoHighDpi"/> for both sets.</summary>
        public void SetImageName(TEnum key, string name, bool alsoHighDpi = false)
        {
            names[key] = name;
            if (alsoHighDpi)
                namesHighDpi[key] = name;
        }

        /// <summary>With <paramref name="alsoHighDpi"/>, keys without a high-resolution name get the normal one.</summary>
        public void AssignImageNames(bool alsoHighDpi = false)
        {
            if (!alsoHighDpi)
                return;
            foreach (var pair in names)
                namesHighDpi.TryAdd(pair.Key, pair.Value);
        }

        /// <summary>Replaces each name of one set by string.Format(format, name).</summary>
        public void FormatImageNames(string format, bool isHighDpi = false)
        {
            var set = isHighDpi ? namesHighDpi : names;
            foreach (var key in set.Keys.ToArray())
                set[key] = string.Format(format, set[key]);
        }

        /// <summary>
        /// Loads each image of one set from the assembly: the resource whose full name is the name,
        /// or ends with "." and the name. A missing resource throws.
        /// </summary>
        public void LoadImagesFromResource(Assembly assembly, bool isHighDpi = false)
        {
            var set = isHighDpi ? namesHighDpi : names;
            var target = isHighDpi ? imagesHighDpi : images;
            var resourceNames = assembly.GetManifestResourceNames();
            foreach (var pair in set)
            {
                string full = resourceNames.FirstOrDefault(x => x == pair.Value)
                    ?? resourceNames.FirstOrDefault(x => x.EndsWith("." + pair.Value, StringComparison.Ordinal))
                    ?? throw new FileNotFoundException($"Resource {pair.Value} not found in {assembly.GetName().Name}.");
                target[pair.Key] = Image.FromAssembly(assembly, full);
            }
        }

        /// <summary>The normal image when <paramref name="isSmall"/>, else the high-resolution one.</summary>
        public Image GetImage(TEnum key, bool isSmall)
        {
            var set = isSmall ? images : imagesHighDpi;
            return set.TryGetValue(key, out var image) ? image : null;
        }
    }
}

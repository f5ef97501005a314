// Stand-in for the maker's MitaVo UI toolkit: base objects, application services, helpers.
// There is no message loop: "UI thread" work runs at once, one piece at a time (under App.UILock);
// background invoke actions wait for the idle time, as a loop runs them after its pending input.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Drawing;

namespace MitaVo
{
    public readonly struct ObjectUniqueId : IEquatable<ObjectUniqueId>
    {
        private static long last;
        private readonly long value;

        private ObjectUniqueId(long value) { this.value = value; }

        public static ObjectUniqueId New() => new ObjectUniqueId(Interlocked.Increment(ref last));
        public bool IsEmpty => value == 0;
        public bool Equals(ObjectUniqueId other) => value == other.value;
        public override bool Equals(object obj) => obj is ObjectUniqueId o && Equals(o);
        public override int GetHashCode() => value.GetHashCode();
        public static bool operator ==(ObjectUniqueId a, ObjectUniqueId b) => a.Equals(b);
        public static bool operator !=(ObjectUniqueId a, ObjectUniqueId b) => !a.Equals(b);
        public override string ToString() => value.ToString(CultureInfo.InvariantCulture);
    }

    public interface IDisposableObject : IDisposable
    {
        bool DisposingOrDisposed { get; }
    }

    public class BaseObject
    {
        private ObjectUniqueId uniqueId;

        public ObjectUniqueId UniqueId => uniqueId.IsEmpty ? (uniqueId = ObjectUniqueId.New()) : uniqueId;

        public virtual bool DisposingOrDisposed => false;

        /// <summary>Always false: every thread may call the controls (one at a time through Invoke).</summary>
        public static bool InvokeRequired => false;

        public static void Invoke(Action action)
        {
            if (action == null)
                return;
            lock (App.UILock)
                action();
        }

        public static void Invoke(Delegate method, object[] args)
        {
            if (method == null)
                return;
            lock (App.UILock)
                method.DynamicInvoke(args);
        }

        public static void SafeDispose<T>(ref T value)
            where T : class, IDisposable
        {
            var v = value;
            value = null;
            v?.Dispose();
        }
    }

    public class BaseEventArgs : EventArgs
    {
    }

    public sealed class WeakReferenceValue<T>
        where T : class
    {
        private WeakReference<T> reference;

        public T Value
        {
            get => reference != null && reference.TryGetTarget(out var v) ? v : null;
            set => reference = value is null ? null : new WeakReference<T>(value);
        }
    }

    public class BaseConcurrentQueue<T> : ConcurrentQueue<T>
    {
    }

    public class BaseBlockingCollection<T> : IEnumerable<T>
    {
        private readonly List<T> items = new();

        public int Count { get { lock (items) return items.Count; } }

        public void Add(T item) { lock (items) items.Add(item); }

        public void Clear() { lock (items) items.Clear(); }

        public IEnumerator<T> GetEnumerator()
        {
            T[] copy;
            lock (items)
                copy = items.ToArray();
            return ((IEnumerable<T>)copy).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public enum UIPlatformKind { Unknown, WxWidgets, WPF, Maui }

    public static class App
    {
        public static readonly object UILock = new();
        private static readonly List<Action> backgroundActions = new();
        private static Timer idle;
        private static int busyCursor;

        public static UIPlatformKind PlatformKind => UIPlatformKind.Unknown;
        public static bool IsNetOrCoreApp => !RuntimeInformation.FrameworkDescription.StartsWith(".NET Framework", StringComparison.Ordinal);
        public static bool IsWindowsOS => OperatingSystem.IsWindows();
        public static bool IsBusyCursor => busyCursor > 0;
        public static bool IsDesktopDevice => true;

        /// <summary>Raised for each line logged through Log, LogIf, LogWarning and LogError.</summary>
        public static event Action<string> LogMessage;

        /// <summary>Windows shown and not closed, in the order shown.</summary>
        public static IReadOnlyList<Window> Windows => Window.Shown;

        /// <summary>Runs the task now (there is no idle loop).</summary>
        public static void AddIdleTask(Action task) => BaseObject.Invoke(task);

        /// <summary>
        /// Runs the action when idle: once no action was added for 100 ms, the actions added run in
        /// order on a pool thread (under UILock). Text written in pieces (a line of console output)
        /// is so flushed whole, as a console writer flushes it.
        /// </summary>
        public static void AddBackgroundInvokeAction(Action action)
        {
            lock (backgroundActions)
            {
                backgroundActions.Add(action);
                idle ??= new Timer(_ => RunBackgroundActions());
                idle.Change(100, Timeout.Infinite);
            }
        }

        private static void RunBackgroundActions()
        {
            Action[] actions;
            lock (backgroundActions)
            {
                actions = backgroundActions.ToArray();
                backgroundActions.Clear();
            }

            foreach (var action in actions)
                BaseObject.Invoke(action);
        }

        /// <summary>Runs the action on a pool thread.</summary>
        public static Task AddBackgroundAction(Action action) => Task.Run(action);

        public static void BeginBusyCursor() => Interlocked.Increment(ref busyCursor);

        public static void EndBusyCursor() => Interlocked.Decrement(ref busyCursor);

        public static void Log(string message)
        {
            Debug.WriteLine(message);
            LogMessage?.Invoke(message);
        }

        public static void LogIf(string message, bool condition)
        {
            if (condition)
                Log(message);
        }

        public static void LogWarning(string message) => Log("Warning: " + message);

        public static void LogError(string message) => Log("Error: " + message);
    }

    public static class DebugUtils
    {
        public static bool IsDebugDefinedAndAttached => System.Diagnostics.Debugger.IsAttached;
    }

    public static class AssemblyUtils
    {
        /// <summary>
        /// Loads the assembly by name and creates the type; null when either is not there.
        /// </summary>
        public static T ActivatorCreateInstance<T>(string assemblyName, string typeName)
            where T : class
        {
            try
            {
                var assembly = Assembly.Load(new AssemblyName(assemblyName));
                var type = assembly.GetType(typeName, throwOnError: false);
                return type == null ? null : Activator.CreateInstance(type) as T;
            }
            catch (Exception e) when (e is System.IO.IOException || e is BadImageFormatException || e is TargetInvocationException || e is MissingMethodException)
            {
                App.LogError(e.Message);
                return null;
            }
        }
    }

    public static class StringUtils
    {
        private static readonly string[] NewLines = { "\r\n", "\n", "\r" };

        /// <summary>Splits text into lines; with <paramref name="removeEmpty"/> empty lines are dropped.</summary>
        public static string[] Split(string text, bool removeEmpty)
            => (text ?? string.Empty).Split(NewLines, removeEmpty ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);

        /// <summary>"_Evaluate" gives "Evaluate": the underscores that mark access keys are removed.</summary>
        public static string RemoveUnderscore(this string s) => s?.Replace("_", string.Empty);
    }

    public static class DoubleUtils
    {
        private const double Epsilon = 2.2204460492503131e-016;

        public static bool AreClose(double value1, double value2)
        {
            if (value1 == value2)
                return true;
            double eps = (Math.Abs(value1) + Math.Abs(value2) + 10.0) * Epsilon;
            double delta = value1 - value2;
            return -eps < delta && eps > delta;
        }

        public static bool GreaterThanOrClose(double value1, double value2) => value1 > value2 || AreClose(value1, value2);

        public static bool LessThanOrClose(double value1, double value2) => value1 < value2 || AreClose(value1, value2);
    }

    public static class Emoji
    {
        /// <summary>
        /// True when the text at <paramref name="index"/> starts a sequence measured as one unit: a
        /// surrogate pair, or a character followed by joiners or variation selectors.
        /// <paramref name="length"/> is the sequence length in chars.
        /// </summary>
        public static bool IsEmojiOrInvisibleCharacterToTheRight(string text, int index, out int length)
        {
            length = 0;
            if (text == null || index < 0 || index >= text.Length)
                return false;

            int i = index;
            bool any = false;
            while (i < text.Length)
            {
                int step = char.IsSurrogatePair(text, i) ? 2 : 1;
                if (step == 2)
                    any = true;
                i += step;

                // joiners, variation selectors and skin-tone modifiers glue the next part on
                bool glued = false;
                while (i < text.Length && (text[i] == '\u200D' || (text[i] >= '\uFE00' && text[i] <= '\uFE0F')
                    || (char.IsSurrogatePair(text, i) && char.ConvertToUtf32(text, i) is >= 0x1F3FB and <= 0x1F3FF)))
                {
                    any = true;
                    bool joiner = text[i] == '\u200D';
                    i += char.IsSurrogatePair(text, i) ? 2 : 1;
                    glued = joiner;
                    if (joiner)
                        break;
                }

                if (!glued)
                    break;
            }

            if (!any)
                return false;
            length = i - index;
            return true;
        }
    }

    /// <summary>A command for bindings: Execute and CanExecute run the delegates given.</summary>
    public class Command : System.Windows.Input.ICommand
    {
        private readonly Action<object> execute;
        private readonly Func<object, bool> canExecute;

        public Command(Action<object> execute, Func<object, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => canExecute?.Invoke(parameter) ?? true;

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
                execute?.Invoke(parameter);
        }

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public class TextFromUserParams
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string DefaultValue { get; set; }
        public Action<string> OnApply { get; set; }
        public Action OnCancel { get; set; }
    }

    public static class DialogFactory
    {
        /// <summary>
        /// Raised instead of showing the text input dialog: the handler answers through the
        /// parameters' OnApply or OnCancel. With no handler the request is cancelled.
        /// </summary>
        public static event EventHandler<TextFromUserParams> TextFromUserRequested;

        /// <summary>Shows (records, see App.Windows) the developer tools window.</summary>
        public static void ShowDeveloperTools() => new Window { Title = "Developer Tools" }.Show();

        public static void GetTextFromUserAsync(TextFromUserParams prm)
        {
            var handler = TextFromUserRequested;
            if (handler == null)
                prm.OnCancel?.Invoke();
            else
                handler(null, prm);
        }
    }

    public static class Clipboard
    {
        private static string text;

        public static event EventHandler Changed;

        public static bool ContainsText() => !string.IsNullOrEmpty(text);

        public static string GetText() => text ?? string.Empty;

        public static void SetText(string value)
        {
            text = value;
            Changed?.Invoke(null, EventArgs.Empty);
        }
    }
}

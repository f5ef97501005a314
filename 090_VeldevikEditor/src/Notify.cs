/*
 * What changed in a text source or an editor, as carried by the SourceStateChanged events.
 * 091 (MitaVo) compiles this file too; so does 093 (Veldevik.Editor.Wpf), with WPF defined: namespace Veldevik.Editor.Wpf.
 */
using System;

#if WPF
namespace Veldevik.Editor.Wpf
#else
namespace Veldevik.Editor
#endif
{
    /// <summary>
    /// Flags telling what changed.
    /// </summary>
    [Flags]
    public enum NotifyState
    {
        None = 0,
        PositionChanged = 1,
        TextChanged = 2,
        SelectionChanged = 4,
        ModifiedChanged = 8,
        OverwriteChanged = 16,
        ReadOnlyChanged = 32,
        CountChanged = 64,
        LineStylesChanged = 128,
        SourceChanged = 256,
    }

    /// <summary>
    /// Event data of a change: what changed and the first and last line it touched.
    /// </summary>
    public class NotifyEventArgs : EventArgs
    {
        public NotifyEventArgs(NotifyState state, int firstChanged = 0, int lastChanged = -1)
        {
            State = state;
            FirstChanged = firstChanged;
            LastChanged = lastChanged;
        }

        public NotifyState State { get; }

        public int FirstChanged { get; }

        /// <summary>The last line changed; -1 means to the end of the text.</summary>
        public int LastChanged { get; }
    }

    /// <summary>
    /// Constants of the editor.
    /// </summary>
    public static class EditConsts
    {
        /// <summary>Rows shown at once by the completion list; a page move in it is this many rows.</summary>
        public const int MaxDropDownCount = 8;

        public const int DefaultTabSize = 4;

        public const int DefaultCompletionInterval = 300;

        public const int DefaultHoverInterval = 600;
    }
}

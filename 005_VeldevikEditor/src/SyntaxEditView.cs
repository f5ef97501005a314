/*
 * Wraps a SyntaxEdit editor in a MAUI-hosted ControlView. The constructor creates the editor,
 * optionally of an overridden type, installs MAUI go-to-line and search dialogs, subscribes to
 * every editor event, and ORs scrolling, navigation and selection flags into the editor's defaults
 * before handing it to the base view. Most public members forward straight to the editor, and each
 * editor event is re-raised from the view through a Handler, Raise and On chain. The nested search
 * dialog keeps its checkbox state in SearchSettings.SearchOptions, rewrites regex line-break
 * escapes, and drives Find, ReplaceCurrent and ReplaceAll from button callbacks. Go-to-line
 * prompts are queued on the page dispatcher and move the caret later, after the user answers. Pan
 * gestures scroll one line at a time and are gated by the selection mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using Veldevik.Drawing;
using MitaVo;
using Veldevik.Common;
using Veldevik.Editor.TextSource;
using Veldevik.Editor.Dialogs;
using Veldevik.Editor.CodeCompletion;
using Veldevik.Common.MitaVo;
using Veldevik.Syntax;
using Veldevik.Syntax.Lexer;
using IPainter = Veldevik.Common.MitaVo.IPainter;

#nullable enable
#pragma warning disable
#pragma warning disable CS1591

namespace Veldevik.Editor
{
    /// <summary>
    /// Holds exactly one editor for its whole lifetime: the readonly field is assigned once in the
    /// constructor, and the Control override's setter discards assignments, so the hosted control
    /// cannot be swapped through that property.
    /// </summary>
    public class SyntaxEditView : MitaVo.ControlView
    {
        /// <summary>
        /// Assigned only in the constructor. Every forwarding property and every re-raised event
        /// goes through this instance, and Editor returns the same object.
        /// </summary>
        private readonly SyntaxEdit editor;
        /// <summary>
        /// MauiGotoLineDialog.Execute reads this on every call, so changing it affects later
        /// prompts of every view. False selects SimpleInputDialog.DisplayPromptAsync. True leaves
        /// the action null, so DisplayGotoLineDialog falls back to DefaultDisplayPromptAsync.
        /// </summary>
        public static bool UseDefaultGotoLineDialog = false;
        /// <summary>
        /// Runs once, before the first view is constructed or a static member is used, so the light
        /// default theme is already in place when CreateEditor builds the first editor.
        /// </summary>
        static SyntaxEditView() 
        {
            SyntaxEdit.DefaultVisualThemeType = VisualThemeType.Light;

            InitMauiHandler();
            Veldevik.Common.PlatformUtils.ScaleFactorChanged();
        }

        /// <summary>
        /// The order matters here. The editor must exist before InitializeEditor replaces its
        /// dialogs and before BindToEvents subscribes to it. CreateEditor and BindToEvents are
        /// virtual and run inside this constructor, so their overrides execute before a derived
        /// class's constructor body and cannot rely on fields that body sets.
        /// </summary>
        public SyntaxEditView()
        {
            // The setting goes through the Minimap type, not this editor, so each new view sets it
            // again from whether the app runs on a desktop device.
            Veldevik.Editor.Minimap.AllowVisible = App.IsDesktopDevice;
            Interior.Required();
            editor = CreateEditor();
            InitializeEditor(editor);
            BindToEvents(editor);
            // Flags are combined with | rather than assigned, so the editor's existing scrolling
            // options survive and auto-hidden scrollbars are added to them.
            editor.Scrolling.Options = editor.Scrolling.Options |
                ScrollingOptions.AutoHideScrollbars;
            editor.NavigateOptions = editor.NavigateOptions |
                NavigateOptions.NavigateKeyboard | NavigateOptions.NavigateMouse;
            // Only OverwriteMode is added. SelectKeyboard stays as the editor had it, and that
            // flag decides IsSelectionByMouseEnabled and therefore whether gestures run.
            editor.Selection.Options = editor.Selection.Options | SelectionOptions.OverwriteMode;
            // Transparency and word wrap are turned on as defaults here; the Transparent and
            // WordWrap forwarding properties can change them after construction.
            editor.Transparent = true;
            editor.WordWrap = true;

            // Assigning through base bypasses this class's Control override, whose setter discards
            // values, so the base view really stores the editor as its hosted control.
            base.Control = editor;
            // Runs last, after the editor is hosted. It is virtual, so a derived view can register
            // different gestures or none.
            RegisterDefaultGestures();
        }

        /// <summary>
        /// Raw flags that default to true. CanPan, CanSwipe and IsGesturesEnabled combine them with
        /// the selection mode, so a stored true does not by itself enable a gesture.
        /// </summary>
        private bool canSwipe = true;
        private bool canPan = true;
        private bool isGesturesEnabled = true;

        /// <summary>
        /// Only CreateEditor reads this, so setting it affects views constructed afterwards and
        /// leaves existing ones alone. The type needs a public parameterless constructor and must
        /// derive from SyntaxEdit, or creation throws.
        /// </summary>
        public static Type? SyntaxEditTypeOverride { get; set; }

        /// <summary>
        /// The getter always returns the editor field. The setter accepts any value and drops it.
        /// </summary>
        public override Control Control
        {
            get
            {
                return editor;
            }

            set
            {
            }
        }

        public SyntaxEdit Editor
        {
            get
            {
                return editor;
            }
        }

        /// <summary>
        /// True only when IsGesturesEnabled and the stored canPan flag are both true. OnPanGesture
        /// checks it on every update. Example: with canPan true but SelectKeyboard cleared,
        /// IsGesturesEnabled is false and this returns false.
        /// </summary>
        [Browsable(false)]
        public virtual bool CanPan
        {
            get
            {
                return IsGesturesEnabled && canPan;
            }

            set
            {
                canPan = value;
            }
        }

        /// <summary>
        /// Gated the same way as CanPan, but with the separate canSwipe flag. Setting it stores
        /// only the raw flag, so reading it back may still give false.
        /// </summary>
        [Browsable(false)]
        public virtual bool CanSwipe
        {
            get
            {
                return IsGesturesEnabled && canSwipe;
            }

            set
            {
                canSwipe = value;
            }
        }

        /// <summary>
        /// Returns false whenever IsSelectionByMouseEnabled is true, whatever the stored flag says;
        /// the setter changes only the stored part. Example: stored true with SelectKeyboard
        /// present gives true. Removing SelectKeyboard makes it false without any assignment.
        /// </summary>
        public virtual bool IsGesturesEnabled
        {
            get
            {
                return !IsSelectionByMouseEnabled && isGesturesEnabled;
            }

            set
            {
                isGesturesEnabled = value;
            }
        }

        /// <summary>
        /// Computed on every read from the editor's current selection options: true exactly when
        /// the SelectKeyboard flag is absent.
        /// </summary>
        public bool IsSelectionByMouseEnabled
        {
            get
            {
                return !Editor.Selection.Options.HasFlag(SelectionOptions.SelectKeyboard);
            }
        }

        /// <summary>
        /// Returns Cancel without prompting when the editor has no parent page or no ControlView
        /// container. Otherwise it queues the prompt and returns OK at once, before the user
        /// answers; the caret moves later, inside a continuation. Line numbers shown to the user
        /// are 1-based, while Position.Y and MoveToLineAndCenterIt use 0-based indexes.
        /// </summary>
        public static DialogResult DisplayGotoLineDialog(SyntaxEdit editor, Maui.DisplayPromptAsyncDelegate? action = null)
        {
            var containerView = ControlView.GetContainer(editor) as ControlView;
            var page = editor.GetParentPage();
            if(page is null || containerView is null)
                return DialogResult.Cancel;
            // Both values are captured before dispatch, so the prompt shows the caret line and
            // line count from when the dialog was requested. Example: with the caret at Y=9 of 40
            // lines, the initial text is 10 and the subtitle ends in "(10 - 40)".
            var line = editor.Position.Y + 1;
            var maxLine = editor.Lines.Count;
            // DispatchAsync schedules the lambda on the page's dispatcher. The returned task is
            // not awaited, so this method does not wait for the prompt to open or close.
            var query = page.Dispatcher.DispatchAsync(() =>
            {
                var sub = string.Format(
                    UI.Localization.CommonStrings.Default.LineNumber + " ({0} - {1})",
                    line, maxLine);
                var title = UI.Localization.CommonStrings.Default.WindowTitleGoToLine;
                // A null action means the default prompt implementation is used; this is the path
                // taken when UseDefaultGotoLineDialog is true.
                action ??= Maui.SimpleInputDialog.DefaultDisplayPromptAsync;
                var promptQuery = action(containerView, title, sub,
                    UI.Localization.CommonStrings.Default.ButtonOk,
                    UI.Localization.CommonStrings.Default.ButtonCancel, null, -1,
                    Microsoft.Maui.Keyboard.Numeric, line.ToString());
                // Focus returns to the container whenever the prompt task finishes, whatever its
                // outcome, with a 2000 timeout value. This continuation is independent of the next
                // one, so their relative order is not fixed.
                promptQuery.ContinueWith(s =>
                {
                    containerView?.TrySetFocusWithTimeout(2000);
                });
                promptQuery.ContinueWith(s =>
                {
                    // Input that does not parse as an int, including empty text, leaves the caret
                    // where it was.
                    if (!int.TryParse(s.Result, out int numResult))
                        return;

                    // The number is clamped into 1..maxLine and then shifted to 0-based. Example
                    // with 40 lines: 0 becomes 1 and moves to index 0, 99 becomes 40 and moves to
                    // index 39, and 12 moves to index 11.
                    numResult = Math.Max(numResult, 1);
                    numResult = Math.Min(numResult, maxLine);

                    // The move is handed to BaseObject.Invoke instead of running directly in the
                    // task continuation.
                    BaseObject.Invoke(() =>
                    {
                        SyntaxEditUtils.MoveToLineAndCenterIt(
                            editor, numResult - 1, 0);
                    });
                });
                return promptQuery;
            });
            return DialogResult.OK;
        }

        /// <summary>
        /// Does nothing when Interior has no border or that border has no inner border object.
        /// Otherwise the four sides are set in left, top, right, bottom order.
        /// </summary>
        public virtual void SetBorderWidth(
            double left, double top, double right, double bottom)
        {
            var bs = Interior.Border?.Border;
            if(bs is null)
                return;
            bs.SetWidth(new UI.Thickness(left, top, right, bottom));
        }

        public override void RaiseSystemColorsChanged()
        {
            base.RaiseSystemColorsChanged();
        }

        /// <summary>
        /// All updates are ignored while CanPan is false. Each Running update scrolls one line: up
        /// when the total vertical offset since the gesture began is positive, down when it is
        /// negative, and not at all at zero. TotalY is cumulative, so a drag held in one direction
        /// keeps scrolling one line on every update.
        /// </summary>
        protected override void OnPanGesture(Microsoft.Maui.Controls.PanUpdatedEventArgs e)
        {
            if(!CanPan)
                return;
            if (e.StatusType == Microsoft.Maui.GestureStatus.Running)
            {
                if (e.TotalY > 0)
                    Editor.RaiseScrollLineUp();
                else if(e.TotalY < 0)
                    Editor.RaiseScrollLineDown();
            }
        }

        /// <summary>
        /// Desktop devices get no gestures from here. Other devices request only the pan gesture,
        /// which is what feeds OnPanGesture.
        /// </summary>
        protected virtual void RegisterDefaultGestures()
        {
            if (App.IsDesktopDevice)
                return;

            RequirePanGesture();
        }

        /// <summary>
        /// When the editor reports visible children, the base handling runs instead. Otherwise the
        /// selection is cleared first so SelectWord starts from an empty selection, and the state
        /// is set to Changing only after the word is selected.
        /// </summary>
        protected override void OnDoubleTapGesture(Microsoft.Maui.Controls.TappedEventArgs e)
        {
            if (Editor.HasVisibleChildren)
            {
                base.OnDoubleTapGesture(e);
                return;
            }

            Editor.Selection.Clear();
            Editor.Selection.SelectWord();
            Editor.Selection.SelectionState = SelectionState.Changing;
        }

        /// <summary>
        /// Uses SyntaxEditForMaui unless SyntaxEditTypeOverride is set. Activator.CreateInstance
        /// throws when the type lacks a public parameterless constructor, and the cast throws
        /// InvalidCastException when the type is not a SyntaxEdit.
        /// </summary>
        protected virtual SyntaxEdit CreateEditor()
        {
            SyntaxEdit result;
            if (SyntaxEditTypeOverride is null)
                result = new SyntaxEditForMaui();
            else
                result = (SyntaxEdit)Activator.CreateInstance(SyntaxEditTypeOverride);
            return result;
        }

        /// <summary>
        /// Replaces the editor's go-to-line and search dialogs with the nested MAUI
        /// implementations. The constructor calls it after CreateEditor and before BindToEvents.
        /// </summary>
        protected virtual void InitializeEditor(SyntaxEdit editor)
        {
            editor.GotoLineDialog = new MauiGotoLineDialog();
            editor.SearchDialog = new SearchDialogForMaui();
        }
        
        /// <summary>
        /// Non-modal search panel. Execute shows a SimpleSearchDialog and wires its buttons to
        /// local functions that drive the editor. Before each search, the checkbox states are
        /// copied into SearchSettings.SearchOptions.
        /// </summary>
        protected class SearchDialogForMaui : PlessSearchDialog
        {
            /// <summary>
            /// After the base handling, hides the panel found in the search object's absolute
            /// layout and returns focus to the editor. When there is no layout or no panel in it,
            /// only the base handling runs.
            /// </summary>
            public override void DoneSearch(ISearch search)
            {
                base.DoneSearch(search);

                // This is the same layout Execute searches for an existing panel.
                var layout = search.GetObjectAbsoluteLayout();

                if (layout is null)
                    return;

                var dialog = layout.FindViewInContainer<Veldevik.Maui.SimpleSearchDialog>();
                if (dialog is null)
                    return;

                dialog.IsVisible = false;
                search.TrySetFocusWithTimeout();
            }

            /// <summary>
            /// Always returns Cancel, because results are applied through the button callbacks
            /// while the panel stays open rather than returned. Nothing is shown when the search
            /// target is not a SyntaxEdit, or when its page or absolute layout cannot be found.
            /// </summary>
            public override DialogResult Execute(ISearch search, bool isModal, bool isReplace)
            {
                var page = search.GetObjectPage();
                var editor = search as SyntaxEdit;
                var layout = search.GetObjectAbsoluteLayout();
                if (editor is null)
                    return DialogResult.Cancel;
                
                Veldevik.Maui.SimplePopupDialog.HideDialogs(layout, typeof(Veldevik.Maui.SimpleSearchDialog));

                if(page is not null && layout is not null)
                {
                    // An existing panel in the layout is reused, so the callbacks below are
                    // reassigned on every call and always capture the current editor, search
                    // object and dialog.
                    var dialog = layout.FindViewInContainer<Veldevik.Maui.SimpleSearchDialog>();
                    if(dialog is null)
                        dialog = new Veldevik.Maui.SimpleSearchDialog();
                    dialog.IsReplaceVisible = isReplace;

                    dialog.CancelValueWaiter();
                    dialog.SetAlignedPosition(search,
                        Veldevik.Maui.SimplePopupDialog.DefaultAlignedPosition,
                        Veldevik.Maui.SimplePopupDialog.DefaultAlignedOrigin);

                    // The checkboxes start from the stored options, so the last choices carry over
                    // between openings. Selection-only is enabled only when the editor has a
                    // non-empty selection.
                    var op = SearchSettings.SearchOptions;
                    dialog.IsCaseSensitive =
                        op.HasFlag(SearchOptions.CaseSensitive);
                    dialog.IsRegularExpression =
                        op.HasFlag(SearchOptions.Regex);
                    dialog.IsSelectionOnly =
                        op.HasFlag(SearchOptions.Selected);
                    dialog.IsWholeWords =
                        op.HasFlag(SearchOptions.WholeWord);
                    dialog.IsSelectionOnlyEnabled =
                        !editor.Selection.IsEmpty;
                    dialog.IsVisible = true;
                    dialog.Entry.Focus();
                    // Each callback is assigned rather than added, so a reused panel replaces its
                    // earlier handlers and a click never triggers a search twice.
                    dialog.FindNextButtonClicked = () =>
                    {
                        FindNext();
                    };
                    dialog.FindPreviousButtonClicked = () =>
                    {
                        FindPrevious();
                    };
                    dialog.ReplaceButtonClicked = () =>
                    {
                        Replace();
                    };
                    dialog.ReplaceAllButtonClicked = () =>
                    {
                        ReplaceAll();
                    };
                    // Cancel and OK both only close the panel and refocus the editor; neither one
                    // runs a search.
                    dialog.CancelButtonAction = () =>
                    {
                        Done();
                    };
                    dialog.OkButtonAction = () =>
                    {
                        Done();
                    };

                    void Done()
                    {
                        dialog.IsVisible = false;
                        search.TrySetFocusWithTimeout();
                    }

                    // Empty find text does nothing. Options are read from the checkboxes first,
                    // then SearchUp is cleared for next or set for previous. The same direction
                    // flag also makes CreateRegEx build a right-to-left regex. A failed find shows
                    // the not-found notice.
                    void DoFind(bool findNext)
                    {
                        var textToFind = dialog.Entry.Text;
                        if (string.IsNullOrEmpty(textToFind))
                            return;

                        ExtractOptions();
                        if (findNext)
                            SearchSettings.SearchOptions &=
                                ~SearchOptions.SearchUp;
                        else
                            SearchSettings.SearchOptions |=
                                 SearchOptions.SearchUp;

                        // The regex is rebuilt on every call from the current text and flags, so a
                        // change of direction or case between clicks applies to the next click.
                        if (!editor.Find(textToFind, SearchSettings.SearchOptions,
                            CreateRegEx(textToFind)))
                            search.ShowNotFound(textToFind);
                    }

                    // Finds the next match with Replace set and Once cleared, then replaces the
                    // current match. When the find fails, it reports not found and replaces
                    // nothing. A null replacement entry counts as empty text, so the match is
                    // replaced by nothing.
                    void DoReplace(bool findNext)
                    {
                        var textToFind = dialog.Entry.Text;
                        var textToReplace = dialog.SecondEntry.Text ?? string.Empty;
                        if (string.IsNullOrEmpty(textToFind))
                            return;

                        ExtractOptions();
                        if (findNext)
                            SearchSettings.SearchOptions &=
                                ~SearchOptions.SearchUp;
                        else
                            SearchSettings.SearchOptions |=
                                 SearchOptions.SearchUp;

                        SearchSettings.SearchOptions &= ~SearchOptions.Once;
                        SearchSettings.SearchOptions |= SearchOptions.Replace;

                        var rex = CreateRegEx(textToFind);
                        if (!editor.Find(textToFind,
                            SearchSettings.SearchOptions, rex))
                        {
                            search.ShowNotFound(textToFind);
                            return;
                        }

                        Match? match = null;

                        editor.ReplaceCurrent(textToReplace, SearchSettings.SearchOptions, match);
                    }

                    // Returns null when the Regex option is off, and also when the pattern fails
                    // to compile. In that case the exception goes to ErrorHandler and Find is
                    // still called, with a null regex. The escapes are corrected on a copy, while
                    // the options are computed from the text as typed.
                    Regex? CreateRegEx(string textToFind)
                    {
                        Regex? result = null;

                        if (SearchSettings.SearchOptions.HasFlag(SearchOptions.Regex))
                            try
                            {
                                var t = textToFind;
                                CorrectReEscapes(ref t);
                                result = new Regex(t, CalcRegexOptions(textToFind));
                            }
                            catch(Exception e)
                            {
                                result = null;
                                ErrorHandler.Error(e);
                            }
                        return result;
                    }

                    // Combines three independent flags: RightToLeft when searching up, IgnoreCase
                    // unless CaseSensitive is set, and Multiline when the typed text contains a
                    // backslash-r or backslash-n escape. Example: typed a\nb, with a literal
                    // backslash, case sensitivity off and search down gives IgnoreCase |
                    // Multiline.
                    RegexOptions CalcRegexOptions(string? text)
                    {
                        bool ignoreCase = !SearchSettings.SearchOptions.HasFlag(SearchOptions.CaseSensitive);
                        var options = 
                            (SearchSettings.SearchOptions.HasFlag(SearchOptions.SearchUp) ? RegexOptions.RightToLeft : RegexOptions.None) | 
                            (ignoreCase ? RegexOptions.IgnoreCase : default) |
                            ((text is not null &&
                            (text.IndexOf(@"\r") >= 0 || text.IndexOf(@"\n") >= 0)) ? RegexOptions.Multiline : RegexOptions.None);
                        return options;
                    }

                    // Sets or clears one flag and writes the whole value back, leaving every other
                    // flag as it was.
                    void SetOption(SearchOptions option, bool value)
                    {
                        var op = SearchSettings.SearchOptions;
                        if(value)
                            op |= option;
                        else
                            op &= ~option;
                        SearchSettings.SearchOptions = op;
                    }

                    // Touches only the four checkbox flags. SearchUp, Replace and Once are left to
                    // the callers, which adjust them after this runs.
                    void ExtractOptions()
                    {
                        var matchCase = dialog.IsCaseSensitive;
                        var regEx = dialog.IsRegularExpression;
                        var selectionOnly = dialog.IsSelectionOnly;
                        var wholeWord = dialog.IsWholeWords;
                        SetOption(SearchOptions.CaseSensitive, matchCase);
                        SetOption(SearchOptions.Regex, regEx);
                        SetOption(SearchOptions.Selected, selectionOnly);
                        SetOption(SearchOptions.WholeWord, wholeWord);
                    }

                    void FindNext()
                    {
                        DoFind(true);
                    }

                    void FindPrevious()
                    {
                        DoFind(false);
                    }

                    void Replace()
                    {
                        DoReplace(true);
                    }

                    // Sets Replace and Once without touching the direction, so SearchUp keeps
                    // whatever the last find or replace left there. On success, the number of
                    // replacements reported by ReplaceAll is shown in a message with the panel
                    // title. When nothing matches, it reports not found instead.
                    void ReplaceAll()
                    {
                        var textToFind = dialog.Entry.Text;
                        var textToReplace = dialog.SecondEntry.Text ?? string.Empty;
                        if (string.IsNullOrEmpty(textToFind))
                            return;
                        ExtractOptions();

                        SearchSettings.SearchOptions |= SearchOptions.Replace;
                        SearchSettings.SearchOptions |= SearchOptions.Once;
                        // counter is read only on the success path.
                        if(!editor.ReplaceAll(textToFind, textToReplace,
                            SearchSettings.SearchOptions, CreateRegEx(textToFind),
                            out var counter))
                        {
                            search.ShowNotFound(textToFind);
                            return;
                        }
                        MessageBoxHandler.Show(string.Format(StringConsts.OccurrencesReplaced, counter),
                            dialog.Title, null);
                    }
                }

                return DialogResult.Cancel;
            }

            /// <summary>
            /// Counts the backslashes directly before index and returns true when that count is
            /// odd, meaning the character at index is escaped. Example: in x followed by three
            /// backslashes and n, index 4 toggles three times and gives true. With two backslashes
            /// it gives false, because they escape each other.
            /// </summary>
            internal static bool IsInverted(string s, int index)
            {
                bool invertedChar = false;
                for (; index > 0; index--)
                {
                    if (s[index - 1] == '\\')
                        invertedChar = !invertedChar;
                    else
                        break;
                }

                return invertedChar;
            }

            /// <summary>
            /// Removes every escaped r, then turns every escaped n into the escapes r and n, so
            /// both \n and \r\n in a pattern end up matching a CR LF pair. The order matters:
            /// converting n first would insert \r escapes that the r pass would then delete.
            /// Example: \r\n becomes \n after the first pass and \r\n again after the second.
            /// </summary>
            internal static void CorrectReEscapes(ref string s)
            {
                Convert(ref s, 'r', string.Empty);
                Convert(ref s, 'n', @"\r\n");
            }

            /// <summary>
            /// Walks from the end toward the start, so edits at index-1 and beyond never shift
            /// characters that are still to be visited. Each escaped ch loses both its backslash
            /// and itself, and replace is inserted in their place unless it is empty. Index 0 is
            /// never tested, since nothing before it can escape it. Example: a\nb with ch n and
            /// replace \r\n becomes a\r\nb.
            /// </summary>
            internal static void Convert(ref string s, char ch, string replace)
            {
                for (var index = s.Length - 1; index > 0; index--)
                {
                    if (s[index] == ch && IsInverted(s, index))
                    {
                        s = s.Remove(index - 1, 2);
                        if (replace != string.Empty)
                            s = s.Insert(index - 1, replace);
                    }
                }
            }
            
        }

        /// <summary>
        /// Adds no members. It is the concrete editor type CreateEditor builds when
        /// SyntaxEditTypeOverride is null.
        /// </summary>
        protected class SyntaxEditForMaui : SyntaxEdit
        {
        }

        /// <summary>
        /// Routes every go-to-line request to DisplayGotoLineDialog. The lines and line arguments
        /// are not read; the caret line and line count come from the editor, and
        /// DisplayGotoLineDialog moves the caret itself.
        /// </summary>
        protected class MauiGotoLineDialog : IGotoLineDialog
        {
            public event HelpEventHandler? HelpRequested;

            /// <summary>
            /// The getter returns AbstractControl.DefaultFont and the setter discards values, so
            /// assigning a font has no effect.
            /// </summary>
            public virtual Font Font
            {
                get => AbstractControl.DefaultFont;
                set { }
            }

            public virtual bool UseAsync => false;

            /// <summary>
            /// Raises HelpRequested with this dialog as sender; nothing happens when no handler is
            /// attached.
            /// </summary>
            public virtual void RaiseHelpRequested(HelpEventArgs e)
            {
                this.HelpRequested?.Invoke(this, e);
            }

            /// <summary>
            /// sender must be a SyntaxEdit, or the cast throws. The result is whatever
            /// DisplayGotoLineDialog returns, so OK means the prompt was queued, not that a line
            /// was chosen.
            /// </summary>
            public virtual DialogResult Execute(object sender, int lines,
                ref int line)
            {
                Maui.DisplayPromptAsyncDelegate? action = null;
                if (!UseDefaultGotoLineDialog)
                    action = Maui.SimpleInputDialog.DisplayPromptAsync;
                return DisplayGotoLineDialog((SyntaxEdit)sender, action);
            }

            /// <summary>
            /// The owner window is ignored, and the call forwards to the three-argument overload.
            /// </summary>
            public virtual DialogResult Execute(object sender, int lines, ref int line, IWin32Window owner)
            {
                return Execute(sender, lines, ref line);
            }

            public virtual void ExecuteAsync(object sender, int lines, int line, IWin32Window? owner, Action<int> onApply)
            {
                
            }
        }

        /// <summary>
        /// Each event below mirrors the editor event of the same name. It is raised from the view,
        /// with the view as sender, after the editor fires it; BindToEvents connects each pair.
        /// </summary>
        public event EventHandler? SelectionChanged;

        public event EventHandler<SourceChangedEventArgs>? SourceChanged;

        public event DrawHeaderEvent? DrawHeader;

        public event UrlJumpEvent? JumpToUrl;

        public event HyperTextEvent? CheckHyperText;

        public event EventHandler? GutterClick;

        public event EventHandler? GutterDblClick;

        public event DrawUserMarginEvent? DrawUserMargin;

        public event WordSpellEvent? WordSpell;

        public event EventHandler? VerticalScroll;

        public event EventHandler? HorizontalScroll;

        public event EventHandler? ScrollButtonClick;

        public event UndoEvent? UndoEvent;

        public event NotifyEvent? SourceStateChanged;

        public event EventHandler? ModifiedChanged;

        public event MitaVo.PaintEventHandler? PaintBackground;

        public event PromptOnReplaceEvent? PromptOnReplace;

        public event EventHandler? BeforeNavigateToDeclaration;

        public event EventHandler? AfterNavigateToDeclaration;

        public event CustomDrawEvent? CustomDraw;

        /// <summary>
        /// Handlers receive the view rather than the editor as sender, so code that needs the
        /// editor itself should go through Editor.
        /// </summary>
        public event CodeCompletionEvent? NeedCodeCompletion;

        public event CodeSnippetEvent? CodeSnippetInserted;

        public event EventHandler? SplitHorz;

        public event EventHandler? SplitVert;

        public event EventHandler? UnsplitHorz;

        public event EventHandler? UnsplitVert;

        public event AutoCorrectEvent? AutoCorrect;

        /// <summary>
        /// The forwarding properties from here on hold no state of their own. Every read and write
        /// goes straight to the editor, so values set on the editor directly are seen here as well.
        /// </summary>
        public int? MinCodeCompletionInterval
        {
            get
            {
                return Editor.MinCodeCompletionInterval;
            }

            set
            {
                Editor.MinCodeCompletionInterval = value;
            }
        }

        public Cursor Cursor
        {
            get
            {
                return Editor.Cursor;
            }

            set
            {
                Editor.Cursor = value;
            }
        }

        public Veldevik.Drawing.Font Font
        {
            get
            {
                return Editor.Font;
            }

            set
            {
                Editor.Font = value;
            }
        }

        public string Text
        {
            get
            {
                return Editor.Text;
            }

            set
            {
                Editor.Text = value;
            }
        }

        public VisualThemeType VisualThemeType
        {
            get
            {
                return Editor.VisualThemeType;
            }

            set
            {
                Editor.VisualThemeType = value;
            }
        }

        public IVisualTheme? VisualTheme
        {
            get
            {
                return Editor.VisualTheme;
            }

            set
            {
                Editor.VisualTheme = value;
            }
        }

        public IVisualTheme? EffectiveVisualTheme
        {
            get
            {
                return Editor.EffectiveVisualTheme;
            }
        }

        public ITextSource InnerTextSource
        {
            get
            {
                return Editor.InnerTextSource;
            }
        }

        public bool AllowDrop
        {
            get
            {
                return Editor.AllowDrop;
            }

            set
            {
                Editor.AllowDrop = value;
            }
        }

        public ContextMenuStrip? DefaultMenu
        {
            get
            {
                return Editor.DefaultMenu;
            }

            set
            {
                Editor.DefaultMenu = value;
            }
        }

        public ITextSource Source
        {
            get
            {
                return Editor.Source;
            }

            set
            {
                Editor.Source = value;
            }
        }

        /// <summary>
        /// Lines.Count is the upper bound DisplayGotoLineDialog clamps to.
        /// </summary>
        public ITextStrings Lines
        {
            get
            {
                return Editor.Lines;
            }

            set
            {
                Editor.Lines = value;
            }
        }

        public IDisplayStrings DisplayLines
        {
            get
            {
                return Editor.DisplayLines;
            }
        }

        /// <summary>
        /// The selection's options decide IsSelectionByMouseEnabled and therefore gesture gating.
        /// Its emptiness decides whether the search panel enables the selection-only checkbox.
        /// </summary>
        public ISelection Selection
        {
            get
            {
                return Editor.Selection;
            }

            set
            {
                Editor.Selection = value;
            }
        }

        public IGutter Gutter
        {
            get
            {
                return Editor.Gutter;
            }

            set
            {
                Editor.Gutter = value;
            }
        }

        public IMinimap Minimap
        {
            get
            {
                return Editor.Minimap;
            }

            set
            {
                Editor.Minimap = value;
            }
        }

        public IMargin EditMargin
        {
            get
            {
                return Editor.EditMargin;
            }

            set
            {
                Editor.EditMargin = value;
            }
        }

        public IPainter Painter
        {
            get
            {
                return Editor.Painter;
            }
        }

        public IKeyList KeyList
        {
            get
            {
                return Editor.KeyList;
            }
        }

        public IEditLineStyles LineStyles
        {
            get
            {
                return Editor.LineStyles;
            }

            set
            {
                Editor.LineStyles = value;
            }
        }

        public IPrinting Printing
        {
            get
            {
                return Editor.Printing;
            }

            set
            {
                Editor.Printing = value;
            }
        }

        public IWhiteSpace WhiteSpace
        {
            get
            {
                return Editor.WhiteSpace;
            }

            set
            {
                Editor.WhiteSpace = value;
            }
        }

        public ILineSeparator LineSeparator
        {
            get
            {
                return Editor.LineSeparator;
            }

            set
            {
                Editor.LineSeparator = value;
            }
        }

        public IOutlining Outlining
        {
            get
            {
                return Editor.Outlining;
            }

            set
            {
                Editor.Outlining = value;
            }
        }

        public IEditBraceMatching Braces
        {
            get
            {
                return Editor.Braces;
            }

            set
            {
                Editor.Braces = value;
            }
        }

        public IEditHyperText HyperText
        {
            get
            {
                return Editor.HyperText;
            }

            set
            {
                Editor.HyperText = value;
            }
        }

        public IEditSpelling Spelling
        {
            get
            {
                return Editor.Spelling;
            }

            set
            {
                Editor.Spelling = value;
            }
        }

        /// <summary>
        /// The constructor adds AutoHideScrollbars to these options. Replacing the Scrolling
        /// object, or assigning its options outright, can drop that flag.
        /// </summary>
        public IScrolling Scrolling
        {
            get
            {
                return Editor.Scrolling;
            }

            set
            {
                Editor.Scrolling = value;
            }
        }

        public IEditSyntaxPaint SyntaxPaint
        {
            get
            {
                return Editor.SyntaxPaint;
            }

            set
            {
                Editor.SyntaxPaint = value;
            }
        }

        public IEditPages Pages
        {
            get
            {
                return Editor.Pages;
            }

            set
            {
                Editor.Pages = value;
            }
        }

        public bool AcceptTabs
        {
            get
            {
                return Editor.AcceptTabs;
            }

            set
            {
                Editor.AcceptTabs = value;
            }
        }

        public bool AcceptReturns
        {
            get
            {
                return Editor.AcceptReturns;
            }

            set
            {
                Editor.AcceptReturns = value;
            }
        }

        public EditBorderStyle BorderStyle
        {
            get
            {
                return Editor.BorderStyle;
            }

            set
            {
                Editor.BorderStyle = value;
            }
        }

        public Veldevik.Drawing.Color BorderColor
        {
            get
            {
                return Editor.BorderColor;
            }

            set
            {
                Editor.BorderColor = value;
            }
        }

        public int BorderWidth
        {
            get
            {
                return Editor.BorderWidth;
            }

            set
            {
                Editor.BorderWidth = value;
            }
        }

        public int LineSpace
        {
            get
            {
                return Editor.LineSpace;
            }

            set
            {
                Editor.LineSpace = value;
            }
        }

        public double ClientWidth
        {
            get
            {
                return Editor.ClientWidth;
            }
        }

        public double ClientHeight
        {
            get
            {
                return Editor.ClientHeight;
            }
        }

        public int CharsInWidth
        {
            get
            {
                return Editor.CharsInWidth;
            }
        }

        public int LinesInHeight
        {
            get
            {
                return Editor.LinesInHeight;
            }
        }

        public RectD ClientRect
        {
            get
            {
                return Editor.ClientRect;
            }
        }

        public RectD ClientArea
        {
            get
            {
                return Editor.ClientArea;
            }
        }

        /// <summary>
        /// The constructor sets this to true.
        /// </summary>
        public bool Transparent
        {
            get
            {
                return Editor.Transparent;
            }

            set
            {
                Editor.Transparent = value;
            }
        }

        public bool UseDefaultMenu
        {
            get
            {
                return Editor.UseDefaultMenu;
            }

            set
            {
                Editor.UseDefaultMenu = value;
            }
        }

        public Func<string, ISyntaxEdit>? OpenSharedEditorFunc
        {
            get
            {
                return Editor.OpenSharedEditorFunc;
            }

            set
            {
                Editor.OpenSharedEditorFunc = value;
            }
        }

        public string[] Strings
        {
            get
            {
                return Editor.Strings;
            }

            set
            {
                Editor.Strings = value;
            }
        }

        public IEventHandlers EventHandlers
        {
            get
            {
                return Editor.EventHandlers;
            }
        }

        public IOutlineRange? ActiveOutlineRange
        {
            get
            {
                return Editor.ActiveOutlineRange;
            }
        }

        public PointD MousePosition
        {
            get
            {
                return Editor.MousePosition;
            }
        }

        public ILexer? Lexer
        {
            get
            {
                return Editor.Lexer;
            }

            set
            {
                Editor.Lexer = value;
            }
        }

        public bool HighlightSearchResults
        {
            get
            {
                return Editor.HighlightSearchResults;
            }

            set
            {
                Editor.HighlightSearchResults = value;
            }
        }

        public bool InIncrementalSearch
        {
            get
            {
                return Editor.InIncrementalSearch;
            }
        }

        public bool InCycledSearch
        {
            get
            {
                return Editor.InCycledSearch;
            }

            set
            {
                Editor.InCycledSearch = value;
            }
        }

        public string IncrementalSearchString
        {
            get
            {
                return Editor.IncrementalSearchString;
            }
        }

        public System.Drawing.Point SearchPos
        {
            get
            {
                return Editor.SearchPos;
            }

            set
            {
                Editor.SearchPos = value;
            }
        }

        /// <summary>
        /// These are the editor's own search options. The nested search panel reads and writes
        /// SearchSettings.SearchOptions instead, and passes that value to Find and ReplaceAll.
        /// </summary>
        public SearchOptions SearchOptions
        {
            get
            {
                return Editor.SearchOptions;
            }

            set
            {
                Editor.SearchOptions = value;
            }
        }

        public int SearchLen
        {
            get
            {
                return Editor.SearchLen;
            }
        }

        public bool FirstSearch
        {
            get
            {
                return Editor.FirstSearch;
            }

            set
            {
                Editor.FirstSearch = value;
            }
        }

        /// <summary>
        /// Defaults to the SearchDialogForMaui installed by InitializeEditor; assigning another
        /// dialog replaces that panel for this editor.
        /// </summary>
        public ISearchDialog SearchDialog
        {
            get
            {
                return Editor.SearchDialog;
            }

            set
            {
                Editor.SearchDialog = value;
            }
        }

        public SearchDialogAppearance SearchDialogAppearance
        {
            get
            {
                return Editor.SearchDialogAppearance;
            }

            set
            {
                Editor.SearchDialogAppearance = value;
            }
        }

        public bool IsSearchFocused
        {
            get
            {
                return Editor.IsSearchFocused;
            }
        }

        public bool IsSearchActive
        {
            get
            {
                return Editor.IsSearchActive;
            }
        }

        /// <summary>
        /// Defaults to the MauiGotoLineDialog installed by InitializeEditor.
        /// UseDefaultGotoLineDialog is read only by that type, so the switch has no effect once a
        /// different dialog is assigned here.
        /// </summary>
        public IGotoLineDialog GotoLineDialog
        {
            get
            {
                return Editor.GotoLineDialog;
            }

            set
            {
                Editor.GotoLineDialog = value;
            }
        }

        public bool SearchGlobal
        {
            get
            {
                return Editor.SearchGlobal;
            }

            set
            {
                Editor.SearchGlobal = value;
            }
        }

        public bool KeepCaretOnLostFocus
        {
            get
            {
                return Editor.KeepCaretOnLostFocus;
            }

            set
            {
                Editor.KeepCaretOnLostFocus = value;
            }
        }

        public bool HideCaret
        {
            get
            {
                return Editor.HideCaret;
            }

            set
            {
                Editor.HideCaret = value;
            }
        }

        public IRange CurrentBlockRange
        {
            get
            {
                return Editor.CurrentBlockRange;
            }
        }

        public bool HighlightCurrentBlock
        {
            get
            {
                return Editor.HighlightCurrentBlock;
            }

            set
            {
                Editor.HighlightCurrentBlock = value;
            }
        }

        public bool HighlightSymbolReferences
        {
            get
            {
                return Editor.HighlightSymbolReferences;
            }

            set
            {
                Editor.HighlightSymbolReferences = value;
            }
        }

        public bool HighlightReferences
        {
            get
            {
                return Editor.HighlightReferences;
            }

            set
            {
                Editor.HighlightReferences = value;
            }
        }

        public bool HighlightMatchingBlocks
        {
            get
            {
                return Editor.HighlightMatchingBlocks;
            }

            set
            {
                Editor.HighlightMatchingBlocks = value;
            }
        }

        /// <summary>
        /// The constructor adds keyboard and mouse navigation to the editor's defaults.
        /// </summary>
        public NavigateOptions NavigateOptions
        {
            get
            {
                return Editor.NavigateOptions;
            }

            set
            {
                Editor.NavigateOptions = value;
            }
        }

        /// <summary>
        /// Y is the 0-based caret line; DisplayGotoLineDialog adds one to show it to the user.
        /// </summary>
        public System.Drawing.Point Position
        {
            get
            {
                return Editor.Position;
            }

            set
            {
                Editor.Position = value;
            }
        }

        public System.Drawing.Point PrevPosition
        {
            get
            {
                return Editor.PrevPosition;
            }
        }

        public bool ReadOnly
        {
            get
            {
                return Editor.ReadOnly;
            }

            set
            {
                Editor.ReadOnly = value;
            }
        }

        public bool Overwrite
        {
            get
            {
                return Editor.Overwrite;
            }

            set
            {
                Editor.Overwrite = value;
            }
        }

        public bool Modified
        {
            get
            {
                return Editor.Modified;
            }

            set
            {
                Editor.Modified = value;
            }
        }

        public bool SingleLineMode
        {
            get
            {
                return Editor.SingleLineMode;
            }

            set
            {
                Editor.SingleLineMode = value;
            }
        }

        public IndentOptions IndentOptions
        {
            get
            {
                return Editor.IndentOptions;
            }

            set
            {
                Editor.IndentOptions = value;
            }
        }

        public int MaxLength
        {
            get
            {
                return Editor.MaxLength;
            }

            set
            {
                Editor.MaxLength = value;
            }
        }

        public int UpdateCount
        {
            get
            {
                return Editor.UpdateCount;
            }
        }

        /// <summary>
        /// True after construction, because the constructor enables it.
        /// </summary>
        public bool WordWrap
        {
            get
            {
                return Editor.WordWrap;
            }

            set
            {
                Editor.WordWrap = value;
            }
        }

        public bool WrapAtMargin
        {
            get
            {
                return Editor.WrapAtMargin;
            }

            set
            {
                Editor.WrapAtMargin = value;
            }
        }

        public double WrapMargin
        {
            get
            {
                return Editor.WrapMargin;
            }
        }

        public string LineTerminator
        {
            get
            {
                return Editor.LineTerminator;
            }

            set
            {
                Editor.LineTerminator = value;
            }
        }

        public bool IsCodeCompletionWindowFocused
        {
            get
            {
                return Editor.IsCodeCompletionWindowFocused;
            }
        }

        public ICodeCompletionBox CodeCompletionBox
        {
            get
            {
                return Editor.CodeCompletionBox;
            }
        }

        public ICodeCompletionButton CodeCompletionButton
        {
            get
            {
                return Editor.CodeCompletionButton;
            }
        }

        public ICodeCompletionHint CodeCompletionHint
        {
            get
            {
                return Editor.CodeCompletionHint;
            }
        }

        public char[] CodeCompletionChars
        {
            get
            {
                return Editor.CodeCompletionChars;
            }

            set
            {
                Editor.CodeCompletionChars = value;
            }
        }

        public CodeCompletionMode CodeCompletionMode
        {
            get
            {
                return Editor.CodeCompletionMode;
            }

            set
            {
                Editor.CodeCompletionMode = value;
            }
        }

        public bool MacroRecording
        {
            get
            {
                return Editor.MacroRecording;
            }

            set
            {
                Editor.MacroRecording = value;
            }
        }

        public bool MacroSuspendend
        {
            get
            {
                return Editor.MacroSuspendend;
            }

            set
            {
                Editor.MacroSuspendend = value;
            }
        }

        public IMacroKeyList MacroRecords
        {
            get
            {
                return Editor.MacroRecords;
            }

            set
            {
                Editor.MacroRecords = value;
            }
        }

        public ISyntaxEdit? VertSplitEdit
        {
            get
            {
                return Editor.VertSplitEdit;
            }
        }

        public ISyntaxEdit? HorzSplitEdit
        {
            get
            {
                return Editor.HorzSplitEdit;
            }
        }

        public Splitter VertSplitter
        {
            get
            {
                return Editor.VertSplitter;
            }
        }

        public Splitter HorzSplitter
        {
            get
            {
                return Editor.HorzSplitter;
            }
        }

        public char[] AutoCorrectDelimiters
        {
            get
            {
                return Editor.AutoCorrectDelimiters;
            }

            set
            {
                Editor.AutoCorrectDelimiters = value;
            }
        }

        public bool AutoCorrection
        {
            get
            {
                return Editor.AutoCorrection;
            }

            set
            {
                Editor.AutoCorrection = value;
            }
        }

        /// <summary>
        /// Each Raise method calls external subscribers first and the virtual On method second,
        /// with the view as sender. The args object from the editor is passed on as is. These
        /// methods are internal, so code in this assembly can raise the events without the editor
        /// firing them.
        /// </summary>
        internal void RaiseSelectionChanged(EventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
            OnSelectionChanged(e);
        }

        internal void RaiseSourceChanged(SourceChangedEventArgs e)
        {
            SourceChanged?.Invoke(this, e);
            OnSourceChanged(e);
        }

        internal void RaiseDrawHeader(DrawHeaderEventArgs e)
        {
            DrawHeader?.Invoke(this, e);
            OnDrawHeader(e);
        }

        internal void RaiseJumpToUrl(UrlJumpEventArgs e)
        {
            JumpToUrl?.Invoke(this, e);
            OnJumpToUrl(e);
        }

        internal void RaiseCheckHyperText(HyperTextEventArgs e)
        {
            CheckHyperText?.Invoke(this, e);
            OnCheckHyperText(e);
        }

        internal void RaiseGutterClick(EventArgs e)
        {
            GutterClick?.Invoke(this, e);
            OnGutterClick(e);
        }

        internal void RaiseGutterDblClick(EventArgs e)
        {
            GutterDblClick?.Invoke(this, e);
            OnGutterDblClick(e);
        }

        internal void RaiseDrawUserMargin(DrawUserMarginEventArgs e)
        {
            DrawUserMargin?.Invoke(this, e);
            OnDrawUserMargin(e);
        }

        internal void RaiseWordSpell(WordSpellEventArgs e)
        {
            WordSpell?.Invoke(this, e);
            OnWordSpell(e);
        }

        internal void RaiseVerticalScroll(EventArgs e)
        {
            VerticalScroll?.Invoke(this, e);
            OnVerticalScroll(e);
        }

        internal void RaiseHorizontalScroll(EventArgs e)
        {
            HorizontalScroll?.Invoke(this, e);
            OnHorizontalScroll(e);
        }

        internal void RaiseScrollButtonClick(EventArgs e)
        {
            ScrollButtonClick?.Invoke(this, e);
            OnScrollButtonClick(e);
        }

        internal void RaiseUndoEvent(UndoEventArgs e)
        {
            UndoEvent?.Invoke(this, e);
            OnUndoEvent(e);
        }

        internal void RaiseSourceStateChanged(NotifyEventArgs e)
        {
            SourceStateChanged?.Invoke(this, e);
            OnSourceStateChanged(e);
        }

        internal void RaiseModifiedChanged(EventArgs e)
        {
            ModifiedChanged?.Invoke(this, e);
            OnModifiedChanged(e);
        }

        internal void RaisePaintBackground(MitaVo.PaintEventArgs e)
        {
            PaintBackground?.Invoke(this, e);
            OnPaintBackground(e);
        }

        internal void RaisePromptOnReplace(PromptReplaceEventArgs e)
        {
            PromptOnReplace?.Invoke(this, e);
            OnPromptOnReplace(e);
        }

        internal void RaiseBeforeNavigateToDeclaration(EventArgs e)
        {
            BeforeNavigateToDeclaration?.Invoke(this, e);
            OnBeforeNavigateToDeclaration(e);
        }

        internal void RaiseAfterNavigateToDeclaration(EventArgs e)
        {
            AfterNavigateToDeclaration?.Invoke(this, e);
            OnAfterNavigateToDeclaration(e);
        }

        internal void RaiseCustomDraw(CustomDrawEventArgs e)
        {
            CustomDraw?.Invoke(this, e);
            OnCustomDraw(e);
        }

        internal void RaiseNeedCodeCompletion(CodeCompletionArgs e)
        {
            NeedCodeCompletion?.Invoke(this, e);
            OnNeedCodeCompletion(e);
        }

        internal void RaiseCodeSnippetInserted(CodeSnippetEventArgs e)
        {
            CodeSnippetInserted?.Invoke(this, e);
            OnCodeSnippetInserted(e);
        }

        internal void RaiseSplitHorz(EventArgs e)
        {
            SplitHorz?.Invoke(this, e);
            OnSplitHorz(e);
        }

        internal void RaiseSplitVert(EventArgs e)
        {
            SplitVert?.Invoke(this, e);
            OnSplitVert(e);
        }

        internal void RaiseUnsplitHorz(EventArgs e)
        {
            UnsplitHorz?.Invoke(this, e);
            OnUnsplitHorz(e);
        }

        internal void RaiseUnsplitVert(EventArgs e)
        {
            UnsplitVert?.Invoke(this, e);
            OnUnsplitVert(e);
        }

        /// <summary>
        /// Last of the Raise methods. Forwarding a new editor event needs an event field, a Raise
        /// method, an On method, a private handler, and lines in both BindToEvents and
        /// UnbindFromEvents.
        /// </summary>
        internal void RaiseAutoCorrect(AutoCorrectEventArgs e)
        {
            AutoCorrect?.Invoke(this, e);
            OnAutoCorrect(e);
        }

        /// <summary>
        /// Empty hooks for derived views. They run after the external handlers, so an override sees
        /// the args as those handlers left them.
        /// </summary>
        protected virtual void OnSelectionChanged(EventArgs e)
        {
        }

        protected virtual void OnSourceChanged(SourceChangedEventArgs e)
        {
        }

        protected virtual void OnDrawHeader(DrawHeaderEventArgs e)
        {
        }

        protected virtual void OnJumpToUrl(UrlJumpEventArgs e)
        {
        }

        protected virtual void OnCheckHyperText(HyperTextEventArgs e)
        {
        }

        protected virtual void OnGutterClick(EventArgs e)
        {
        }

        protected virtual void OnGutterDblClick(EventArgs e)
        {
        }

        protected virtual void OnDrawUserMargin(DrawUserMarginEventArgs e)
        {
        }

        protected virtual void OnWordSpell(WordSpellEventArgs e)
        {
        }

        protected virtual void OnVerticalScroll(EventArgs e)
        {
        }

        protected virtual void OnHorizontalScroll(EventArgs e)
        {
        }

        protected virtual void OnScrollButtonClick(EventArgs e)
        {
        }

        protected virtual void OnUndoEvent(UndoEventArgs e)
        {
        }

        protected virtual void OnSourceStateChanged(NotifyEventArgs e)
        {
        }

        protected virtual void OnModifiedChanged(EventArgs e)
        {
        }

        protected virtual void OnPaintBackground(MitaVo.PaintEventArgs e)
        {
        }

        protected virtual void OnPromptOnReplace(PromptReplaceEventArgs e)
        {
        }

        protected virtual void OnBeforeNavigateToDeclaration(EventArgs e)
        {
        }

        protected virtual void OnAfterNavigateToDeclaration(EventArgs e)
        {
        }

        protected virtual void OnCustomDraw(CustomDrawEventArgs e)
        {
        }

        protected virtual void OnNeedCodeCompletion(CodeCompletionArgs e)
        {
        }

        protected virtual void OnCodeSnippetInserted(CodeSnippetEventArgs e)
        {
        }

        protected virtual void OnSplitHorz(EventArgs e)
        {
        }

        protected virtual void OnSplitVert(EventArgs e)
        {
        }

        protected virtual void OnUnsplitHorz(EventArgs e)
        {
        }

        protected virtual void OnUnsplitVert(EventArgs e)
        {
        }

        protected virtual void OnAutoCorrect(AutoCorrectEventArgs e)
        {
        }

        /// <summary>
        /// Subscribes one private handler per editor event. The method is virtual and is called
        /// from the constructor with the newly created editor.
        /// </summary>
        protected virtual void BindToEvents(Veldevik.Editor.SyntaxEdit obj)
        {
            obj.SelectionChanged += SelectionChangedHandler;
            obj.SourceChanged += SourceChangedHandler;
            obj.DrawHeader += DrawHeaderHandler;
            obj.JumpToUrl += JumpToUrlHandler;
            obj.CheckHyperText += CheckHyperTextHandler;
            obj.GutterClick += GutterClickHandler;
            obj.GutterDblClick += GutterDblClickHandler;
            obj.DrawUserMargin += DrawUserMarginHandler;
            obj.WordSpell += WordSpellHandler;
            obj.VerticalScroll += VerticalScrollHandler;
            obj.HorizontalScroll += HorizontalScrollHandler;
            obj.ScrollButtonClick += ScrollButtonClickHandler;
            obj.UndoEvent += UndoEventHandler;
            obj.SourceStateChanged += SourceStateChangedHandler;
            obj.ModifiedChanged += ModifiedChangedHandler;
            obj.PaintBackground += PaintBackgroundHandler;
            obj.PromptOnReplace += PromptOnReplaceHandler;
            obj.BeforeNavigateToDeclaration += BeforeNavigateToDeclarationHandler;
            obj.AfterNavigateToDeclaration += AfterNavigateToDeclarationHandler;
            obj.CustomDraw += CustomDrawHandler;
            obj.NeedCodeCompletion += NeedCodeCompletionHandler;
            obj.CodeSnippetInserted += CodeSnippetInsertedHandler;
            obj.SplitHorz += SplitHorzHandler;
            obj.SplitVert += SplitVertHandler;
            obj.UnsplitHorz += UnsplitHorzHandler;
            obj.UnsplitVert += UnsplitVertHandler;
            obj.AutoCorrect += AutoCorrectHandler;
        }

        /// <summary>
        /// Removes exactly the handlers BindToEvents adds, so the two lists must stay in step; any
        /// handler left attached keeps forwarding that editor's events to this view.
        /// </summary>
        protected virtual void UnbindFromEvents(Veldevik.Editor.SyntaxEdit obj)
        {
            obj.SelectionChanged -= SelectionChangedHandler;
            obj.SourceChanged -= SourceChangedHandler;
            obj.DrawHeader -= DrawHeaderHandler;
            obj.JumpToUrl -= JumpToUrlHandler;
            obj.CheckHyperText -= CheckHyperTextHandler;
            obj.GutterClick -= GutterClickHandler;
            obj.GutterDblClick -= GutterDblClickHandler;
            obj.DrawUserMargin -= DrawUserMarginHandler;
            obj.WordSpell -= WordSpellHandler;
            obj.VerticalScroll -= VerticalScrollHandler;
            obj.HorizontalScroll -= HorizontalScrollHandler;
            obj.ScrollButtonClick -= ScrollButtonClickHandler;
            obj.UndoEvent -= UndoEventHandler;
            obj.SourceStateChanged -= SourceStateChangedHandler;
            obj.ModifiedChanged -= ModifiedChangedHandler;
            obj.PaintBackground -= PaintBackgroundHandler;
            obj.PromptOnReplace -= PromptOnReplaceHandler;
            obj.BeforeNavigateToDeclaration -= BeforeNavigateToDeclarationHandler;
            obj.AfterNavigateToDeclaration -= AfterNavigateToDeclarationHandler;
            obj.CustomDraw -= CustomDrawHandler;
            obj.NeedCodeCompletion -= NeedCodeCompletionHandler;
            obj.CodeSnippetInserted -= CodeSnippetInsertedHandler;
            obj.SplitHorz -= SplitHorzHandler;
            obj.SplitVert -= SplitVertHandler;
            obj.UnsplitHorz -= UnsplitHorzHandler;
            obj.UnsplitVert -= UnsplitVertHandler;
            obj.AutoCorrect -= AutoCorrectHandler;
        }

        /// <summary>
        /// The editor's sender argument is dropped here, and the Raise methods substitute the view.
        /// </summary>
        private void SelectionChangedHandler(object sender, EventArgs e)
        {
            RaiseSelectionChanged(e);
        }

        private void SourceChangedHandler(object sender, SourceChangedEventArgs e)
        {
            RaiseSourceChanged(e);
        }

        private void DrawHeaderHandler(object sender, DrawHeaderEventArgs e)
        {
            RaiseDrawHeader(e);
        }

        private void JumpToUrlHandler(object sender, UrlJumpEventArgs e)
        {
            RaiseJumpToUrl(e);
        }

        private void CheckHyperTextHandler(object sender, HyperTextEventArgs e)
        {
            RaiseCheckHyperText(e);
        }

        private void GutterClickHandler(object sender, EventArgs e)
        {
            RaiseGutterClick(e);
        }

        private void GutterDblClickHandler(object sender, EventArgs e)
        {
            RaiseGutterDblClick(e);
        }

        private void DrawUserMarginHandler(object sender, DrawUserMarginEventArgs e)
        {
            RaiseDrawUserMargin(e);
        }

        private void WordSpellHandler(object sender, WordSpellEventArgs e)
        {
            RaiseWordSpell(e);
        }

        private void VerticalScrollHandler(object sender, EventArgs e)
        {
            RaiseVerticalScroll(e);
        }

        private void HorizontalScrollHandler(object sender, EventArgs e)
        {
            RaiseHorizontalScroll(e);
        }

        private void ScrollButtonClickHandler(object sender, EventArgs e)
        {
            RaiseScrollButtonClick(e);
        }

        private void UndoEventHandler(object sender, UndoEventArgs e)
        {
            RaiseUndoEvent(e);
        }

        private void SourceStateChangedHandler(object sender, NotifyEventArgs e)
        {
            RaiseSourceStateChanged(e);
        }

        private void ModifiedChangedHandler(object sender, EventArgs e)
        {
            RaiseModifiedChanged(e);
        }

        private void PaintBackgroundHandler(object sender, MitaVo.PaintEventArgs e)
        {
            RaisePaintBackground(e);
        }

        private void PromptOnReplaceHandler(object sender, PromptReplaceEventArgs e)
        {
            RaisePromptOnReplace(e);
        }

        private void BeforeNavigateToDeclarationHandler(object sender, EventArgs e)
        {
            RaiseBeforeNavigateToDeclaration(e);
        }

        private void AfterNavigateToDeclarationHandler(object sender, EventArgs e)
        {
            RaiseAfterNavigateToDeclaration(e);
        }

        private void CustomDrawHandler(object sender, CustomDrawEventArgs e)
        {
            RaiseCustomDraw(e);
        }

        private void NeedCodeCompletionHandler(object sender, CodeCompletionArgs e)
        {
            RaiseNeedCodeCompletion(e);
        }

        private void CodeSnippetInsertedHandler(object sender, CodeSnippetEventArgs e)
        {
            RaiseCodeSnippetInserted(e);
        }

        private void SplitHorzHandler(object sender, EventArgs e)
        {
            RaiseSplitHorz(e);
        }

        private void SplitVertHandler(object sender, EventArgs e)
        {
            RaiseSplitVert(e);
        }

        private void UnsplitHorzHandler(object sender, EventArgs e)
        {
            RaiseUnsplitHorz(e);
        }

        private void UnsplitVertHandler(object sender, EventArgs e)
        {
            RaiseUnsplitVert(e);
        }

        /// <summary>
        /// Forwards the same way as the handlers above: autocorrect arguments from the editor reach
        /// AutoCorrect subscribers on the view first, then OnAutoCorrect.
        /// </summary>
        private void AutoCorrectHandler(object sender, AutoCorrectEventArgs e)
        {
            RaiseAutoCorrect(e);
        }

    }
}

// Stand-in for the maker's Veldevik.Maui popup dialogs (SimplePopupDialog, SimpleSearchDialog,
// SimpleInputDialog): plain MAUI views shown inside the absolute layout that holds their target view.
// Their buttons run the actions the caller sets; the input dialog's value is awaited.
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using MitaVo;
using CheckBox = Microsoft.Maui.Controls.CheckBox;
using Label = Microsoft.Maui.Controls.Label;
using Button = Microsoft.Maui.Controls.Button;

namespace Veldevik.Maui
{
    /// <summary>Shows a prompt over <paramref name="view"/>; the text entered, or null when cancelled.</summary>
    public delegate Task<string> DisplayPromptAsyncDelegate(View view, string title, string message, string accept,
        string cancel, string placeholder, int maxLength, Keyboard keyboard, string initialValue);

    public class SimplePopupDialog : ContentView
    {
        private readonly Label titleLabel = new();
        private TaskCompletionSource<string> valueWaiter;

        public SimplePopupDialog()
        {
            var ok = new Button { Text = "OK" };
            var cancel = new Button { Text = "Cancel" };
            ok.Clicked += (s, e) => OkButtonAction?.Invoke();
            cancel.Clicked += (s, e) => CancelButtonAction?.Invoke();
            Body.Children.Add(titleLabel);
            Body.Children.Add(Entry);
            Buttons.Children.Add(ok);
            Buttons.Children.Add(cancel);
            Body.Children.Add(Buttons);
            Content = Body;
        }

        /// <summary>Where in its target the dialog's origin is placed (proportions of the target's size).</summary>
        public static Point DefaultAlignedPosition { get; set; } = new Point(1, 0);

        /// <summary>Which point of the dialog is placed there (proportions of the dialog's size).</summary>
        public static Point DefaultAlignedOrigin { get; set; } = new Point(1, 0);

        public string Title
        {
            get => titleLabel.Text;
            set => titleLabel.Text = value;
        }

        public Entry Entry { get; } = new();

        public Action OkButtonAction { get; set; }

        public Action CancelButtonAction { get; set; }

        protected VerticalStackLayout Body { get; } = new();

        protected HorizontalStackLayout Buttons { get; } = new();

        /// <summary>Hides the dialogs of the type in the layout.</summary>
        public static void HideDialogs(Layout layout, Type type)
        {
            if (layout is null)
                return;
            foreach (var dialog in layout.Children.OfType<SimplePopupDialog>().Where(type.IsInstanceOfType))
                dialog.IsVisible = false;
        }

        /// <summary>
        /// Puts the dialog in the absolute layout holding <paramref name="target"/> (a MAUI view or a hosted
        /// toolkit control), with its <paramref name="origin"/> at <paramref name="position"/> of the target.
        /// </summary>
        public void SetAlignedPosition(object target, Point position, Point origin)
        {
            var layout = target.GetObjectAbsoluteLayout();
            if (layout is null)
                return;
            if (!layout.Children.Contains(this))
                layout.Children.Add(this);
            var view = ControlViewExtensions.AsElement(target) as VisualElement;
            var bounds = view is null || view == layout ? new Rect(0, 0, layout.Width, layout.Height) : view.Bounds;
            var size = new Size(Math.Max(WidthRequest, 0), Math.Max(HeightRequest, 0));
            AbsoluteLayout.SetLayoutBounds(this, new Rect(
                bounds.X + (bounds.Width * position.X) - (size.Width * origin.X),
                bounds.Y + (bounds.Height * position.Y) - (size.Height * origin.Y),
                AbsoluteLayout.AutoSize,
                AbsoluteLayout.AutoSize));
        }

        /// <summary>Ends a pending wait for the dialog's value (the waiter gets null).</summary>
        public void CancelValueWaiter()
        {
            valueWaiter?.TrySetResult(null);
            valueWaiter = null;
        }

        /// <summary>The value the dialog ends with: the entry's text on OK, null on Cancel.</summary>
        protected Task<string> WaitForValue()
        {
            CancelValueWaiter();
            var waiter = valueWaiter = new TaskCompletionSource<string>();
            OkButtonAction = () => Done(Entry.Text ?? string.Empty);
            CancelButtonAction = () => Done(null);
            return waiter.Task;

            void Done(string value)
            {
                IsVisible = false;
                waiter.TrySetResult(value);
            }
        }
    }

    public class SimpleSearchDialog : SimplePopupDialog
    {
        private readonly HorizontalStackLayout replaceRow = new();
        private readonly CheckBox caseSensitive = new();
        private readonly CheckBox regularExpression = new();
        private readonly CheckBox selectionOnly = new();
        private readonly CheckBox wholeWords = new();

        public SimpleSearchDialog()
        {
            Title = "Find";
            var findNext = new Button { Text = "Find Next" };
            var findPrevious = new Button { Text = "Find Previous" };
            var replace = new Button { Text = "Replace" };
            var replaceAll = new Button { Text = "Replace All" };
            findNext.Clicked += (s, e) => FindNextButtonClicked?.Invoke();
            findPrevious.Clicked += (s, e) => FindPreviousButtonClicked?.Invoke();
            replace.Clicked += (s, e) => ReplaceButtonClicked?.Invoke();
            replaceAll.Clicked += (s, e) => ReplaceAllButtonClicked?.Invoke();
            replaceRow.Children.Add(SecondEntry);
            replaceRow.Children.Add(replace);
            replaceRow.Children.Add(replaceAll);
            Body.Children.Insert(2, replaceRow);
            Body.Children.Insert(3, new HorizontalStackLayout { findPrevious, findNext });
            Body.Children.Insert(4, new HorizontalStackLayout
            {
                caseSensitive, new Label { Text = "Match case" }, wholeWords, new Label { Text = "Whole words" },
                regularExpression, new Label { Text = "Regular expression" }, selectionOnly, new Label { Text = "Selection only" },
            });
        }

        /// <summary>The replacement text.</summary>
        public Entry SecondEntry { get; } = new();

        public bool IsReplaceVisible { get => replaceRow.IsVisible; set => replaceRow.IsVisible = value; }

        public bool IsCaseSensitive { get => caseSensitive.IsChecked; set => caseSensitive.IsChecked = value; }

        public bool IsRegularExpression { get => regularExpression.IsChecked; set => regularExpression.IsChecked = value; }

        public bool IsSelectionOnly { get => selectionOnly.IsChecked; set => selectionOnly.IsChecked = value; }

        public bool IsSelectionOnlyEnabled { get => selectionOnly.IsEnabled; set => selectionOnly.IsEnabled = value; }

        public bool IsWholeWords { get => wholeWords.IsChecked; set => wholeWords.IsChecked = value; }

        public Action FindNextButtonClicked { get; set; }

        public Action FindPreviousButtonClicked { get; set; }

        public Action ReplaceButtonClicked { get; set; }

        public Action ReplaceAllButtonClicked { get; set; }
    }

    public class SimpleInputDialog : SimplePopupDialog
    {
        private readonly Label messageLabel = new();

        public SimpleInputDialog()
        {
            Body.Children.Insert(1, messageLabel);
        }

        public string Message { get => messageLabel.Text; set => messageLabel.Text = value; }

        /// <summary>Prompts in a <see cref="SimpleInputDialog"/> shown in the layout holding the view.</summary>
        public static Task<string> DisplayPromptAsync(View view, string title, string message, string accept,
            string cancel, string placeholder, int maxLength, Keyboard keyboard, string initialValue)
        {
            var layout = view.GetObjectAbsoluteLayout();
            if (layout is null)
                return DefaultDisplayPromptAsync(view, title, message, accept, cancel, placeholder, maxLength, keyboard, initialValue);
            var dialog = layout.FindViewInContainer<SimpleInputDialog>() ?? new SimpleInputDialog();
            dialog.Title = title;
            dialog.Message = message;
            dialog.Entry.Placeholder = placeholder;
            dialog.Entry.MaxLength = maxLength < 0 ? int.MaxValue : maxLength;
            dialog.Entry.Keyboard = keyboard ?? Keyboard.Default;
            dialog.Entry.Text = initialValue;
            var result = dialog.WaitForValue();
            dialog.SetAlignedPosition(view, new Point(0.5, 0.5), new Point(0.5, 0.5));
            dialog.IsVisible = true;
            return result;
        }

        /// <summary>Prompts with the page's own prompt (MAUI's DisplayPromptAsync); null without a page.</summary>
        public static Task<string> DefaultDisplayPromptAsync(View view, string title, string message, string accept,
            string cancel, string placeholder, int maxLength, Keyboard keyboard, string initialValue)
        {
            var page = view.GetObjectPage();
            if (page is null)
                return Task.FromResult<string>(null);
            return page.DisplayPromptAsync(title, message, accept, cancel, placeholder, maxLength, keyboard, initialValue);
        }
    }
}

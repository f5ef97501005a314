using System;
using System.Windows.Controls;
using System.Windows.Input;
using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Editor.Wpf
{
    /// <summary>
    /// The completion list window: the provider's members; Enter, Tab or a double click accepts the selected one.
    /// </summary>
    public class CodeCompletionBox : CodeCompletionWindowBase
    {
        public CodeCompletionBox(Control owner)
            : base(owner)
        {
            List = new CodeCompletionList();
            List.ListBox.MouseDoubleClick += (s, e) => Close(true);
            Content = List;
        }

        protected CodeCompletionList List { get; }

        public string SelectedText => List.SelectedText;

        /// <summary>Selects the first item starting with the text typed; gives whether one does.</summary>
        public bool SelectItem(string text, bool caseSensitive)
        {
            var comparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            var items = List.ListBox.Items;
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].ToString().StartsWith(text ?? string.Empty, comparison))
                {
                    List.SelectedIndex = i;
                    return true;
                }
            }

            List.SelectedIndex = -1;
            return false;
        }

        public override bool ProcessOwnerKey(Key key)
        {
            int count = List.ListBox.Items.Count;
            int index = List.SelectedIndex;
            switch (key)
            {
                case Key.Up:
                    Move(index < 0 ? 0 : index - 1, count);
                    return true;
                case Key.Down:
                    Move(index + 1, count);
                    return true;
                case Key.PageUp:
                    Move(index - EditConsts.MaxDropDownCount, count);
                    return true;
                case Key.PageDown:
                    Move(index + EditConsts.MaxDropDownCount, count);
                    return true;
                case Key.Enter:
                case Key.Tab:
                    Close(index >= 0);
                    return true;
            }

            return base.ProcessOwnerKey(key);
        }

        protected override string GetAcceptedText()
        {
            if (List.SelectedIndex < 0 || !(List.ListBox.Items[List.SelectedIndex] is CodeCompletionListItem item))
                return SelectedText;
            // The text inserted is the member's Text (its name unless the member says otherwise).
            return Provider is IListMembers members && item.Index < members.Count && !string.IsNullOrEmpty(members[item.Index].Text)
                ? members[item.Index].Text
                : item.DisplayText;
        }

        protected override void OnProviderChanged()
        {
            List.Provider = Provider;
            int sel = Provider?.SelIndex ?? -1;
            int count = List.ListBox.Items.Count;
            List.SelectedIndex = sel >= 0 && sel < count ? sel : (count > 0 ? 0 : -1);
        }

        private void Move(int index, int count)
        {
            if (count == 0)
                return;
            List.SelectedIndex = Math.Max(0, Math.Min(index, count - 1));
        }
    }
}

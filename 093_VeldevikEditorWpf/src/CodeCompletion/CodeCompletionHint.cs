using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Editor.Wpf
{
    /// <summary>
    /// The text of a hint: "n of m" for several overloads, the provider's row and its description.
    /// </summary>
    public class CodeCompletionHintControl : ContentControl
    {
        private readonly TextBlock text = new TextBlock { TextWrapping = TextWrapping.Wrap };
        private ICodeCompletionProvider provider;
        private int selectedIndex;

        public CodeCompletionHintControl()
        {
            MaxWidth = 600;
            Content = text;
            text.Padding = new Thickness(4, 2, 4, 2);
            text.Background = SystemColors.InfoBrush;
            Foreground = SystemColors.InfoTextBrush;
        }

        public ICodeCompletionProvider Provider
        {
            get
            {
                return provider;
            }

            set
            {
                provider = value;
                selectedIndex = provider != null && provider.SelIndex >= 0 ? provider.SelIndex : 0;
                text.Text = HintText;
            }
        }

        public int SelectedIndex
        {
            get
            {
                return selectedIndex;
            }

            set
            {
                int count = provider?.Count ?? 0;
                selectedIndex = count == 0 ? 0 : ((value % count) + count) % count;
                text.Text = HintText;
            }
        }

        public string HintText
        {
            get
            {
                if (provider == null)
                    return string.Empty;
                if (provider is IQuickInfo quickInfo && provider.Count == 0)
                    return CodeCompletionWindowBase.StripHtml(quickInfo.Text, provider.UseHtmlFormatting);
                if (provider.Count == 0)
                    return string.Empty;
                bool html = provider.UseHtmlFormatting;
                var sb = new StringBuilder();
                if (provider.Count > 1)
                    sb.Append(string.Format("{0} of {1}  ", selectedIndex + 1, provider.Count));
                sb.Append(CodeCompletionWindowBase.StripHtml(provider.GetColumnText(selectedIndex, 0), html));
                string description = CodeCompletionWindowBase.StripHtml(provider.GetDescription(selectedIndex), true);
                if (!string.IsNullOrEmpty(description))
                    sb.Append("\r\n").Append(description);
                return sb.ToString();
            }
        }
    }

    /// <summary>
    /// The hint window of parameter info and quick info; Up/Down step through the overloads.
    /// </summary>
    public class CodeCompletionHint : CodeCompletionWindowBase
    {
        private readonly CodeCompletionHintControl hint = new CodeCompletionHintControl();

        public CodeCompletionHint(Control owner)
            : base(owner)
        {
            Content = hint;
        }

        public int SelectedIndex
        {
            get { return hint.SelectedIndex; }
            set { hint.SelectedIndex = value; }
        }

        public override bool ProcessOwnerKey(Key key)
        {
            if ((key == Key.Up || key == Key.Down) && (Provider?.Count ?? 0) > 1)
            {
                hint.SelectedIndex += key == Key.Up ? -1 : 1;
                return true;
            }

            return base.ProcessOwnerKey(key);
        }

        protected override void OnProviderChanged()
        {
            hint.Provider = Provider;
        }
    }
}

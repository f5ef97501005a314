/*
 * The tip popup of parameter info and quick info: the provider's current item with its
 * description; with several overloads Up and Down step through them ("1 of 3"). A parameter tip
 * draws its current parameter bold.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Editor.CodeCompletion
{
    /// <summary>
    /// The text of a tip.
    /// </summary>
    public class CompletionHint : Control
    {
        private static readonly Regex BoldTags = new Regex("(</?b>)", RegexOptions.IgnoreCase);
        private ICodeCompletionProvider provider;
        private int selectedIndex;
        private Font boldFont;

        public CompletionHint()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
            BackColor = SystemColors.Info;
            ForeColor = SystemColors.InfoText;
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
                // A parameter tip marks its current parameter with bold tags, which this control draws.
                if (value is IParameterInfo)
                    value.UseHtmlFormatting = true;
                selectedIndex = Math.Max(0, value?.SelIndex ?? 0);
                Invalidate();
            }
        }

        /// <summary>The item shown (overload).</summary>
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
                Invalidate();
            }
        }

        /// <summary>The text shown.</summary>
        public string HintText
        {
            get
            {
                if (provider == null)
                    return string.Empty;
                bool html = provider.UseHtmlFormatting;
                var sb = new StringBuilder();
                if (provider.Count > 1)
                    sb.Append(string.Format("{0} of {1}  ", selectedIndex + 1, provider.Count));
                sb.Append(CodeCompletionBase.StripHtml(provider.GetColumnText(selectedIndex, 0), html));
                string description = CodeCompletionBase.StripHtml(provider.Count > 0 ? provider.GetDescription(selectedIndex) : string.Empty, true);
                if (!string.IsNullOrEmpty(description))
                    sb.Append("\r\n").Append(description);
                return sb.ToString();
            }
        }

        /// <summary>The size the tip needs.</summary>
        public Size HintSize
        {
            get
            {
                if (provider is IParameterInfo && provider.Count > 0)
                {
                    string description = Description;
                    var descriptionSize = TextRenderer.MeasureText(description, Font, new Size(600, 0), TextFormatFlags.WordBreak);
                    int width = 0;
                    foreach (var run in SignatureRuns())
                        width += RunWidth(run);
                    return new Size(Math.Max(width, descriptionSize.Width) + 8, Font.Height + (description.Length > 0 ? descriptionSize.Height : 0) + 6);
                }

                var size = TextRenderer.MeasureText(HintText, Font, new Size(600, 0), TextFormatFlags.WordBreak);
                return new Size(size.Width + 8, size.Height + 6);
            }
        }

        private string Description => CodeCompletionBase.StripHtml(provider.GetDescription(selectedIndex), true);

        /// <summary>
        /// The first line of a parameter tip in runs of text and their fonts: the text between the
        /// provider's bold tags (the current parameter) is bold.
        /// </summary>
        private IEnumerable<KeyValuePair<string, Font>> SignatureRuns()
        {
            if (provider.Count > 1)
                yield return new KeyValuePair<string, Font>(string.Format("{0} of {1}  ", selectedIndex + 1, provider.Count), Font);
            Font font = Font;
            foreach (string part in BoldTags.Split(provider.GetColumnText(selectedIndex, 0)))
            {
                if (BoldTags.IsMatch(part))
                    font = part.Length == 3 ? boldFont ?? (boldFont = new Font(Font, FontStyle.Bold)) : Font;
                else if (part.Length > 0)
                    yield return new KeyValuePair<string, Font>(CodeCompletionBase.StripHtml(part, true), font);
            }
        }

        /// <summary>The width of a run with its trailing spaces (measuring alone drops them).</summary>
        private static int RunWidth(KeyValuePair<string, Font> run)
        {
            return TextRenderer.MeasureText(run.Key + ".", run.Value, Size.Empty, TextFormatFlags.NoPadding).Width -
                TextRenderer.MeasureText(".", run.Value, Size.Empty, TextFormatFlags.NoPadding).Width;
        }

        protected override void OnFontChanged(EventArgs e)
        {
            boldFont?.Dispose();
            boldFont = null;
            base.OnFontChanged(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (provider is IParameterInfo && provider.Count > 0)
            {
                int x = 4;
                foreach (var run in SignatureRuns())
                {
                    TextRenderer.DrawText(e.Graphics, run.Key, run.Value, new Point(x, 3), ForeColor, TextFormatFlags.NoPadding);
                    x += RunWidth(run);
                }

                TextRenderer.DrawText(e.Graphics, Description, Font, new Rectangle(4, 3 + Font.Height, Width - 6, Height - 4 - Font.Height), ForeColor, TextFormatFlags.WordBreak);
            }
            else
                TextRenderer.DrawText(e.Graphics, HintText, Font, new Rectangle(4, 3, Width - 6, Height - 4), ForeColor, TextFormatFlags.WordBreak);
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, SystemColors.WindowFrame, ButtonBorderStyle.Solid);
        }
    }

    /// <summary>
    /// The tip popup of parameter info and quick info.
    /// </summary>
    public class CodeCompletionHint : CodeCompletionBase
    {
        private readonly CompletionHint hint;

        public CodeCompletionHint(Control owner)
            : base(owner)
        {
            hint = new CompletionHint { Dock = DockStyle.Fill, Font = Font };
            Controls.Add(hint);
        }

        protected CompletionHint Hint => hint;

        public override bool ProcessOwnerKey(Keys keyData)
        {
            if ((keyData == Keys.Up || keyData == Keys.Down) && (Provider?.Count ?? 0) > 1)
            {
                hint.SelectedIndex += keyData == Keys.Up ? -1 : 1;
                Size = GetPopupSize();
                return true;
            }

            return base.ProcessOwnerKey(keyData);
        }

        protected override void OnProviderChanged()
        {
            hint.Provider = Provider;
        }

        protected override Size GetPopupSize()
        {
            return hint.HintSize;
        }
    }
}

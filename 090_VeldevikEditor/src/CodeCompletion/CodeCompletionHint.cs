/*
 * The tip popup of parameter info and quick info: the provider's current item with its
 * description; with several overloads Up and Down step through them ("1 of 3").
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Editor.CodeCompletion
{
    /// <summary>
    /// The text of a tip.
    /// </summary>
    public class CompletionHint : Control
    {
        private ICodeCompletionProvider provider;
        private int selectedIndex;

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
                var size = TextRenderer.MeasureText(HintText, Font, new Size(600, 0), TextFormatFlags.WordBreak);
                return new Size(size.Width + 8, size.Height + 6);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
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

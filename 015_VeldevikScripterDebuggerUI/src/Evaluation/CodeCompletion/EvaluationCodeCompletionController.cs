using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Veldevik.Common;
using Veldevik.Scripter.Debugger.ExpressionEvaluation.CodeCompletion;

namespace Veldevik.Scripter.Debugger.UI.Evaluation.CodeCompletion
{
    /// <summary>
    /// Code completion for a WinForms expression TextBox (EvaluateDialog). The list and the
    /// parameter info are made by overridable factories; 057 gives them the editor's look.
    /// </summary>
    public class EvaluationCodeCompletionController : EvaluationCodeCompletionControllerBase
    {
        /// <summary>
        /// Keys that accept the selected completion; Space and period are still typed after it.
        /// </summary>
        private static readonly Keys[] AcceptKeys = { Keys.Return, Keys.Space, Keys.Tab, Keys.OemPeriod };
        private static readonly Keys[] AcceptNotSuppressedKeys = { Keys.Space, Keys.OemPeriod };

        private readonly Timer completionDelayTimer;
        private ICodeCompletionPopup codeCompletionPopup;
        private IParameterInfoToolTip parameterInfoToolTip;
        private ImageList images;
        private char? lastPressedChar;
        private Point? codeCompletionPopupDisplayPoint;

        public EvaluationCodeCompletionController(ISite site, IScriptDebuggerBase debugger, TextBox expressionTextBox)
            : base(site, debugger)
        {
            ExpressionTextBox = expressionTextBox;
            expressionTextBox.TextChanged += ExpressionTextBox_TextChanged;
            expressionTextBox.KeyDown += ExpressionTextBox_KeyDown;
            expressionTextBox.KeyPress += ExpressionTextBox_KeyPress;
            expressionTextBox.PreviewKeyDown += ExpressionTextBox_PreviewKeyDown;

            completionDelayTimer = new Timer { Interval = (int)CompletionDelay.TotalMilliseconds };
            completionDelayTimer.Tick += (o, e) =>
            {
                completionDelayTimer.Stop();
                DoCodeCompletion();
            };
        }

        protected TextBox ExpressionTextBox { get; }

        protected override bool IsCodeCompletionPopupVisible => codeCompletionPopup != null && codeCompletionPopup.Visible;

        protected override bool IsExpressionTextBoxFocused => ExpressionTextBox.Focused;

        protected override string ExpressionText
        {
            get => ExpressionTextBox.Text;
            set => ExpressionTextBox.Text = value;
        }

        protected override int CursorPositionInExpression
        {
            get => ExpressionTextBox.SelectionStart;
            set => ExpressionTextBox.SelectionStart = value;
        }

        protected ICodeCompletionPopup CodeCompletionPopup
        {
            get
            {
                if (codeCompletionPopup == null)
                {
                    images = CreateCodeCompletionImages();
                    codeCompletionPopup = CreateCodeCompletionPopup(
                        new CodeCompletionPopupConfiguration(images, kind => (int)kind));
                }

                return codeCompletionPopup;
            }
        }

        protected IParameterInfoToolTip ParameterInfoToolTip
        {
            get
            {
                if (parameterInfoToolTip == null)
                {
                    parameterInfoToolTip = CreateParameterInfoToolTip(
                        new ParameterInfoToolTipConfiguration(ExpressionTextBox, ChangeParameterInfoCurrentSymbol));
                }

                return parameterInfoToolTip;
            }
        }

        /// <summary>
        /// One (blank) icon a symbol kind, in SymbolKind order.
        /// </summary>
        protected virtual ImageList CreateCodeCompletionImages()
        {
            var result = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = DisplayScaling.AutoScale(new Size(16, 16)) };
            foreach (SymbolKind kind in Enum.GetValues(typeof(SymbolKind)))
                result.Images.Add(kind.ToString(), new Bitmap(result.ImageSize.Width, result.ImageSize.Height));
            return result;
        }

        protected virtual ICodeCompletionPopup CreateCodeCompletionPopup(CodeCompletionPopupConfiguration configuration)
        {
            return new ListCodeCompletionPopup(configuration);
        }

        protected virtual IParameterInfoToolTip CreateParameterInfoToolTip(ParameterInfoToolTipConfiguration configuration)
        {
            return new LabelParameterInfoToolTip(configuration);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                completionDelayTimer.Dispose();
                ExpressionTextBox.TextChanged -= ExpressionTextBox_TextChanged;
                ExpressionTextBox.KeyDown -= ExpressionTextBox_KeyDown;
                ExpressionTextBox.KeyPress -= ExpressionTextBox_KeyPress;
                ExpressionTextBox.PreviewKeyDown -= ExpressionTextBox_PreviewKeyDown;
                (codeCompletionPopup as IDisposable)?.Dispose();
                (parameterInfoToolTip as IDisposable)?.Dispose();
                Utilities.Dispose(ref images);
            }
        }

        protected override void TryShowCodeCompletionDependingOnPressedKey()
        {
            if (lastPressedChar.HasValue)
            {
                TryShowCodeCompletionDependingOnPressedKey(lastPressedChar.Value);
                lastPressedChar = null;
            }
        }

        protected override void HideParameterInfoTooltip()
        {
            if (parameterInfoToolTip != null && parameterInfoToolTip.Visible)
                parameterInfoToolTip.Close();
        }

        protected override void HideCodeCompletionPopup()
        {
            base.HideCodeCompletionPopup();
            codeCompletionPopup?.Close();
            codeCompletionPopupDisplayPoint = null;
        }

        protected override void ShowParameterInfoTooltip(ParameterInfoSymbol symbol)
        {
            ParameterInfoToolTip.ShowPopup(symbol, new Point(0, ExpressionTextBox.Height));
        }

        protected override void SetCodeCompletionPopupItemsCore(IEnumerable<Symbol> items)
        {
            CodeCompletionPopup.SetItems(items);
        }

        protected override void ShowCodeCompletionPopup()
        {
            if (!codeCompletionPopupDisplayPoint.HasValue)
            {
                // X follows the caret; Y is under the box and under an open parameter info.
                var caret = ExpressionTextBox.GetPositionFromCharIndex(Math.Max(0, ExpressionTextBox.SelectionStart - 1));
                int y = ExpressionTextBox.Height;
                if (parameterInfoToolTip != null && parameterInfoToolTip.Visible)
                    y += parameterInfoToolTip.GetPreferredSize().Height;
                codeCompletionPopupDisplayPoint = new Point(caret.X, y);
            }

            CodeCompletionPopup.Show(ExpressionTextBox, codeCompletionPopupDisplayPoint.Value);
        }

        private void ExpressionTextBox_TextChanged(object sender, EventArgs e)
        {
            // Each change restarts the delay, so completion runs once typing pauses.
            completionDelayTimer.Stop();
            completionDelayTimer.Start();
        }

        private void ExpressionTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            lastPressedChar = e.KeyChar;
        }

        private void ExpressionTextBox_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // Tab accepts a completion instead of moving the focus while the list is open.
            if (e.KeyCode == Keys.Tab && IsCodeCompletionPopupVisible)
                e.IsInputKey = true;
        }

        private void ExpressionTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Space && e.Modifiers == Keys.Control)
            {
                DisableCodeCompletion = false;
                TryShowCodeCompletion(true);
                e.Handled = e.SuppressKeyPress = true;
                return;
            }

            Keys key = e.Modifiers == Keys.None ? e.KeyCode : Keys.None;

            if (AcceptKeys.Contains(key))
            {
                HideParameterInfoTooltip();

                if (IsCodeCompletionPopupVisible)
                {
                    string selectedItem = CodeCompletionPopup.GetSelectedItem();
                    // With nothing selected, Tab takes the first item.
                    if (selectedItem == null && key == Keys.Tab)
                    {
                        CodeCompletionPopup.ChangeSelection(ChangePopupSelectionCommand.Down);
                        selectedItem = CodeCompletionPopup.GetSelectedItem();
                    }

                    if (selectedItem != null)
                        CompleteExpression(selectedItem);

                    HideCodeCompletionPopup();
                }
                else if (key == Keys.Return)
                {
                    Site.EvaluateCurrentExpressionAsync();
                }

                e.Handled = e.SuppressKeyPress = !AcceptNotSuppressedKeys.Contains(key);
                return;
            }

            if (key == Keys.Escape)
            {
                if (IsCodeCompletionPopupVisible)
                {
                    HideCodeCompletionPopup();
                    DisableCodeCompletion = true;
                    e.Handled = e.SuppressKeyPress = true;
                }
                else if (parameterInfoToolTip != null && parameterInfoToolTip.Visible)
                {
                    HideParameterInfoTooltip();
                    e.Handled = e.SuppressKeyPress = true;
                }

                return;
            }

            if (IsCodeCompletionPopupVisible)
            {
                ChangePopupSelectionCommand? command = GetChangeSelectionCommand(key);
                if (command.HasValue)
                {
                    CodeCompletionPopup.ChangeSelection(command.Value);
                    e.Handled = e.SuppressKeyPress = true;
                }
            }
            else if (parameterInfoToolTip != null && parameterInfoToolTip.Visible && (key == Keys.Up || key == Keys.Down))
            {
                ChangeParameterInfoCurrentSymbol(key == Keys.Up ? -1 : 1);
                e.Handled = e.SuppressKeyPress = true;
            }
        }

        private static ChangePopupSelectionCommand? GetChangeSelectionCommand(Keys key)
        {
            switch (key)
            {
                case Keys.Up:
                    return ChangePopupSelectionCommand.Up;
                case Keys.Down:
                    return ChangePopupSelectionCommand.Down;
                case Keys.PageUp:
                    return ChangePopupSelectionCommand.PageUp;
                case Keys.PageDown:
                    return ChangePopupSelectionCommand.PageDown;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The plain WinForms completion list: a list box in a popup that leaves the focus in the
        /// expression box.
        /// </summary>
        private class ListCodeCompletionPopup : ICodeCompletionPopup, IDisposable
        {
            private const int VisibleItems = 8;
            private readonly ListBox listBox;
            private readonly Popup popup;

            public ListCodeCompletionPopup(CodeCompletionPopupConfiguration configuration)
            {
                listBox = new ListBox { IntegralHeight = false, BorderStyle = BorderStyle.FixedSingle };
                popup = new Popup(listBox) { FocusOnOpen = false, AutoClose = false };
            }

            public bool Visible => popup.Visible;

            public void SetItems(IEnumerable<Symbol> items)
            {
                listBox.BeginUpdate();
                listBox.Items.Clear();
                foreach (var item in items)
                    listBox.Items.Add(item.Name);
                listBox.EndUpdate();
                popup.Size = new Size(DisplayScaling.AutoScale(200),
                    listBox.ItemHeight * Math.Min(Math.Max(listBox.Items.Count, 1), VisibleItems) + 4);
            }

            public IEnumerable<string> GetItems() => listBox.Items.Cast<string>().ToList();

            public string GetSelectedItem() => listBox.SelectedIndex < 0 ? null : (string)listBox.SelectedItem;

            public void ChangeSelection(ChangePopupSelectionCommand command)
            {
                if (listBox.Items.Count == 0)
                    return;
                int amount = command == ChangePopupSelectionCommand.Up ? -1
                    : command == ChangePopupSelectionCommand.Down ? 1
                    : command == ChangePopupSelectionCommand.PageUp ? -VisibleItems : VisibleItems;
                listBox.SelectedIndex = listBox.SelectedIndex < 0 ? 0
                    : MathUtilities.Clamp(listBox.SelectedIndex + amount, 0, listBox.Items.Count - 1);
            }

            public void Show(Control ownerControl, Point position)
            {
                popup.Show(ownerControl, new Rectangle(position, Size.Empty));
            }

            public void Close() => popup.Close();

            public void Dispose() => popup.Dispose();
        }

        /// <summary>
        /// The plain WinForms parameter info: a label in a popup.
        /// </summary>
        private class LabelParameterInfoToolTip : IParameterInfoToolTip, IDisposable
        {
            private readonly ParameterInfoToolTipConfiguration configuration;
            private readonly Label label;
            private readonly Popup popup;

            public LabelParameterInfoToolTip(ParameterInfoToolTipConfiguration configuration)
            {
                this.configuration = configuration;
                label = new Label { AutoSize = true, BackColor = SystemColors.Info, ForeColor = SystemColors.InfoText, Padding = new Padding(2) };
                popup = new Popup(label) { FocusOnOpen = false, AutoClose = false };
            }

            public bool Visible => popup.Visible;

            public Size GetPreferredSize() => label.PreferredSize;

            public void ShowPopup(ParameterInfoSymbol data, Point position)
            {
                string counter = data.SymbolsCount > 1 ? $"{data.CurrentSymbolIndex + 1} of {data.SymbolsCount}  " : string.Empty;
                label.Text = counter + data.DisplayText
                    + (string.IsNullOrEmpty(data.SymbolDescription) ? string.Empty : Environment.NewLine + data.SymbolDescription)
                    + (string.IsNullOrEmpty(data.ParameterDescription) ? string.Empty : Environment.NewLine + data.ParameterDescription);
                popup.Size = label.PreferredSize;
                popup.Show(configuration.OwnerControl, new Rectangle(position, Size.Empty));
            }

            public void Close() => popup.Close();

            public void Dispose() => popup.Dispose();
        }
    }
}

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Veldevik.Scripter.Debugger.ExpressionEvaluation.CodeCompletion;

namespace Veldevik.Scripter.Debugger.UI.Wpf.Evaluation.CodeCompletion
{
    /// <summary>
    /// Parameter info (and completion item documentation) in a popup: the overload's text, its
    /// description and the current parameter's description; with several overloads, arrows that
    /// move to the previous or next one.
    /// </summary>
    public class ParameterInfoToolTip : CodeCompletionPopupBase, IParameterInfoToolTip
    {
        private readonly ParameterInfoToolTipConfiguration configuration;
        private readonly TextBlock textBlock;

        public ParameterInfoToolTip(ParameterInfoToolTipConfiguration configuration)
        {
            this.configuration = configuration;
            textBlock = new TextBlock { Margin = new Thickness(4, 2, 4, 2), TextWrapping = TextWrapping.Wrap, MaxWidth = 600 };
            Child = new Border
            {
                Child = textBlock,
                Background = SystemColors.InfoBrush,
                BorderBrush = SystemColors.ActiveBorderBrush,
                BorderThickness = new Thickness(1),
            };
        }

        public Size GetPreferredSize()
        {
            Child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return Child.DesiredSize;
        }

        public void ShowPopup(ParameterInfoSymbol data, Point position)
        {
            textBlock.Inlines.Clear();
            if (data.SymbolsCount > 1)
            {
                textBlock.Inlines.Add(MakeArrow("\u25B2 ", -1));
                textBlock.Inlines.Add(new Run(string.Format("{0} of {1}", data.CurrentSymbolIndex + 1, data.SymbolsCount)));
                textBlock.Inlines.Add(MakeArrow(" \u25BC", +1));
                textBlock.Inlines.Add(new Run(" "));
            }

            if (!string.IsNullOrEmpty(data.DisplayText))
                textBlock.Inlines.Add(new Bold(new Run(data.DisplayText)));
            if (!string.IsNullOrEmpty(data.SymbolDescription))
            {
                textBlock.Inlines.Add(new LineBreak());
                textBlock.Inlines.Add(new Run(data.SymbolDescription));
            }

            if (!string.IsNullOrEmpty(data.ParameterDescription))
            {
                textBlock.Inlines.Add(new LineBreak());
                textBlock.Inlines.Add(new Italic(new Run(data.ParameterDescription)));
            }

            Show(configuration.OwnerControl, position);
        }

        private Inline MakeArrow(string text, int change)
        {
            var run = new Run(text) { Cursor = Cursors.Hand };
            run.MouseLeftButtonDown += (o, e) =>
            {
                configuration.ChangeCurrentSymbolAction?.Invoke(change);
                e.Handled = true;
            };
            return run;
        }
    }
}

/*
 * Modal dialog that shows an expression in one text box and lets the user edit a value in a
 * second, returning the edited text with an OK or Cancel modal result. Callers set
 * LeftSideExpression and RightSideExpression before showing it and read RightSideExpression after
 * OK. The OK button stays enabled only while the value box holds non-whitespace text. Both
 * property setters and the value box's TextChanged event recompute that through
 * UpdateControlsState. When shown, the value box gets focus with its text selected, so typing
 * replaces the old value.
 */
using System;

using Veldevik.Drawing;
using MitaVo;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    /// <summary>Edit value dialog.</summary>
    public class EditValueDialog : DialogWindow
    {
        /// <summary>Default minimal text box width.</summary>
        public static int DefaultTextBoxMinWidth = 300;

        private readonly StackPanel ExpressionPanel = new StackPanel()
        {
            VerticalAlignment = VerticalAlignment.Top,
            Layout = LayoutStyle.Horizontal,
            Padding = 5,
        };

        private readonly StackPanel ValuePanel = new StackPanel()
        {
            VerticalAlignment = VerticalAlignment.Top,
            Layout = LayoutStyle.Horizontal,
            Padding = 5,
        };

        private readonly StackPanel ButtonPanel = new StackPanel()
        {
            VerticalAlignment = VerticalAlignment.Bottom,
            Layout = LayoutStyle.Horizontal,
            Padding = 5,
        };

        private readonly Label ExpressionLabel = new Label
        {
            Text = "Expression:",
            Margin = 5,
        };

        /// <summary>
        /// MinWidth copies DefaultTextBoxMinWidth when the instance is constructed, so changing
        /// that static field affects only dialogs created afterwards.
        /// </summary>
        private readonly TextBox LeftSideExpressionTextBox = new TextBox
        {
            Margin = 5,
            MinWidth = DefaultTextBoxMinWidth,
            HorizontalAlignment = HorizontalAlignment.Right,
        };

        private readonly Label ValueLabel = new Label()
        {
            Text = "Value:",
            Margin = 5,
        };

        private readonly TextBox RightSideExpressionTextBox = new TextBox
        {
            Margin = 5,
            MinWidth = DefaultTextBoxMinWidth,
            HorizontalAlignment = HorizontalAlignment.Right,
        };

        private readonly Button OKButton = new Button
        {
            Text = "OK",
            HorizontalAlignment = HorizontalAlignment.Right,
        };

        private readonly Button CancelButton = new Button
        {
            Text = "Cancel",
            HorizontalAlignment = HorizontalAlignment.Right,
        };

        /// <summary>Initializes a new instance of the <see cref="EditValueDialog"/> class.</summary>
        public EditValueDialog()
        {
            Title = "Edit value";
            MinimizeEnabled = false;
            MaximizeEnabled = false;
            HasSystemMenu = false;
            StartLocation = WindowStartLocation.CenterParent;

            // Vertical layout stacks the three panels in the order they are parented below:
            // expression row, value row, then buttons.
            Layout = LayoutStyle.Vertical;

            // Create first panel.
            ExpressionPanel.Parent = this;
            ExpressionLabel.Parent = ExpressionPanel;
            LeftSideExpressionTextBox.Parent = ExpressionPanel;

            // Create second panel.
            ValuePanel.Parent = this;
            ValueLabel.Parent = ValuePanel;
            RightSideExpressionTextBox.Parent = ValuePanel;

            // Create button panel.
            ButtonPanel.Parent = this;
            OKButton.Parent = ButtonPanel;
            CancelButton.Parent = ButtonPanel;

            // Link events.
            CancelButton.Click += CancelButton_Click;
            RightSideExpressionTextBox.TextChanged += RightSideExpressionTextBox_TextChanged;
            OKButton.Click += OKButton_Click;

            // The value box is made the active control and, in the AfterShow handler, focused with
            // all text selected, so the user can overwrite the current value directly.
            ActiveControl = RightSideExpressionTextBox;

            // Dialog must be smallest possible.
            SetSizeToContent(WindowSizeToContentMode.WidthAndHeight);

            AfterShow += (s, e) =>
            {
                RightSideExpressionTextBox.SetFocusIfPossible();
                RightSideExpressionTextBox.SelectAll();
            };
        }

        /// <summary>Gets or sets description of parsed part of expression.</summary>
        public string LeftSideExpression
        {
            get
            {
                return LeftSideExpressionTextBox.Text;
            }

            set
            {
                LeftSideExpressionTextBox.Text = value;

                // Recomputing here keeps the OK button in step when the text is set in code,
                // before the user types anything.
                UpdateControlsState();
            }
        }

        /// <summary>Gets or sets remaining part of expression.</summary>
        public string RightSideExpression
        {
            get
            {
                return RightSideExpressionTextBox.Text;
            }

            set
            {
                RightSideExpressionTextBox.Text = value;

                UpdateControlsState();
            }
        }

        private void UpdateControlsState()
        {
            // Whitespace-only input counts as empty: "  " disables OK, while "0" enables it.
            OKButton.IsEnabled = !string.IsNullOrWhiteSpace(RightSideExpressionTextBox.Text);
        }

        private void RightSideExpressionTextBox_TextChanged(object? sender, EventArgs e)
        {
            UpdateControlsState();
        }

        private void CancelButton_Click(object? sender, EventArgs e)
        {
            // Cancel tells the caller not to apply the value.
            ModalResult = ModalResult.Cancel;
        }

        private void OKButton_Click(object? sender, EventArgs e)
        {
            // Writing the text back through the property reruns UpdateControlsState before the OK
            // result is set; the caller then reads RightSideExpression.
            RightSideExpression = RightSideExpressionTextBox.Text;

            ModalResult = ModalResult.OK;
        }
    }
}

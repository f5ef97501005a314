/*
 * Drives code completion and parameter info for an expression TextBox. Each text change restarts a
 * DispatcherTimer set to CompletionDelay, so DoCodeCompletion runs only after typing pauses.
 * PreviewKeyDown remembers the pressed character for later use. It handles Ctrl+Space, the accept
 * keys that insert the selected popup item, and Escape. It then sends navigation keys to whichever
 * of the popup or the parameter info tooltip is visible. Both are created lazily through virtual
 * factory methods, and the popup's display point is cached until the popup is hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Veldevik.Common.Wpf;
using Veldevik.Scripter.Debugger.ExpressionEvaluation.CodeCompletion;

namespace Veldevik.Scripter.Debugger.UI.Wpf.Evaluation.CodeCompletion
{
	/// <summary>
	/// CodeCompletionPopup.ChangeSelection turns Up and Down into one-item steps and PageUp and
	/// PageDown into steps of its page size.
	/// </summary>
	public enum ChangePopupSelectionCommand
	{
		Up, Down, PageUp, PageDown,
	}

	public class EvaluationCodeCompletionController : EvaluationCodeCompletionControllerBase
	{
		/// <summary>
		/// Keys that accept the selected completion item while the popup is visible; with no popup,
		/// only Return acts, by starting evaluation of the current expression.
		/// </summary>
		readonly Key[] codeCompletionAcceptKeys = { Key.Return, Key.Space, Key.Tab, Key.OemPeriod };
		/// <summary>
		/// Accept keys that still reach the TextBox after acceptance, so a space or period is typed
		/// after the completed word while Return and Tab are swallowed.
		/// </summary>
		readonly Key[] codeCompletionAcceptNotSuppressedKeys = { Key.Space, Key.OemPeriod };

		int expressionTextBoxSelectionStartOld = -1;

		ICodeCompletionPopup codeCompletionPopup;
		IParameterInfoToolTip parameterInfoToolTip;
		/// <summary>
		/// Character of the latest key press, overwritten on every PreviewKeyDown and cleared once
		/// TryShowCodeCompletionDependingOnPressedKey has used it, so one key press triggers at
		/// most one attempt.
		/// </summary>
		char? lastExpressionTextBoxPressedKey;

		DispatcherTimer completionDelayTimer;
		/// <summary>
		/// Cached popup position; null means it is recomputed on the next show, which
		/// HideCodeCompletionPopup forces by clearing it.
		/// </summary>
		Point? codeCompletionPopupDisplayPoint;

		public EvaluationCodeCompletionController(ISite site, IScriptDebuggerBase debugger, TextBox expressionTextBox)
			: base(site, debugger)
		{
			ExpressionTextBox = expressionTextBox;
			expressionTextBox.TextChanged += ExpressionTextBox_TextChanged;
			expressionTextBox.PreviewKeyDown += ExpressionTextBox_PreviewKeyDown;
			// Must run before anything reads CodeCompletionPopup, because the popup's lazy
			// creation reads the image lists from CodeCompletionImages.
			CodeCompletionImages = CreateCodeCompletionImages();
			InitializeCompletionDelayTimer();
		}

		protected CodeCompletionImages CodeCompletionImages { get; private set; }

		protected TextBox ExpressionTextBox { get; private set; }

		protected override bool IsCodeCompletionPopupVisible => CodeCompletionPopup.Visible;

		protected override bool IsExpressionTextBoxFocused => ExpressionTextBox.IsFocused;

		protected override string ExpressionText
		{
			get => ExpressionTextBox.Text;
			set { ExpressionTextBox.Text = value; }
		}

		protected override int CursorPositionInExpression
		{
			get => ExpressionTextBox.SelectionStart;
			set { ExpressionTextBox.SelectionStart = value; }
		}

		/// <summary>
		/// Created on first access, including the access made by IsCodeCompletionPopupVisible. The
		/// configuration carries both image lists and the kind-to-index function used to pick each
		/// item's icon.
		/// </summary>
		protected ICodeCompletionPopup CodeCompletionPopup
		{
			get
			{
				if (codeCompletionPopup == null)
				{
					var itemsConfiguration = new CodeCompletionPopupConfiguration(
						imageList: CodeCompletionImages.GetImageList().ToArray(),
						alphaImageList: CodeCompletionImages.GetAlphaImageList().ToArray(),
						getImageIndexFunc: CodeCompletionImages.GetImageListIndex);
					codeCompletionPopup = CreateCodeCompletionPopup(itemsConfiguration);
				}

				return codeCompletionPopup;
			}
		}

		/// <summary>
		/// Created on first access. ChangeParameterInfoCurrentSymbol is passed as the callback for
		/// changing the tooltip's current symbol.
		/// </summary>
		protected IParameterInfoToolTip ParameterInfoToolTip
		{
			get
			{
				if (parameterInfoToolTip == null)
				{
					var configuration = new ParameterInfoToolTipConfiguration(
						ExpressionTextBox,
						ChangeParameterInfoCurrentSymbol);
					parameterInfoToolTip = CreateParameterInfoToolTip(configuration);
				}

				return parameterInfoToolTip;
			}
		}

		protected virtual CodeCompletionImages CreateCodeCompletionImages()
		{
			return new CodeCompletionImages();
		}

		protected virtual ICodeCompletionPopup CreateCodeCompletionPopup(CodeCompletionPopupConfiguration configuration)
		{
			return new CodeCompletionPopup(ExpressionTextBox, configuration);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (disposing)
			{
				ExpressionTextBox.TextChanged -= ExpressionTextBox_TextChanged;
				ExpressionTextBox.PreviewKeyDown -= ExpressionTextBox_PreviewKeyDown;
				// Stopping the timer keeps a pending tick from calling DoCodeCompletion after
				// disposal.
				completionDelayTimer.Stop();
			}
		}

		protected virtual IParameterInfoToolTip CreateParameterInfoToolTip(ParameterInfoToolTipConfiguration configuration)
		{
			return new ParameterInfoToolTip(configuration);
		}

		protected override void TryShowCodeCompletionDependingOnPressedKey()
		{
			if (lastExpressionTextBoxPressedKey.HasValue)
			{
				TryShowCodeCompletionDependingOnPressedKey(lastExpressionTextBoxPressedKey.Value);
				lastExpressionTextBoxPressedKey = null;
			}
		}

		protected override void HideParameterInfoTooltip()
		{
			// Checks the field before the property so that hiding never creates a tooltip only to
			// close it.
			if (parameterInfoToolTip != null && ParameterInfoToolTip.Visible)
				ParameterInfoToolTip.Close();
		}

		protected override void HideCodeCompletionPopup()
		{
			base.HideCodeCompletionPopup();

			CodeCompletionPopup.Close();
			// Dropping the cached point makes the next show follow the caret again.
			codeCompletionPopupDisplayPoint = null;
		}

		protected override void ShowParameterInfoTooltip(ParameterInfoSymbol symbol)
		{
			// The tooltip is placed at the TextBox's left edge, one TextBox height down.
			ParameterInfoToolTip.ShowPopup(symbol, new Point(0, ExpressionTextBox.ActualHeight));
		}

		protected override void SetCodeCompletionPopupItemsCore(IEnumerable<Symbol> items)
		{
			CodeCompletionPopup.SetItems(items);
		}

		protected override IEnumerable<string> GetCodeCompletionPopupItems()
		{
			return CodeCompletionPopup.GetItems();
		}

		protected override void ShowCodeCompletionPopup()
		{
			Point location = GetCodeCompletionPopupDisplayPoint();
			CodeCompletionPopup.Show(ExpressionTextBox, location);
		}

		/// <summary>
		/// X comes from the caret's character rectangle, and Y sits below the TextBox, moved
		/// further down when parameter info is showing. Example: caret at x 57, TextBox height 22
		/// and tooltip preferred height 40 give (57, 62).
		/// </summary>
		protected virtual Point CalculateCodeCompletionPopupDisplayPoint()
		{
			Rect rect = ExpressionTextBox.GetRectFromCharacterIndex(ExpressionTextBox.CaretIndex);
			double yShift = ExpressionTextBox.ActualHeight;
			if (ParameterInfoToolTip.Visible)
				yShift += ParameterInfoToolTip.GetPreferredSize().Height;

			var codeCompletionPopupDisplayPoint = new Point(rect.X, yShift);
			return codeCompletionPopupDisplayPoint;
		}

		Point GetCodeCompletionPopupDisplayPoint()
		{
			if (!codeCompletionPopupDisplayPoint.HasValue)
				codeCompletionPopupDisplayPoint = CalculateCodeCompletionPopupDisplayPoint();

			return codeCompletionPopupDisplayPoint.Value;
		}

		void ExpressionTextBoxSelectionChangeTrackingTimer_Tick(object sender, EventArgs e)
		{
			if (expressionTextBoxSelectionStartOld != ExpressionTextBox.SelectionStart)
			{
				expressionTextBoxSelectionStartOld = ExpressionTextBox.SelectionStart;
				OnExpressionTextBoxSelectionStartChanged();
			}
		}

		void InitializeCompletionDelayTimer()
		{
			completionDelayTimer = new DispatcherTimer
			{
				Interval = CompletionDelay,
			};

			completionDelayTimer.Tick += (o, e) =>
			{
				completionDelayTimer.Stop();
				DoCodeCompletion();
			};
		}

		void ExpressionTextBox_TextChanged(object sender, EventArgs e)
		{
			// Stop followed by Start resets the interval, so typing three characters quickly
			// yields one DoCodeCompletion after the last one.
			completionDelayTimer.Stop();
			completionDelayTimer.Start();
		}

		/// <summary>
		/// Returns null for every other key, and the caller then leaves the event unhandled.
		/// </summary>
		ChangePopupSelectionCommand? GetChangeSelectionCommand(Key pressedKey)
		{
			switch (pressedKey)
			{
				case Key.Up:
					return ChangePopupSelectionCommand.Up;

				case Key.Down:
					return ChangePopupSelectionCommand.Down;

				case Key.PageUp:
					return ChangePopupSelectionCommand.PageUp;

				case Key.PageDown:
					return ChangePopupSelectionCommand.PageDown;

				default:
					return null;
			}
		}

		void ExpressionTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Stored on every key press, whatever branch below handles it.
			lastExpressionTextBoxPressedKey = KeyboardUtility.GetCharFromKey(e.Key);

			// Marking Tab handled in the preview stage keeps WPF keyboard navigation from moving
			// focus out of the TextBox.
			if (e.Key == Key.Tab)
				e.Handled = true;

			// Must check for Ctrl+Space before anything else.
			// Otherwise, ScriptControlDebugger's debugger controller will try to step in when Ctrl+Space is pressed.
			ModifierKeys modifiers = e.KeyboardDevice.Modifiers;
			if (e.Key == Key.Space && modifiers == ModifierKeys.Control)
			{
				DisableCodeCompletion = false;
				TryShowCodeCompletion(true);
				e.Handled = true;
			}

			// If there are modifier keys pressed, we ignore them.
			// We want Ctrl+Up (move up one visible line) to work like Up (change selection of code completion
			// popup) when parameter info is visible, not like Ctrl+Up which shifts parameter info
			// "current symbol" index.
			Key key = modifiers == ModifierKeys.None ? e.Key : Key.None;

			// With any modifier held, key is Key.None here, so Ctrl+Return or Shift+Tab neither
			// accepts an item nor triggers evaluation.
			if (codeCompletionAcceptKeys.Contains(key))
			{
				if (ParameterInfoToolTip.Visible)
					HideParameterInfoTooltip();

				if (CodeCompletionPopup.Visible)
				{
					string selectedItem = CodeCompletionPopup.GetSelectedItem();
					// Tab with nothing selected first steps Down, which selects the first item, so
					// Tab always completes with something when the list has items.
					if (selectedItem == null && key == Key.Tab)
					{
						CodeCompletionPopup.ChangeSelection(ChangePopupSelectionCommand.Down);
						selectedItem = CodeCompletionPopup.GetSelectedItem();
					}

					if (selectedItem != null)
						CompleteExpression(selectedItem);

					// The popup closes even when no item was selected and nothing was inserted.
					HideCodeCompletionPopup();
				}
				else
				{
					// Fixing "Enter doesn't work when completion list is visible, it instead adds a new line".
					if (key == Key.Return)
						Site.EvaluateCurrentExpressionAsync();
				}

				// Return and Tab are consumed here, while Space and period pass through. At this
				// point e.Key equals key, because no modifiers are held.
				e.Handled = !codeCompletionAcceptNotSuppressedKeys.Contains(e.Key);
			}

			// Escape closes one layer per press: the popup first, and the tooltip only when no
			// popup is open.
			if (key == Key.Escape)
			{
				if (CodeCompletionPopup.Visible)
				{
					HideCodeCompletionPopup();
					e.Handled = true;
				}
				else if (ParameterInfoToolTip.Visible)
				{
					HideParameterInfoTooltip();
					e.Handled = true;
				}
			}

			// The popup has priority, so Up and Down move its selection rather than the tooltip's
			// current symbol while both are visible.
			if (CodeCompletionPopup.Visible)
				ProcessCodeCompletionPopupKeys(e);
			else if (ParameterInfoToolTip.Visible)
				ProcessParameterInfoToolTipKeys(e);
		}

		void ProcessCodeCompletionPopupKeys(KeyEventArgs e)
		{
			// Reads e.Key rather than the modifier-filtered key, so modified arrow and page keys
			// also move the selection.
			ChangePopupSelectionCommand? command = GetChangeSelectionCommand(e.Key);
			if (command.HasValue)
			{
				e.Handled = true;
				CodeCompletionPopup.ChangeSelection(command.Value);
			}
		}

		void OnExpressionTextBoxSelectionStartChanged()
		{
			if (ParameterInfoToolTip.Visible)
				TryShowParameterInfo();
		}

		void ProcessParameterInfoToolTipKeys(KeyEventArgs e)
		{
			// In contrast with the approach used in VS, where Up and Down keys move the caret (and we can do that too)
			// we only change the "current symbol" of parameter info tooltip.
			int change = 0;
			// Up gives -1 and Down gives +1 for ChangeParameterInfoCurrentSymbol; any other key
			// leaves the event unhandled.
			if (e.Key == Key.Up)
				change = -1;
			else if (e.Key == Key.Down)
				change = +1;

			if (change != 0)
			{
				e.Handled = true;
				ChangeParameterInfoCurrentSymbol(change);
			}
		}
	}
}

/*
 * Shows completion symbols in a popup list anchored to an owner control. SetItems rebuilds the
 * list, sizes the popup to its widest item and clears the selection, and the first item carries a
 * highlight brush while nothing is selected. Keyboard commands move a clamped selection. Mouse
 * presses inside the list select the item under the cursor, and two presses within the system
 * double-click time send Return so the owning key handler accepts the item. Each selection change
 * restarts a 500 ms timer, after which a ParameterInfoToolTip shows the selected symbol's
 * documentation beside the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Veldevik.Common;
using Veldevik.Common.Wpf;
using Veldevik.Scripter.Debugger.ExpressionEvaluation.CodeCompletion;

namespace Veldevik.Scripter.Debugger.UI.Wpf.Evaluation.CodeCompletion
{
	public class CodeCompletionPopup : CodeCompletionPopupBase, ICodeCompletionPopup
	{
		/// <summary>
		/// Step size for PageUp and PageDown.
		/// </summary>
		const int ItemsInPage = 10;
		/// <summary>
		/// Shared by every instance; it marks the first item while nothing is selected, and
		/// ListBoxWithImages.SelectedIndex switches it to Transparent once an index is set.
		/// </summary>
		static Brush itemFocusRectBrush = new SolidColorBrush(Color.FromArgb(0xff, 0x33, 0x99, 0xff));

		/// <summary>
		/// Measures the time between mouse presses inside the popup.
		/// </summary>
		readonly Stopwatch doubleClickStopwatch = new Stopwatch();

		ListBoxWithImages listBox;
		Control ownerControl;
		CodeCompletionPopupConfiguration configuration;
		MethodInfo updatePositionMethodInfo;
		DispatcherTimer documentationPopupDelayTimer;
		ParameterInfoToolTip documentationPopup;

		public CodeCompletionPopup(Control ownerControl, CodeCompletionPopupConfiguration configuration)
		{
			this.ownerControl = ownerControl;
			this.configuration = configuration;

			// Force pixel-based font rendering.
			// https://connect.microsoft.com/VisualStudio/feedback/details/784693/tooltip-font-inside-application-is-blurry-at-100-dpi
			TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);
			Child = new ListBoxWithImages();
			listBox = (ListBoxWithImages)Child;
			// Both resources are looked up from the owner control's resource scope, so it must
			// define these keys or FindResource throws.
			listBox.ItemTemplate = (DataTemplate)ownerControl.FindResource("CodeCompletionListBoxItemTemplate");
			listBox.ItemContainerStyle = (Style)ownerControl.FindResource("CodeCompletionListBoxItemContainerStyle");
			listBox.Margin = new Thickness(0);
			listBox.Padding = new Thickness(0);
			listBox.SelectionChanged += (o, e) => OnListBoxSelectionChanged();
			SetPopupMaxHeight();
		}

		public void SetItems(IEnumerable<Symbol> items)
		{
			// BeginInit and EndInit batch the item changes. The finally block still ends
			// initialization and resizes the popup if enumerating items throws.
			listBox.BeginInit();
			try
			{
				ItemCollection itemCollection = listBox.Items;
				itemCollection.Clear();

				int counter = 0;
				// The running counter gives only the first item the highlight brush; items is
				// enumerated once here.
				foreach (ListBoxWithImagesItem o in items.Select(x => CreateListBoxItem(x, counter++)))
					itemCollection.Add(o);
			}
			finally
			{
				listBox.EndInit();
				SetSizeToContent();
			}

			// This should be called after EndInit()
			listBox.SelectedIndex = -1;
		}

		/// <summary>
		/// Unknown command values throw, and every known one gives a non-zero amount for
		/// ShiftSelection.
		/// </summary>
		public void ChangeSelection(ChangePopupSelectionCommand command)
		{
			int amount = 0;
			switch (command)
			{
				case ChangePopupSelectionCommand.Up:
					amount = -1;
					break;

				case ChangePopupSelectionCommand.Down:
					amount = 1;
					break;

				case ChangePopupSelectionCommand.PageUp:
					amount = -ItemsInPage;
					break;

				case ChangePopupSelectionCommand.PageDown:
					amount = ItemsInPage;
					break;

				default:
					throw Check.GetEnumValueNotSupportedException(command);
			}

			if (amount != 0)
				ShiftSelection(amount);
		}

		public string GetSelectedItem()
		{
			// Returns null for an empty list or no selection, which the controller treats as
			// nothing to complete.
			if (listBox.Items.Count == 0 || listBox.SelectedIndex < 0)
				return null;

			ListBoxWithImagesItem item = (ListBoxWithImagesItem)listBox.SelectedItem;
			return item.Text;
		}

		public IEnumerable<string> GetItems()
		{
			// Deferred query, so it reflects the list's items at the time it is enumerated.
			return listBox.Items.Cast<ListBoxWithImagesItem>().Select(x => x.Text);
		}

		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			if (IsMouseWithinPopupBounds(e))
			{
				// The press is handled here and not passed to the ListBox, so selection and the
				// double-click check come only from this code.
				SelectItemUnderMouseCursor();
				TrySimulateDoubleClick();
				e.Handled = true;
			}

			base.OnPreviewMouseDown(e);
		}

		protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
		{
			// Prevent code editor from losing focus.
			if (IsMouseWithinPopupBounds(e))
				e.Handled = true;

			base.OnPreviewMouseUp(e);
		}

		#region Documentation popup

		void OnListBoxSelectionChanged()
		{
			// Any visible documentation closes at once; the timer is created on the first
			// selection change and reused afterwards.
			CloseDocumentationPopup();
			if (documentationPopupDelayTimer == null)
			{
				documentationPopupDelayTimer = new DispatcherTimer
				{
					Interval = TimeSpan.FromMilliseconds(500),
				};

				documentationPopupDelayTimer.Tick += (o, e) =>
				{
					documentationPopupDelayTimer.Stop();

					// This can happen if the control is hidden during the delay.
					if (PresentationSource.FromVisual(listBox) == null)
						return;

					DisplayDocumentationPopup();
				};
			}

			// Restart timer each time the event is being fired to prevent the popup from being displayed
			// when the user is scrolling through the items.
			documentationPopupDelayTimer.Start();
		}

		void CloseDocumentationPopup()
		{
			if (documentationPopup != null && documentationPopup.Visible != false)
				documentationPopup.Close();
		}

		void DisplayDocumentationPopup()
		{
			// The documentation popup reuses ParameterInfoToolTip with a do-nothing symbol-change
			// callback, since only one symbol is ever shown.
			if (documentationPopup == null)
			{
				var config = new ParameterInfoToolTipConfiguration(listBox, i => { });

				documentationPopup = new ParameterInfoToolTip(config);
			}

			CloseDocumentationPopup();

			int selectedIndex = listBox.SelectedIndex;
			// A cleared selection shows nothing, and any earlier popup has already been closed
			// above.
			if (selectedIndex == -1)
				return;

			// Reading Value evaluates the item's lazy documentation only when it is about to be
			// displayed.
			SymbolDocumentation documentation =
				((ListBoxWithImagesItem)listBox.SelectedItem).Documentation.Value;

			var symbol = new ParameterInfoSymbol(documentation.Definition, documentation.Summary, null, 0, 1);

			var itemContainer = (ListBoxItem)listBox.ItemContainerGenerator.ContainerFromItem(listBox.SelectedItem);
			// The item's top-left corner is mapped through screen coordinates into list
			// coordinates. The popup then opens at the list's right edge, level with the item: an
			// item at y 40 in a 180-wide list gives (180, 40).
			Point screenPoint = itemContainer.PointToScreen(new Point(0, 0));
			Point basePoint = listBox.PointFromScreen(screenPoint);

			var viewPoint = new Point(listBox.ActualWidth, basePoint.Y);
			documentationPopup.ShowPopup(symbol, viewPoint);
		}

		#endregion

		void SetPopupMaxHeight()
		{
			// Ten item heights plus 5: an "M" height of 16 gives items of 23 and a maximum of 235.
			MaxHeight = (10 * GetListBoxItemHeight()) + 5;
		}

		bool IsMouseWithinPopupBounds(MouseButtonEventArgs e)
		{
			return new Rect(0, 0, listBox.ActualWidth, listBox.ActualHeight).Contains(e.GetPosition(listBox));
		}

		double GetListBoxItemHeight()
		{
			return listBox.MeasureString("M").Height + 7;
		}

		ListBoxWithImagesItem CreateListBoxItem(Symbol symbol, int index)
		{
			// The icon is picked from the configured image list by the index the configuration's
			// function returns for the symbol's kind.
			return new ListBoxWithImagesItem(
				symbol.Name,
				configuration.ImageList[configuration.GetImageListIndexFunc(symbol.Kind)],
				index == 0 ? itemFocusRectBrush : Brushes.Transparent,
				symbol.Documentation);
		}

		/// <summary>
		/// The first press only starts the stopwatch. Each later press is compared with the system
		/// double-click time and restarts it. With a 500 ms setting, presses at 0 and 300 ms send
		/// Return, the key the controller's PreviewKeyDown uses to accept the selection.
		/// </summary>
		void TrySimulateDoubleClick()
		{
			if (!doubleClickStopwatch.IsRunning)
			{
				doubleClickStopwatch.Start();
				return;
			}

			uint doubleClickTime = GetDoubleClickTime();
			if (doubleClickStopwatch.ElapsedMilliseconds <= doubleClickTime)
				KeyboardUtility.SendKey(Key.Return);

			doubleClickStopwatch.Restart();
		}

		void SelectItemUnderMouseCursor()
		{
			Point position = Mouse.GetPosition(listBox);
			// Hit-tests the element under the mouse and walks up to its ListBoxItem; a press that
			// hits no item leaves the selection unchanged.
			var listBoxItem = FindParent<ListBoxItem>(
				listBox.InputHitTest(position) as DependencyObject);
			if (listBoxItem == null)
				return;

			int index = listBox.ItemContainerGenerator.IndexFromContainer(listBoxItem);
			listBox.SelectedIndex = index;
		}

		/// <summary>
		/// Walks visual parents upward and returns the first of type T, testing from the child's
		/// grandparent on; a null child or no match gives null.
		/// </summary>
		T FindParent<T>(DependencyObject child) where T : DependencyObject
		{
			if (child == null)
				return null;

			var parent = VisualTreeHelper.GetParent(child);

			while (parent != null)
			{
				parent = VisualTreeHelper.GetParent(parent);
				if (parent is T)
					return (T)parent;
			}

			return null;
		}

		void SetSizeToContent()
		{
			// Example: with zero padding and a widest text of 120, GetPreferredWidth gives 140,
			// and a 17-pixel scroll bar makes the popup 172 wide.
			double width = listBox.GetPreferredWidth();

			// There will be a scroll bar if there are enough items. If so, we need to add some space for it.
			double totalWidth = width + SystemParameters.VerticalScrollBarWidth + 15;
			Width = totalWidth;
		}

		/// <summary>
		/// An empty list does nothing, and with no selection any command selects the first item.
		/// Otherwise the index is clamped: with 25 items, PageDown from 20 gives 30, clamped to 24.
		/// </summary>
		void ShiftSelection(int amount)
		{
			if (listBox.Items.Count == 0)
				return;

			if (listBox.SelectedIndex < 0)
			{
				listBox.SelectedIndex = 0;
			}
			else
			{
				int newIndex = listBox.SelectedIndex + amount;
				newIndex = MathUtilities.Clamp(newIndex, 0, listBox.Items.Count - 1);
				listBox.SelectedIndex = newIndex;
			}
		}

		void UpdatePositionWhenOpen()
		{
			if (updatePositionMethodInfo == null)
				updatePositionMethodInfo = typeof(Popup).GetMethod("UpdatePosition", BindingFlags.Instance | BindingFlags.NonPublic);

			updatePositionMethodInfo.Invoke(this, null);
		}

		/// <summary>
		/// GetDoubleClickTime from user32 returns the system double-click interval in milliseconds.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern uint GetDoubleClickTime();

		/// <summary>
		/// Row model bound by the item template. Only FocusRectBrush raises PropertyChanged, so
		/// that the first row's highlight updates when the selection changes.
		/// </summary>
		public class ListBoxWithImagesItem : INotifyPropertyChanged
		{
			Brush focusRectBrush;

			public ListBoxWithImagesItem(string text, ImageSource image, Brush focusRectBrush, Lazy<SymbolDocumentation> documentation)
			{
				Text = text;
				Image = image;
				FocusRectBrush = focusRectBrush;
				Documentation = documentation;
			}

			public event PropertyChangedEventHandler PropertyChanged;

			public string Text { get; set; }

			public ImageSource Image { get; set; }

			public Lazy<SymbolDocumentation> Documentation { get; set; }

			public Brush FocusRectBrush
			{
				get
				{
					return focusRectBrush;
				}

				set
				{
					if (focusRectBrush == value)
						return;

					focusRectBrush = value;

					if (PropertyChanged != null)
						PropertyChanged(this, new PropertyChangedEventArgs(nameof(FocusRectBrush)));
				}
			}

			public override string ToString()
			{
				return Text;
			}
		}

		/// <summary>
		/// SelectedIndex is hidden, not overridden, so its scroll and brush updates run only when
		/// it is set through a ListBoxWithImages reference, as the popup's listBox field does.
		/// </summary>
		internal class ListBoxWithImages : ListBox
		{
			public new int SelectedIndex
			{
				get => base.SelectedIndex;
				set
				{
					base.SelectedIndex = value;
					if (value >= 0)
						ScrollIntoView(Items[value]);

					// The first row is highlighted only while the index is negative, so the
					// highlight and a real selection never show together.
					if (Items.Count > 0)
					{
						((ListBoxWithImagesItem)Items[0]).FocusRectBrush = value < 0
							? CodeCompletionPopup.itemFocusRectBrush
							: Brushes.Transparent;
					}
				}
			}

			public double GetPreferredWidth()
			{
				double width = 0;
				foreach (ListBoxWithImagesItem item in Items)
				{
					Size size = MeasureString(item.Text);
					width = Math.Max(width, size.Width);
				}

				// Widest measured text plus the horizontal padding plus 20.
				return width + Padding.Left + Padding.Right + 20;
			}

			/// <summary>
			/// Uses the list's own font settings and current DPI scale, so widths and heights match
			/// what the list renders.
			/// </summary>
			public Size MeasureString(string s)
			{
				var formattedText = new FormattedText(
					s,
					CultureInfo.CurrentCulture,
					CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight,
					new Typeface(FontFamily, FontStyle, FontWeight, FontStretch),
					FontSize,
					Brushes.White,
					VisualTreeHelper.GetDpi(this).PixelsPerDip);
				return new Size(formattedText.Width, formattedText.Height);
			}
		}
	}
}

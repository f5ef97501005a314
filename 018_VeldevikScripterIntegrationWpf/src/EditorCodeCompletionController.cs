/*
 * Connects the editor control's completion widgets to an evaluation expression text box. The two
 * factory overrides wrap a CodeCompletionBox or CodeCompletionHint owned by ExpressionTextBox in
 * adapters for ICodeCompletionPopup and IParameterInfoToolTip. The popup adapter builds a
 * ListMembers provider from symbols whose descriptions are computed only when read. It converts
 * the configured WPF images to GDI images once and moves the selection by clamped steps. The box
 * subclass handles presses inside its list itself, selecting the clicked row and sending Return on
 * a second press within the system double-click time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Veldevik.Common;
using Veldevik.Common.Wpf;
using Veldevik.Editor.Wpf;
using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Debugger.ExpressionEvaluation.CodeCompletion;
using Veldevik.Scripter.Debugger.UI.Wpf.Evaluation.CodeCompletion;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using WpfMouseEventArgs = System.Windows.Input.MouseButtonEventArgs;

namespace Veldevik.Scripter.Integration.Wpf
{
	/// <summary>
	/// Provider the debugger's code completion via Veldevik.Editor control.
	/// Supports the ICodeCompletionPopup and IParameterInfoToolTip by implementing CodeCompletionPopup and ParameterInfoToolTip over CodeCompletionBox and CodeCompletionHint.
	/// </summary>
	public class EditorCodeCompletionController : EvaluationCodeCompletionController
	{
		public EditorCodeCompletionController(ISite site, IScriptDebuggerBase debugger, TextBox expressionTextBox)
			: base(site, debugger, expressionTextBox)
		{
		}

		/// <summary>
		/// Builds the completion popup over a new box owned by the expression text box, keeping the
		/// given configuration for image indexes and image lists.
		/// </summary>
		protected override ICodeCompletionPopup CreateCodeCompletionPopup(CodeCompletionPopupConfiguration configuration)
		{
			return new CodeCompletionPopup(new CodeCompletionBox(ExpressionTextBox), configuration);
		}

		/// <summary>
		/// Builds the parameter info tooltip over a new hint owned by the same expression text box.
		/// </summary>
		protected override IParameterInfoToolTip CreateParameterInfoToolTip(ParameterInfoToolTipConfiguration configuration)
		{
			return new ParameterInfoToolTip(new CodeCompletionHint(ExpressionTextBox), configuration);
		}

		/// <summary>
		/// Returns null only when both strings are null or empty; a null string2 returns string1
		/// unchanged. For example, ("int F()", "Adds\r\nvalues", true) gives "int F()", the break
		/// tag, "Adds", the break tag, "values": in HTML mode every CRLF in string2 is also
		/// replaced by the break tag.
		/// </summary>
		private static string ConcatStringsWithLineBreak(string string1, string string2, bool useHtmlFormatting)
		{
			if (string.IsNullOrEmpty(string1) && string.IsNullOrEmpty(string2))
				return null;

			string nLineString2 = null;

			if (string2 != null)
			{
				nLineString2 = useHtmlFormatting ? SyntaxConsts.DefaultBrTag + string2.Replace("\r\n", SyntaxConsts.DefaultBrTag) : "\r\n" + string2;
			}

			if (!string.IsNullOrEmpty(nLineString2))
				return string1 + nLineString2;

			return string1;
		}

		public class CodeCompletionHint : Veldevik.Editor.Wpf.CodeCompletionHint
		{
			public CodeCompletionHint(System.Windows.Controls.Control owner)
				: base(owner)
			{
			}
		}

		public class CodeCompletionBox : Veldevik.Editor.Wpf.CodeCompletionBox
		{
			/// <summary>
			/// Native call that returns the system double-click interval in milliseconds, used as
			/// the limit between two presses.
			/// </summary>
			[DllImport("user32.dll")]
			static extern uint GetDoubleClickTime();

			/// <summary>
			/// Not running until the first press inside the list, then measures the time since the
			/// previous press.
			/// </summary>
			private Stopwatch doubleClickStopwatch = new Stopwatch();

			public CodeCompletionBox(Control owner) : base(owner)
			{
			}

			public new CodeCompletionList List { get { return base.List; } }

			/// <summary>
			/// Presses inside the list's bounds select the row under the cursor and are marked
			/// handled before the base handler runs.
			/// </summary>
			protected override void OnPreviewMouseDown(WpfMouseEventArgs e)
			{
				if (IsMouseWithinPopupBounds(e))
				{
					SelectItemUnderMouseCursor();
					TrySimulateDoubleClick();

					e.Handled = true;
				}
				base.OnPreviewMouseDown(e);
			}

			/// <summary>
			/// Releases inside the list are marked handled as well, so a press and its release are
			/// treated alike.
			/// </summary>
			protected override void OnPreviewMouseUp(WpfMouseEventArgs e)
			{
				if (IsMouseWithinPopupBounds(e))
				{
					e.Handled = true;
				}
				base.OnPreviewMouseUp(e);
			}

			/// <summary>
			/// The first press only starts the timer. Each later press sends Return if it came
			/// within the double-click time, then restarts the timer from this press. With a 500 ms
			/// setting, presses at 0 and 300 ms send Return; a third press at 1000 ms is 700 ms
			/// after the previous one and sends nothing.
			/// </summary>
			private void TrySimulateDoubleClick()
			{
				if (!doubleClickStopwatch.IsRunning)
				{
					doubleClickStopwatch.Start();
					return;
				}

				if (doubleClickStopwatch.ElapsedMilliseconds <= GetDoubleClickTime())
				{
					KeyboardUtility.SendKey(System.Windows.Input.Key.Return);
				}

				doubleClickStopwatch.Restart();
			}

			/// <summary>
			/// The hit test returns the innermost element under the cursor, such as text inside a
			/// row. The walk up to its ListBoxItem container lets the generator map that row to an
			/// index. Clicks on no row leave the selection unchanged.
			/// </summary>
			private void SelectItemUnderMouseCursor()
			{
				CodeCompletionListBox listBox = List.ListBox;

				var mousePosition = Mouse.GetPosition(listBox);

				var hitTest = listBox.InputHitTest(mousePosition) as DependencyObject;

				var listBoxItem = FindParent<ListBoxItem>(hitTest);

				if (listBoxItem == null)
					return;

				int listBoxItemIndex = listBox.ItemContainerGenerator.IndexFromContainer(listBoxItem);

				listBox.SelectedIndex = listBoxItemIndex;
			}

			/// <summary>
			/// Starts at the parent, so the child itself is never returned. Content elements that
			/// are not visuals, such as text runs, are not in the visual tree, so their logical
			/// Parent is followed instead.
			/// </summary>
			private T FindParent<T>(DependencyObject child) where T : DependencyObject
			{
				if (child == null)
					return null;

				Func<DependencyObject, DependencyObject> parentFinder = o =>
				{
					if ((o is Visual) || !(o is FrameworkContentElement))
					{
						return VisualTreeHelper.GetParent(o);
					}

					return ((FrameworkContentElement) o).Parent;
				};

				DependencyObject parent = parentFinder(child);

				//check if the parent matches the type we're looking for
				while (parent != null)
				{
					if (parent is T)
						return (T) parent;
					parent = parentFinder(parent);
				}

				return null;
			}

			private bool IsMouseWithinPopupBounds(WpfMouseEventArgs e)
			{
				CodeCompletionListBox codeCompletionListBox = List.ListBox;

				//This is the way to verify whether the click was on CodeCompletionButton. We should not try to hit test on its childs, hovewer. 
				var codeCompletionBoxRectangle = new Rect(0, 0, codeCompletionListBox.ActualWidth, codeCompletionListBox.ActualHeight);

				return codeCompletionBoxRectangle.Contains(e.GetPosition(codeCompletionListBox));
			}
		}

		public class ParameterInfoToolTip: IParameterInfoToolTip
		{
			private ParameterInfoToolTipConfiguration configuration;

			private CodeCompletionHint hint;

			public ParameterInfoToolTip(CodeCompletionHint hint, ParameterInfoToolTipConfiguration configuration)
			{
				this.hint = hint;
				this.configuration = configuration;
			}

			public bool Visible => hint.IsVisible;

			public void Close()
			{
				hint.Close(false);
			}

			/// <summary>
			/// Uses the rendered size of the hint's content, which is cast to Control.
			/// </summary>
			public Size GetPreferredSize()
			{
				var content = (Control) hint.Content;

				return new Size(content.ActualWidth, content.ActualHeight);
			}

			/// <summary>
			/// The position is relative to the configured owner control and is converted to screen
			/// coordinates before the hint pops up. The selected index is set to the current
			/// overload, the one that MakeProvider fills in.
			/// </summary>
			public void ShowPopup(ParameterInfoSymbol data, Point position)
			{
				Veldevik.Syntax.CodeCompletion.ParameterInfo provider = MakeProvider(data);

				hint.Provider = provider;
				hint.SelectedIndex = data.CurrentSymbolIndex;

				Point positionOnScreen = configuration.OwnerControl.PointToScreen(position);

				hint.PopupAt(positionOnScreen);
			}

			/// <summary>
			/// Adds one entry per overload, but only the current one carries a name and
			/// description; the others are empty so the count and the selected index still line up.
			/// With SymbolsCount 3 and CurrentSymbolIndex 1, the entries are empty, filled, empty.
			/// </summary>
			private Veldevik.Syntax.CodeCompletion.ParameterInfo MakeProvider(ParameterInfoSymbol data)
			{
				var result = new Veldevik.Syntax.CodeCompletion.ParameterInfo();

				//`() => new ListMember() {Name = null}` in .Net 2.0 CLR is not cached for subsequent calls, and thus produces redundant objects
				Func<ListMember> placeholderFactory = () => new ListMember();

				for (int symbolIndex = 0; symbolIndex < data.SymbolsCount; symbolIndex++)
				{
					ListMember listMember;

					if (symbolIndex == data.CurrentSymbolIndex)
					{
						listMember = MakeListMember(data);
					}
					else
					{
						listMember = placeholderFactory();
					}

					result.Add(listMember);
				}

				return result;
			}

			private ListMember MakeListMember(ParameterInfoSymbol data)
			{
				return new ListMember()
				{
					Name = data.DisplayText,
					Description = MakeDescription(data)
				};
			}

			private string MakeDescription(ParameterInfoSymbol data)
			{
				return EditorCodeCompletionController.ConcatStringsWithLineBreak(data.SymbolDescription, data.ParameterDescription, true);
			}
		}

		public class CodeCompletionPopup : ICodeCompletionPopup
		{
			private CodeCompletionBox box;

			private CodeCompletionPopupConfiguration configuration;

			private System.Windows.Forms.ImageList imageList;
			private AlphaImageList alphaImageList;

			/// <summary>
			/// Border shown around the first row only while nothing is selected.
			/// </summary>
			private readonly Brush firstItemBorderBrush = new SolidColorBrush(Color.FromRgb(0xE5, 0xC3, 0x65));

			public CodeCompletionPopup(CodeCompletionBox box, CodeCompletionPopupConfiguration configuration)
			{
				this.box = box;
				this.configuration = configuration;

				// Keeps the first row's border in step with every selection change.
				box.List.ListBox.SelectionChanged += (o, e) => UpdateFirstItemBorderBrush();
			}

			public bool Visible => box.IsVisible;

			/// <summary>
			/// Page moves shift by EditConsts.MaxDropDownCount rows; any other command value
			/// throws.
			/// </summary>
			public void ChangeSelection(ChangePopupSelectionCommand command)
			{
				int shiftAmount = 0;
				switch (command)
				{
					case ChangePopupSelectionCommand.Up:
						shiftAmount = -1;
						break;

					case ChangePopupSelectionCommand.Down:
						shiftAmount = +1;
						break;

					case ChangePopupSelectionCommand.PageUp:
						shiftAmount = -EditConsts.MaxDropDownCount;
						break;

					case ChangePopupSelectionCommand.PageDown:
						shiftAmount = +EditConsts.MaxDropDownCount;
						break;

					default:
						throw Check.GetEnumValueNotSupportedException(command);
				}

				if (shiftAmount != 0)
				{
					ShiftSelection(shiftAmount);
				}
			}

			public void Close()
			{
				box.Close(false);
			}

			/// <summary>
			/// Reads names from the current provider, or yields nothing before SetItems has
			/// assigned one.
			/// </summary>
			public IEnumerable<string> GetItems()
			{
				ICodeCompletionProvider provider = box.Provider;

				if (provider == null)
					return Enumerable.Empty<string>();

				return provider.Cast<ListMember>().Select(x => x.Name);
			}

			/// <summary>
			/// Returns null when the list is empty or no row is selected.
			/// </summary>
			public string GetSelectedItem()
			{
				var list = box.List;
				int selectedIndex = list.SelectedIndex;

				if (list.ListBox.Items.Count == 0 || selectedIndex < 0)
					return null;

				return list.ListBox.Items[selectedIndex].ToString();
			}

			/// <summary>
			/// Builds a new provider on each call. Each symbol's documentation is read only when
			/// its description is requested, and the HTML flag is taken from the provider at that
			/// time. The alpha image list is used when configured; otherwise the plain image list
			/// is used.
			/// </summary>
			public void SetItems(IEnumerable<Symbol> items)
			{
				var provider =  new ListMembers();
				provider.ShowDescriptions = true;

				foreach (Symbol symbol in items)
				{
					//Lazily get doc for current symbol only
					var listMember = new LazyDescriptionListMember(
						descriptionFactory: () =>
						{
							SymbolDocumentation documentation = symbol.Documentation.Value;

							if (documentation == null)
								return null;

							return this.GetDescriptionText(documentation, provider.UseHtmlFormatting);
						})
					{
						Name = symbol.Name,
						ImageIndex = configuration.GetImageListIndexFunc(symbol.Kind)
					};

					provider.AddListMember(listMember);
				}

				provider.Images = GetAlphaImageList();

				if (provider.Images == null)
				{
					provider.Images = GetImageList();
				}

				box.Provider = provider;

				UpdateFirstItemBorderBrush();
			}

			public void Show(Control ownerControl, Point position)
			{
				//Convert from page coordinates to absolute
				Point positionOnScreen = ownerControl.PointToScreen(position);

				box.PopupAt(positionOnScreen);
			}

			/// <summary>
			/// Built once on first use and cached, so later changes to the configured images are
			/// not picked up. Returns null when the configuration has no image list.
			/// </summary>
			private System.Windows.Forms.ImageList GetImageList()
			{
				if (imageList == null && configuration.ImageList != null)
				{
					imageList = new System.Windows.Forms.ImageList();

					foreach (ImageSource imageSource in configuration.ImageList)
					{
						imageList.Images.Add(WpfImageToGdi(imageSource));
					}
				}

				return imageList;
			}

			private AlphaImageList GetAlphaImageList()
			{
				if (alphaImageList == null && configuration.AlphaImageList != null)
				{
					IList<System.Drawing.Image> imageList = new List<System.Drawing.Image>();
					foreach (ImageSource imageSource in configuration.AlphaImageList)
					{
						imageList.Add(WpfImageToGdi(imageSource));
					}

					alphaImageList = new AlphaImageList(imageList);
				}

				return alphaImageList;
			}

			/// <summary>
			/// Nothing happens on an empty list. Otherwise the first row gets the highlight border
			/// when SelectedIndex is -1, and a transparent border when a row is selected.
			/// </summary>
			private void UpdateFirstItemBorderBrush()
			{
				CodeCompletionListBox listBox = box.List.ListBox;
				ItemCollection items = listBox.Items;

				if (items.Count > 0)
				{
					var first = (CodeCompletionListItem) items[0];

					if (listBox.SelectedIndex == -1)
					{
						first.ItemBorderBrush = firstItemBorderBrush;
					}
					else
					{
						first.ItemBorderBrush = Brushes.Transparent;
					}
				}
			}

			/// <summary>
			/// Encodes the image as PNG into a memory stream and rewinds it so GDI+ can decode from
			/// the start. The stream is left open, as Image.FromStream needs it for the lifetime of
			/// the image.
			/// </summary>
			private System.Drawing.Image WpfImageToGdi(ImageSource image)
			{
				var stream = new MemoryStream();
				var encoder = new PngBitmapEncoder();
				encoder.Frames.Add(BitmapFrame.Create(image as BitmapSource));
				encoder.Save(stream);
				stream.Flush();
				stream.Position = 0;

				// ReSharper disable once AssignNullToNotNullAttribute
				return System.Drawing.Image.FromStream(stream);
			}

			/// <summary>
			/// Each read of Description calls the factory again, and values assigned to Description
			/// are discarded.
			/// </summary>
			private class LazyDescriptionListMember : ListMember
			{
				public LazyDescriptionListMember(Func<string> descriptionFactory)
				{
					// ReSharper disable once VirtualMemberCallInConstructor
					this.DescriptionFactory = descriptionFactory;
				}

				public Func<string> DescriptionFactory { get; private set; }

				public override string Description
				{
					get
					{
						return this.DescriptionFactory();
					}

					set
					{
						//Do nothing
					}
				}
			}

			private string GetDescriptionText(SymbolDocumentation documentation, bool useHtmlFormatting)
			{
				return EditorCodeCompletionController.ConcatStringsWithLineBreak(documentation.Definition, documentation.Summary, useHtmlFormatting);
			}

			/// <summary>
			/// Does nothing on an empty list. With no selection, any move selects the first row.
			/// Otherwise the result is clamped to the valid range: Down from the last of 5 rows
			/// gives 4 + 1 = 5, clamped to 4.
			/// </summary>
			private void ShiftSelection(int amount)
			{
				var list = box.List;

				if (list.ListBox.Items.Count == 0)
					return;

				if (list.SelectedIndex < 0)
				{
					list.SelectedIndex = 0;
					return;
				}

				int newSelectedIndex = MathUtilities.Clamp(list.SelectedIndex + amount, 0, list.ListBox.Items.Count - 1);

				list.SelectedIndex = newSelectedIndex;
			}
		}
	}
}

/*
 * Adapts the editor's completion components to the debugger's expression box. The controller's
 * factory overrides wrap the expression TextBox in a CodeCompletionBox or a CodeCompletionHint,
 * then hand that to CodeCompletionPopup or ParameterInfoToolTip, which implement the debugger's
 * popup and tooltip interfaces. The popup builds a provider whose item descriptions are computed
 * only when read. Keyboard selection moves are clamped to the list. A flag set around the base
 * double-click handler lets the popup's close step complete the expression through the controller.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Veldevik.Common;
using Veldevik.Editor;
using Veldevik.Editor.CodeCompletion;
using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Debugger.ExpressionEvaluation.CodeCompletion;
using Veldevik.Scripter.Debugger.UI.Evaluation.CodeCompletion;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Scripter.Integration
{
	/// <summary>Implements code completion features based on new editor.</summary>
	public class EditorCodeCompletionController : EvaluationCodeCompletionController
	{
		public EditorCodeCompletionController(ISite site, IScriptDebuggerBase debugger, TextBox expressionTextBox) : base(site, debugger, expressionTextBox)
		{
		}

		protected override ICodeCompletionPopup CreateCodeCompletionPopup(CodeCompletionPopupConfiguration configuration)
		{
			return new CodeCompletionPopup(new CodeCompletionBox(this.ExpressionTextBox, this), configuration);
		}

		protected override IParameterInfoToolTip CreateParameterInfoToolTip(ParameterInfoToolTipConfiguration configuration)
		{
			return new ParameterInfoToolTip(new CodeCompletionHint(this.ExpressionTextBox), configuration);
		}

		/// <summary>
		/// Returns null only when both strings are null or empty; otherwise it returns string1
		/// followed by a line break and string2. Any non-null string2 adds the break, even an empty
		/// one. With HTML formatting the break is SyntaxConsts.DefaultBrTag, and every CRLF inside
		/// string2 is also replaced by it. For example, "int F()" and "Sums.\r\nFast." give "int
		/// F()" + br + "Sums." + br + "Fast.".
		/// </summary>
		private static string ConcatStringsWithLineBreak(string string1, string string2, bool useHtmlFormatting)
		{
			if (string.IsNullOrEmpty(string1) && string.IsNullOrEmpty(string2)) {
				return null;
			}
			string string3 = null;
			if (string2 != null) {
				string3 = (useHtmlFormatting ? (SyntaxConsts.DefaultBrTag + string2.Replace("\r\n", SyntaxConsts.DefaultBrTag)) : ("\r\n" + string2));
			}
			if (!string.IsNullOrEmpty(string3)) {
				return string1 + string3;
			}
			return string1;
		}

		/// <summary>Use this class to adopt a component to EditorCodeCompletionController inside  OnInitialize.</summary> 
		public class CodeCompletionHint : Veldevik.Editor.CodeCompletion.CodeCompletionHint
		{
			public CodeCompletionHint(Control owner) : base(owner)
			{
			}

			/// <summary>
			/// Exposes the protected base Hint so ParameterInfoToolTip can read HintSize and set
			/// SelectedIndex.
			/// </summary>
			public new Veldevik.Editor.CodeCompletion.CompletionHint Hint
			{
				get { return base.Hint; }
			}
		}

		/// <summary>Use this class to adopt a component to EditorCodeCompletionController inside  OnInitialize.</summary> 
		public class CodeCompletionBox : Veldevik.Editor.CodeCompletion.CodeCompletionBox
		{
			private readonly EditorCodeCompletionController controller;
			private bool processingDoubleClick;

			public CodeCompletionBox(Control owner, EditorCodeCompletionController controller) : base(owner)
			{
				this.controller = controller;
			}

			/// <summary>
			/// Exposes the protected base ListBox so CodeCompletionPopup can read and move the
			/// selection.
			/// </summary>
			public new Veldevik.Editor.CodeCompletion.ICompletionListBox ListBox
			{
				get { return base.ListBox; }
			}

			/// <summary>Creates an instance of the completion list box.</summary>
			/// <returns>New instance of the list box.</returns>
			protected override Veldevik.Editor.CodeCompletion.ICompletionListBox CreateCodeCompletionListBox()
			{
				return new CodeCompletionListBox();
			}

			/// <summary>Called when user double-clicked on the list box to select item.</summary>
			/// <param name="sender">Event sender.</param>
			/// <param name="e">Event arguments.</param>
			protected override void DoDoubleClick(object sender, EventArgs e)
			{
				// The flag is true only while the base handler runs, so OnClosePopup can tell a
				// close caused by a double-click from any other close.
				processingDoubleClick = true;
				base.DoDoubleClick(sender, e);
				processingDoubleClick = false;
			}

			protected override void OnClosePopup(ClosingEventArgs args)
			{
				// Editor does not call OnCodeComplete on double click event
				base.OnClosePopup(args);
				if (processingDoubleClick) {
					// Runs after the base close has finished, and completes with the text carried
					// by the closing arguments.
					controller.CompleteExpression(args.InsertText);
				}
			}

			/// <summary>Returns true if popup form must be closed when it lost focus.</summary>
			protected override bool NeedCloseOnLostFocus()
			{
				// Keeps the popup open while focus stays in the textbox, which the
				// DoNotFocusPopupControl setting arranges.
				return false;
			}

			/// <summary>This class is needed to ensure that dotted rectangle is draw when popup is shown for the first time.</summary>
			public class CodeCompletionListBox : Veldevik.Editor.CodeCompletion.CompletionListBox
			{
				protected override void DrawItemFocusRectangle(DrawItemEventArgs e, bool focused)
				{
					// While nothing is selected, item 0 still gets the dotted outline. The height
					// is reduced by one because DrawRectangle paints one pixel beyond the given
					// height, which would otherwise spill past the item's bounds.
					if (IsFirstItemAndNoSelection(e)) {
						Rectangle rectangle = e.Bounds;
						rectangle.Height--;
						e.Graphics.DrawRectangle(focusPen, rectangle);
					} else {
						base.DrawItemFocusRectangle(e, focused);
					}
				}

				protected override void Dispose(bool disposing)
				{
					base.Dispose(disposing);
					if (disposing) {
						// The list box owns the pen, so it is released only on the disposing path.
						Utilities.Dispose(ref focusPen);
					}
				}

				private bool IsFirstItemAndNoSelection(DrawItemEventArgs e)
				{
					return this.SelectedIndex == -1 && e.Index == 0;
				}

				/// <summary>
				/// A single dotted pen is shared by every item paint.
				/// </summary>
				private Pen focusPen = new Pen(SystemColors.ControlText, 1) {
					DashStyle = System.Drawing.Drawing2D.DashStyle.Dot
				};
			}
		}

		/// <summary>Implements <see cref="IParameterInfoToolTip"/> using Editor components.</summary>
		public class ParameterInfoToolTip : IParameterInfoToolTip
		{
			public ParameterInfoToolTip(CodeCompletionHint hint, ParameterInfoToolTipConfiguration configuration)
			{
				this.hint = hint;
				this.configuration = configuration;
				hint.DoNotFocusPopupControl = true; // Editor will not accept input, so give focus away
			}

			public bool Visible
			{
				get
				{
					return hint.IsVisible;
				}
			}

			public void Close()
			{
				hint.Close(false);
			}

			public System.Drawing.Size GetPreferredSize()
			{
				return this.hint.Hint.HintSize;
			}

			public void ShowPopup(ParameterInfoSymbol data, System.Drawing.Point position)
			{
				// The hint's current index is set from the same CurrentSymbolIndex that
				// MakeProvider filled.
				ParameterInfo provider = MakeProvider(data);
				hint.Provider = provider;
				hint.Hint.SelectedIndex = data.CurrentSymbolIndex;
				// The position is relative to configuration.OwnerControl and is converted to
				// screen coordinates for PopupAt.
				Point positionOnScreen = configuration.OwnerControl.PointToScreen(position);
				hint.PopupAt(positionOnScreen);
			}

			private ParameterInfo MakeProvider(ParameterInfoSymbol data)
			{
				// The provider gets SymbolsCount entries so the hint's count and index line up,
				// but only the current overload gets a name and description. For example, 3
				// overloads with current index 1 give [empty, filled, empty].
				ParameterInfo res = new ParameterInfo();
				Func<ListMember> MakeNormalMember = () => new ListMember();
				for (int i = 0; i < data.SymbolsCount; i++) {
					ListMember member;
					if (i == data.CurrentSymbolIndex)
						member = MakeListMember(data);
					else
						member = MakeNormalMember();
					res.Add(member);
				}
				return res;
			}

			private ListMember MakeListMember(ParameterInfoSymbol data)
			{
				return new ListMember() {
					Name = data.DisplayText,
					Description = MakeDescription(data)
				};
			}

			private string MakeDescription(ParameterInfoSymbol data)
			{
				return ConcatStringsWithLineBreak(data.SymbolDescription, data.ParameterDescription, useHtmlFormatting: true);
			}

			private ParameterInfoToolTipConfiguration configuration;
			private CodeCompletionHint hint;
		}

		/// <summary>Implements <see cref="ICodeCompletionPopup"/> using Editor components.</summary>
		public class CodeCompletionPopup : ICodeCompletionPopup
		{
			public CodeCompletionPopup(CodeCompletionBox box, CodeCompletionPopupConfiguration configuration)
			{
				this.box = box;
				this.configuration = configuration;
				box.Images = configuration.ImageList;
				box.DoNotFocusPopupControl = true; // editor will not handle intput, so pass focus back to textbox
			}

			public bool Visible
			{
				get
				{
					return box.IsVisible;
				}
			}

			public void ChangeSelection(ChangePopupSelectionCommand command)
			{
				int amount;
				switch (command) {
					case ChangePopupSelectionCommand.Up:
						amount = -1;
						break;
					case ChangePopupSelectionCommand.Down:
						amount = 1;
						break;
					case ChangePopupSelectionCommand.PageUp:
						// A page move is MaxDropDownCount rows, and ShiftSelection clamps the
						// result into the list.
						amount = -EditConsts.MaxDropDownCount;
						break;
					case ChangePopupSelectionCommand.PageDown:
						amount = EditConsts.MaxDropDownCount;
						break;
					default:
						// An unknown command throws rather than being ignored.
						throw Check.GetEnumValueNotSupportedException(command);
				}
				if (amount != 0)
					ShiftSelection(amount);
			}

			public void Close()
			{
				box.Close(false);
			}

			public IEnumerable<string> GetItems()
			{
				ICodeCompletionProvider provider = this.box.Provider;
				if (provider == null) {
					return Enumerable.Empty<string>();
				} else {
					// Returns names in provider order; every entry must be a ListMember for the
					// cast to succeed.
					return provider.Cast<ListMember>().Select(x => x.Name);
				}
			}

			public string GetSelectedItem()
			{
				ICompletionListBox listBox = this.box.ListBox;
				// Returns null when the list is empty or nothing is selected.
				if (listBox.Items.Count == 0 || listBox.SelectedIndex < 0) {
					return null;
				} else {
					return listBox.Items[listBox.SelectedIndex].ToString();
				}
			}

			public void SetItems(IEnumerable<Symbol> items)
			{
				// Each call builds a fresh provider, which replaces the previous one in the box.
				ListMembers provider = new ListMembers() {
					ShowDescriptions = true
				};
				foreach (Symbol symbol in items) {
					// symbol.Documentation.Value is read only when a member's description is
					// requested, so undisplayed symbols cost nothing. Each iteration's closure
					// captures its own symbol.
					Func<string> descriptionFunc = () => {
						SymbolDocumentation doc = symbol.Documentation.Value;
						if (doc == null) {
							return null;
						}
						// UseHtmlFormatting is read when the description is requested, not when
						// the list is built.
						return this.GetDescriptionText(doc, provider.UseHtmlFormatting);
					};
					LazyDescriptionListMember member = new LazyDescriptionListMember(descriptionFunc) {
						Name = symbol.Name,
						ImageIndex = configuration.GetImageListIndexFunc(symbol.Kind)
					};
					provider.AddListMember(member);
				}
				box.Provider = provider;
			}

			public void Show(Control ownerControl, Point position)
			{
				Point positionOnScreen = ownerControl.PointToScreen(position);
				box.PopupAt(positionOnScreen);
			}

			private string GetDescriptionText(SymbolDocumentation documentation, bool useHtmlFormatting)
			{
				return ConcatStringsWithLineBreak(documentation.Definition, documentation.Summary, useHtmlFormatting);
			}

			private void ShiftSelection(int amount)
			{
				ICompletionListBox listBox = this.box.ListBox;
				if (listBox.Items.Count == 0)
					return;
				// With no selection, the first move selects item 0 whatever its direction.
				// Otherwise the new index is clamped; for example, 5 items at index 3 with Down
				// give 4, and PageDown also gives 4.
				if (listBox.SelectedIndex < 0) {
					listBox.SelectedIndex = 0;
				} else {
					int index = MathUtilities.Clamp(listBox.SelectedIndex + amount, 0, listBox.Items.Count - 1);
					listBox.SelectedIndex = index;
				}
			}

			private CodeCompletionBox box;
			private CodeCompletionPopupConfiguration configuration;

			private class LazyDescriptionListMember : ListMember
			{
				public LazyDescriptionListMember(Func<string> descriptionFactory)
				{
					this.DescriptionFactory = descriptionFactory;
				}

				public Func<string> DescriptionFactory { get; private set; }

				/// <summary>
				/// The factory runs on every read, with no caching. The setter discards assigned
				/// values so the computed text cannot be overwritten.
				/// </summary>
				public override string Description
				{
					get { return DescriptionFactory(); }
					set { }
				}
			}
		}
	}
}

/*
 * Shows a debugger call stack in the list view `lvCallStack`, with one row per stack frame.
 * `SetFrames` builds the rows, and the frame object is stored in each row's `Tag`.
 * `UpdateCallStack` later rebuilds the rows from those same frames when the display options or the
 * selected frame change. Assigning `Debugger` hooks its resume and stop events, which empty the
 * list. Double-clicking a row or using the context menu raises `CallStackClick` and asks the
 * debugger to switch to that frame, but only for frames whose source file exists on disk.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
	/// <summary>
	/// Interaction logic for CallStack.xaml
	/// </summary>
	public partial class CallStack : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// Bit flags for which call-stack parts are shown, so they can be combined with `|` and
		/// cleared with `&amp; ~`.
		/// </summary>
		[Flags]
		protected enum CallStackVisibility
		{
			ParameterTypes = 0x1,
			ParameterNames = 0x2,
			LineNumbers = 0x4,
		}

		/// <summary>
		/// Row model bound by the list view; `Tag` carries the `StackFrame` the row shows, and
		/// `SelectedFrame` and the copy command read the frame back from it.
		/// </summary>
		protected class ListViewItemData
		{
			public string Text { get; set; }
			public object Tag { get; set; }
			public BitmapSource Image { get; set; }
			public Brush Foreground { get; set; }
		}

		private IScriptDebuggerBase debugger = null;
		/// <summary>
		/// All three flags are on by default (0x1 | 0x2 | 0x4 = 0x7).
		/// </summary>
		protected CallStackVisibility showCallStack = CallStackVisibility.ParameterTypes | CallStackVisibility.ParameterNames | CallStackVisibility.LineNumbers;

		public CallStack()
		{
			InitializeComponent();
		}

		public event EventHandler<CallStackClickEventArgs> CallStackClick;
		public event EventHandler StackFramesChanged;

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IScriptDebuggerBase Debugger
		{
			get
			{
				return debugger;
			}
			set
			{
				// Handlers move from the old debugger to the new one, so an old debugger no longer
				// clears this list after being replaced. Assigning the same instance does nothing
				// and raises no notification.
				if (debugger != value)
				{
					if (debugger != null)
					{
						debugger.ExecutionResumed -= Debugger_ExecutionResumed;
						debugger.DebuggingStopped -= Debugger_DebuggingStopped;
					}
					debugger = value;
					if (debugger != null)
					{
						debugger.ExecutionResumed += Debugger_ExecutionResumed;
						debugger.DebuggingStopped += Debugger_DebuggingStopped;
					}
					RaisePropertyChanged(nameof(Debugger));
				}
			}
		}

		/// <summary>
		/// Null when nothing is selected or the selected row's `Tag` is not a `StackFrame`.
		/// </summary>
		public StackFrame SelectedFrame
		{
			get
			{
				object selectedItem = lvCallStack.SelectedItem;
				if (selectedItem != null && selectedItem is ListViewItemData)
				{
					object tag = ((ListViewItemData)selectedItem).Tag;
					if (tag != null && tag is StackFrame)
						return (StackFrame)tag;
				}
				return null;
			}
		}

		public void Localize()
		{
			LoadFromResource();
		}

		/// <summary>
		/// The setter only rebuilds the rows when the flag set actually changes.
		/// </summary>
		private CallStackVisibility ShowCallStack
		{
			set
			{
				if (showCallStack != value)
				{
					showCallStack = value;
					OnShowCallStackChanged();
				}
			}
		}

		/// <summary>
		/// Walks the rows top to bottom and switches to the first frame that `CanSwitchToFrame`
		/// accepts. If no frame qualifies, nothing happens.
		/// </summary>
		public virtual void TrySwitchToTopUserStackFrame()
		{
			if (Debugger == null) return;

			foreach (ListViewItemData item in lvCallStack.Items)
			{
				StackFrame frame = (StackFrame)item.Tag;
				if (CanSwitchToFrame(frame))
				{
					Debugger.SwitchToStackFrame(frame);
					break;
				}
			}
		}

		/// <summary>
		/// Null entries in `frames` are skipped. `first` stays true until the first non-null frame
		/// is added, so only that frame gets the current-instruction icon.
		/// </summary>
		public virtual void SetFrames(StackFrame[] frames)
		{
			var items = new System.Collections.ObjectModel.ObservableCollection<ListViewItemData>();
			bool first = true;
			foreach (StackFrame frame in frames)
			{
				if (frame == null)
					continue;
				ListViewItemData item = new ListViewItemData();
				item.Text = GetCallStackString(frame);
				string imageName = GetImageName(first, false);
				if (imageName != string.Empty)
					item.Image = new BitmapImage(new Uri(imageName, UriKind.Relative));
				// Frames the user cannot switch to are drawn in the system gray text color.
				item.Foreground = CanSwitchToFrame(frame) ? SystemColors.ControlTextBrush : SystemColors.GrayTextBrush;
				item.Tag = frame;
				items.Add(item);
				first = false;
			}
			lvCallStack.ItemsSource = items;

			// Raised after the new rows are bound, so handlers already see the new frames.
			if (StackFramesChanged != null)
				StackFramesChanged(this, EventArgs.Empty);
		}

		protected void OnShowCallStackChanged()
		{
			UpdateCallStack();
		}

		/// <summary>
		/// A frame qualifies only if it is user code, managed, has both a line and a file, and that
		/// file exists on disk right now. The file check runs on every call, so the answer can
		/// change between rebuilds.
		/// </summary>
		private bool CanSwitchToFrame(StackFrame frame)
		{
			if (frame.IsMyCode && frame.IsManaged)
			{
				if (frame.Line != null && frame.File != null)
					return System.IO.File.Exists(frame.File);
			}
			return false;
		}

		/// <summary>
		/// Text is the frame name without its parameter list. Parameters and the line number are
		/// added only when the frame has both a file and a line.
		/// </summary>
		private string GetCallStackString(StackFrame frame)
		{
			string callStackItemText = string.Empty;
			string text = frame.Name;

			// Cuts the name at the first '(' when a ')' follows it. For "Run(int x)", left = 3 and
			// right = 9, so the result is "Run". A name without '(' is kept whole.
			int left = frame.Name.IndexOf('(');
			int right = frame.Name.IndexOf(')');
			if (left >= 0 && left < right)
				text = frame.Name.Substring(0, left).Trim();
			string lineText = frame.Line == null ? string.Empty : frame.Line.ToString();

			callStackItemText = text;
			if (frame.File != null)
			{
				if (frame.Line != null)
				{
					IList<string> parameterNames = new List<string>();

					IScopeResolutionService scopeResolutionService = debugger?.ScopeResolutionService;
					// Passes the current name and type flags so the service can decide what to put
					// into `parameterNames`. A null debugger or service leaves the list empty, and
					// then no parentheses are added.
					if (scopeResolutionService != null)
						scopeResolutionService.GetMethodName(frame.File, new System.Drawing.Point(0, frame.Line.Value), parameterNames, (showCallStack & CallStackVisibility.ParameterNames) != 0, (showCallStack & CallStackVisibility.ParameterTypes) != 0);
					string parameters = string.Empty;

					// Joins the entries with ", ". For example, ["int a", "string b"] becomes
					// "(int a, string b)".
					foreach (string parameterName in parameterNames)
						parameters += parameters != string.Empty ? string.Format(", {0}", parameterName) : parameterName;

					if (parameters != string.Empty)
						callStackItemText += string.Format("({0})", parameters);

					if (((showCallStack & CallStackVisibility.LineNumbers) != 0) && lineText != string.Empty)
						callStackItemText += string.Format(" Line {0}", lineText);
				}
			}
			return callStackItemText;
		}

		#region ==== Events ====

		#region ==== Property Change notification ====

		public event PropertyChangedEventHandler PropertyChanged;
		protected void RaisePropertyChanged(string name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}

		#endregion

		/// <summary>
		/// Work is queued on the control's dispatcher because WPF controls may only be touched from
		/// their own thread, and debugger events can arrive on another thread.
		/// </summary>
		private void ClearCallStackList()
		{
			this.Dispatcher.BeginInvoke(new Action(
				() =>
				{
					lvCallStack.ItemsSource = null;
				}
			));
		}

		private void Debugger_ExecutionResumed(object sender, ExecutionResumedEventArgs e)
		{
			ClearCallStackList();
		}

		private void Debugger_DebuggingStopped(object sender, DebuggingStoppedEventArgs e)
		{
			// Clearing goes through the dispatcher here as well, and `ClearCallStackList` queues
			// its own dispatcher call again.
			this.Dispatcher.BeginInvoke(new Action(
				() =>
				{
					ClearCallStackList();
				}
			));
		}

		private void UpdateCallStack()
		{
			UpdateCallStack(false);
		}

		/// <summary>
		/// The first frame always gets the current-instruction icon. Any other frame gets the
		/// call-return icon only when `select` is true, and otherwise no image is set.
		/// </summary>
		private string GetImageName(bool first, bool select)
		{
			if (first)
				return string.Format("/Veldevik.Scripter.Debugger.UI.Wpf;component/Images/{0}", "CurrentInstructionPointer_16x.png");
			else if (select)
				return string.Format("/Veldevik.Scripter.Debugger.UI.Wpf;component/Images/{0}", "CallReturnInstructionPointer_16x.png");
			return string.Empty;
		}

		private void UpdateCallStack(bool onlyImages)
		{
			var items = new System.Collections.ObjectModel.ObservableCollection<ListViewItemData>();
			bool first = true;
			// Rebuilds from the frames in the rows already bound. Text, colors and icons are
			// recomputed so that changed flags or a changed selection show up in the list.
			foreach (ListViewItemData listItem in lvCallStack.Items)
			{
				StackFrame frame = (StackFrame)listItem.Tag;
				if (frame == null)
					continue;
				ListViewItemData item = new ListViewItemData();
				item.Text = GetCallStackString(frame);
				// `SelectedFrame` still reads the selection from before the rebuild, so the
				// previously selected frame gets the call-return icon.
				string imageName = GetImageName(first, frame.Equals(SelectedFrame));
				if (imageName != string.Empty)
					item.Image = new BitmapImage(new Uri(imageName, UriKind.Relative));
				item.Foreground = CanSwitchToFrame(frame) ? SystemColors.ControlTextBrush : SystemColors.GrayTextBrush;
				item.Tag = frame;
				items.Add(item);
				first = false;
			}
			lvCallStack.ItemsSource = items;
		}

		private void CallStackListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			SwitchToFrame();
		}

		/// <summary>
		/// Only raises `CallStackClick` and does not change the debugger's active frame, unlike
		/// `SwitchToFrame`.
		/// </summary>
		private void NavigateToCallstack()
		{
			StackFrame frame = SelectedFrame;
			if (frame != null && CanSwitchToFrame(frame) && CallStackClick != null)
				CallStackClick(this, new CallStackClickEventArgs { StackFrame = frame });
		}

		/// <summary>
		/// Raises `CallStackClick`, redraws the icons for the new selection, then tells the
		/// debugger to switch. Frames that fail `CanSwitchToFrame` are ignored.
		/// </summary>
		private void SwitchToFrame()
		{
			StackFrame frame = SelectedFrame;
			if (frame != null && CanSwitchToFrame(frame))
			{
				if (CallStackClick != null)
					CallStackClick(this, new CallStackClickEventArgs { StackFrame = frame });
				UpdateCallStack(true);
				if (Debugger != null)
					Debugger.SwitchToStackFrame(frame);
			}
		}

		private void CopyContextMenuItem_Click(object sender, RoutedEventArgs e)
		{
			StringBuilder textToClipboard = new StringBuilder();
			if (lvCallStack.SelectedItems.Count > 0)
			{
				for (int i = 0; i < lvCallStack.SelectedItems.Count; i++)
				{
					ListViewItemData listViewItemData = lvCallStack.SelectedItems[i] as ListViewItemData;
					if (listViewItemData  != null)
					{
						StackFrame frame = listViewItemData.Tag as StackFrame;
						if (frame != null)
						{
							if (textToClipboard.Length > 0)
								textToClipboard.AppendLine();
							// Copies the raw frame names, one per line, and not the formatted row
							// text.
							textToClipboard.Append(frame.Name);
						}
					}
				}
				Clipboard.SetText(textToClipboard.ToString());
			}
		}

		private void SwitchToFrameContextMenuItem_Click(object sender, RoutedEventArgs e)
		{
			SwitchToFrame();
		}

		private void GoToSourceCodeContextMenuItem_Click(object sender, RoutedEventArgs e)
		{
			NavigateToCallstack();
		}

		private void ShowLineNumbersMenuItem_Checked(object sender, RoutedEventArgs e)
		{
			// The result is computed from `IsChecked`, so the Checked and Unchecked handlers of
			// each item set the same value. For example, unchecking line numbers turns 0x7 into
			// 0x7 & ~0x4 = 0x3.
			ShowCallStack = miShowLineNumbers.IsChecked ? showCallStack | CallStackVisibility.LineNumbers : showCallStack & ~CallStackVisibility.LineNumbers;
		}

		private void ShowParameterNumbersMenuItem_Checked(object sender, RoutedEventArgs e)
		{
			ShowCallStack = miShowParameterNames.IsChecked ? showCallStack | CallStackVisibility.ParameterNames : showCallStack & ~CallStackVisibility.ParameterNames;
		}

		private void ShowparameterTypesMenuItem_Checked(object sender, RoutedEventArgs e)
		{
			ShowCallStack = miShowParameterTypes.IsChecked ? showCallStack | CallStackVisibility.ParameterTypes : showCallStack & ~CallStackVisibility.ParameterTypes;
		}

		private void ShowParameterTypesMenuItem_Unchecked(object sender, RoutedEventArgs e)
		{
			ShowCallStack = miShowParameterTypes.IsChecked ? showCallStack | CallStackVisibility.ParameterTypes : showCallStack & ~CallStackVisibility.ParameterTypes;
		}

		private void ShowParameterNamesMenuItem_Unchecked(object sender, RoutedEventArgs e)
		{
			ShowCallStack = miShowParameterNames.IsChecked ? showCallStack | CallStackVisibility.ParameterNames : showCallStack & ~CallStackVisibility.ParameterNames;
		}

		private void ShowLineNumbersMenuItem_Unchecked(object sender, RoutedEventArgs e)
		{
			ShowCallStack = miShowLineNumbers.IsChecked ? showCallStack | CallStackVisibility.LineNumbers : showCallStack & ~CallStackVisibility.LineNumbers;
		}

		private void CallStackListView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			bool enabled = SelectedFrame != null;
			cmiCopy.IsEnabled = enabled;
			// Copy works for any selection that has a frame, but switching and going to source
			// need exactly one selected row.
			cmiSwitchToFrame.IsEnabled = enabled && lvCallStack.SelectedItems.Count == 1;
			cmiGoToSourceCode.IsEnabled = enabled && lvCallStack.SelectedItems.Count == 1;
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			LoadFromResource();
		}

		/// <summary>
		/// Sets the column header and menu captions from shared string constants. This runs on load
		/// and again whenever `Localize` is called.
		/// </summary>
		private void LoadFromResource()
		{
			chName.Header = Veldevik.Common.StringConsts.ColumnHeaderName;
			cmiCopy.Header = Veldevik.Common.StringConsts.CopyCaption;
			cmiSwitchToFrame.Header = Veldevik.Common.StringConsts.SwitchToFrameCaption;
			cmiGoToSourceCode.Header = Veldevik.Common.StringConsts.GoToSourceCodeCaption;
			miShowParameterTypes.Header = Veldevik.Common.StringConsts.ShowParameterTypesCaption;
			miShowParameterNames.Header = Veldevik.Common.StringConsts.ShowParameterNamesCaption;
			miShowLineNumbers.Header = Veldevik.Common.StringConsts.ShowLineNumbersCaption;
		}

		#endregion
	}
}

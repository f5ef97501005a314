using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Veldevik.FormDesigner.WinForms.Toolbox
{
    /// <summary>
    /// The Windows Forms controls and components a toolbox is filled with by default, by category.
    /// </summary>
    public static class ToolboxStandardItems
    {
        public static IEnumerable<KeyValuePair<string, Type[]>> TypesByCategoryName { get; } = new[]
        {
            new KeyValuePair<string, Type[]>("Common Controls", new[]
            {
                typeof(Button), typeof(CheckBox), typeof(CheckedListBox), typeof(ComboBox), typeof(DateTimePicker),
                typeof(Label), typeof(LinkLabel), typeof(ListBox), typeof(ListView), typeof(MaskedTextBox),
                typeof(MonthCalendar), typeof(NotifyIcon), typeof(NumericUpDown), typeof(PictureBox), typeof(ProgressBar),
                typeof(RadioButton), typeof(RichTextBox), typeof(TextBox), typeof(ToolTip), typeof(TreeView),
                typeof(WebBrowser),
            }),
            new KeyValuePair<string, Type[]>("Containers", new[]
            {
                typeof(FlowLayoutPanel), typeof(GroupBox), typeof(Panel), typeof(SplitContainer), typeof(TabControl),
                typeof(TableLayoutPanel),
            }),
            new KeyValuePair<string, Type[]>("Menus & Toolbars", new[]
            {
                typeof(ContextMenuStrip), typeof(MenuStrip), typeof(StatusStrip), typeof(ToolStrip), typeof(ToolStripContainer),
            }),
            new KeyValuePair<string, Type[]>("Data", new[]
            {
                typeof(DataGridView), typeof(BindingSource), typeof(BindingNavigator),
            }),
            new KeyValuePair<string, Type[]>("Components", new[]
            {
                typeof(BackgroundWorker), typeof(ErrorProvider), typeof(HelpProvider), typeof(ImageList), typeof(Timer),
            }),
            new KeyValuePair<string, Type[]>("Dialogs", new[]
            {
                typeof(ColorDialog), typeof(FolderBrowserDialog), typeof(FontDialog), typeof(OpenFileDialog), typeof(SaveFileDialog),
            }),
        };
    }
}

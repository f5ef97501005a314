using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Veldevik.FormDesigner.Wpf.Toolbox
{
    /// <summary>
    /// The standard WPF controls; a double click (or Enter) adds the chosen one to the designer's form
    /// (<see cref="FormDesignerControl.AddItem"/>).
    /// </summary>
    public class ToolboxControl : UserControl
    {
        static readonly Type[] StandardItems =
        {
            typeof(Button), typeof(CheckBox), typeof(ComboBox), typeof(Label), typeof(ListBox), typeof(RadioButton),
            typeof(TextBox), typeof(TextBlock), typeof(Image), typeof(Slider), typeof(ProgressBar), typeof(DatePicker),
            typeof(Border), typeof(GroupBox), typeof(Canvas), typeof(DockPanel), typeof(Grid), typeof(StackPanel), typeof(WrapPanel),
        };

        readonly ListBox list = new ListBox { DisplayMemberPath = nameof(Type.Name) };

        public ToolboxControl()
        {
            list.ItemsSource = StandardItems;
            list.MouseDoubleClick += (s, e) => AddSelected();
            list.KeyDown += List_KeyDown;
            Content = list;
        }

        /// <summary>
        /// The designer the chosen controls are added to.
        /// </summary>
        public FormDesignerControl FormDesigner { get; set; }

        void List_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                AddSelected();
                e.Handled = true;
            }
        }

        void AddSelected()
        {
            if (FormDesigner != null && list.SelectedItem is Type type)
                FormDesigner.AddItem(type);
        }
    }
}

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Veldevik.FormDesigner.Wpf.PropertyGrid
{
    /// <summary>
    /// Properties or events of the designer's selected item, one row each: a property's text is written into the
    /// XAML on Enter or when the box loses focus; an event's handler is created in the code-behind on a double
    /// click or when a name is entered (<see cref="FormDesignerControl.EventHandlerService"/>).
    /// </summary>
    public class PropertyGridControl : UserControl
    {
        readonly TextBlock header = new TextBlock { Margin = new Thickness(4), FontWeight = FontWeights.Bold };
        readonly RadioButton propertiesButton = new RadioButton { Content = "Properties", IsChecked = true, Margin = new Thickness(4, 0, 4, 4) };
        readonly RadioButton eventsButton = new RadioButton { Content = "Events", Margin = new Thickness(4, 0, 4, 4) };
        readonly Grid rows = new Grid();
        FormDesignerControl formDesigner;

        public PropertyGridControl()
        {
            rows.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            rows.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            propertiesButton.Checked += (s, e) => Refresh();
            eventsButton.Checked += (s, e) => Refresh();

            var tabs = new StackPanel { Orientation = Orientation.Horizontal };
            tabs.Children.Add(propertiesButton);
            tabs.Children.Add(eventsButton);
            var panel = new DockPanel();
            DockPanel.SetDock(header, Dock.Top);
            DockPanel.SetDock(tabs, Dock.Top);
            panel.Children.Add(header);
            panel.Children.Add(tabs);
            panel.Children.Add(new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = rows });
            Content = panel;
        }

        /// <summary>
        /// The designer whose selected item is shown.
        /// </summary>
        public FormDesignerControl FormDesigner
        {
            get => formDesigner;
            set
            {
                if (formDesigner != null)
                {
                    formDesigner.SelectionChanged -= FormDesigner_Changed;
                    formDesigner.DesignedContentChanged -= FormDesigner_Changed;
                }

                formDesigner = value;
                if (formDesigner != null)
                {
                    formDesigner.SelectionChanged += FormDesigner_Changed;
                    formDesigner.DesignedContentChanged += FormDesigner_Changed;
                }

                Refresh();
            }
        }

        /// <summary>
        /// True while the events are shown instead of the properties.
        /// </summary>
        public bool ShowEvents
        {
            get => eventsButton.IsChecked == true;
            set => (value ? eventsButton : propertiesButton).IsChecked = true;
        }

        void FormDesigner_Changed(object sender, EventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Builds the rows of the selected item anew.
        /// </summary>
        public void Refresh()
        {
            rows.Children.Clear();
            rows.RowDefinitions.Clear();
            var item = formDesigner?.SelectedItem;
            header.Text = item?.ToString() ?? string.Empty;
            if (item == null)
                return;

            foreach (var property in ShowEvents ? item.Events : item.Properties)
            {
                var row = rows.RowDefinitions.Count;
                rows.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var name = new TextBlock { Text = property.Name, Margin = new Thickness(4, 1, 4, 1), VerticalAlignment = VerticalAlignment.Center };
                var value = new TextBox { Text = property.ValueText ?? string.Empty, Tag = property, Margin = new Thickness(0, 1, 0, 1) };
                value.KeyDown += Value_KeyDown;
                value.LostFocus += Value_LostFocus;
                if (property.IsEvent)
                    value.MouseDoubleClick += Event_MouseDoubleClick;
                Grid.SetRow(name, row);
                Grid.SetRow(value, row);
                Grid.SetColumn(value, 1);
                rows.Children.Add(name);
                rows.Children.Add(value);
            }
        }

        void Value_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Commit((TextBox)sender);
                e.Handled = true;
            }
        }

        void Value_LostFocus(object sender, RoutedEventArgs e)
        {
            Commit((TextBox)sender);
        }

        void Event_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var property = (DesignItemProperty)((TextBox)sender).Tag;
            formDesigner.EventHandlerService?.CreateEventHandler(property);
            e.Handled = true;
        }

        /// <summary>
        /// A changed text goes into the XAML; a handler name entered for an event is created in the code-behind.
        /// </summary>
        void Commit(TextBox box)
        {
            var property = (DesignItemProperty)box.Tag;
            if (property == null || box.Text == (property.ValueText ?? string.Empty))
                return;

            box.Tag = null;
            if (property.IsEvent && !string.IsNullOrWhiteSpace(box.Text))
            {
                property.SetValue(box.Text.Trim());
                formDesigner.EventHandlerService?.CreateEventHandler(property);
            }
            else
            {
                property.SetValue(box.Text);
            }
        }
    }
}

/*
 * A list-box row for one evaluation result that presents its own label, value text, icon and state
 * flags to its template. The flags are dependency properties, so the template can react to them;
 * the list box sets first, last and expanded from outside. The data, name, value and image are
 * fixed at construction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;

namespace Veldevik.Scripter.Debugger.UI.Wpf.DataTips {
    internal class DataTipListBoxItem : ListBoxItem {
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(bool), typeof(DataTipListBoxItem), new PropertyMetadata(false));

        public static readonly DependencyProperty IsFirstProperty =
            DependencyProperty.Register("IsFirst", typeof(bool), typeof(DataTipListBoxItem), new PropertyMetadata(false));

        public static readonly DependencyProperty IsLastProperty =
            DependencyProperty.Register("IsLast", typeof(bool), typeof(DataTipListBoxItem), new PropertyMetadata(false));

        public static readonly DependencyProperty HasChildrenProperty =
            DependencyProperty.Register("HasChildren", typeof(bool), typeof(DataTipListBoxItem), new PropertyMetadata(false));

        public DataTipListBoxItem(EvaluationResult data, string name, string value, ImageSource image, bool hasChildren) {
            // The row is its own DataContext, so template bindings resolve against these
            // properties.
            DataContext = this;
            Data = data;
            ItemName = name;
            Value = value;
            Image = image;
            HasChildren = hasChildren;

            // Hovering selects the row, so the list's selection follows the mouse.
            MouseEnter += (o, e) => IsSelected = true;
        }

        public bool IsExpanded {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        public bool IsFirst {
            get => (bool)GetValue(IsFirstProperty);
            set => SetValue(IsFirstProperty, value);
        }

        public bool IsLast {
            get => (bool)GetValue(IsLastProperty);
            set => SetValue(IsLastProperty, value);
        }

        /// <summary>
        /// The list box keys its result-to-row map on this same object.
        /// </summary>
        public EvaluationResult Data { get; private set; }
        public string ItemName { get; private set; }
        public string Value { get; private set; }
        public ImageSource Image { get; private set; }

        public bool HasChildren {
            get => (bool)GetValue(HasChildrenProperty);
            set => SetValue(HasChildrenProperty, value);
        }

        /// <summary>
        /// Returns the row's label.
        /// </summary>
        public override string ToString() {
            return ItemName;
        }
    }
}

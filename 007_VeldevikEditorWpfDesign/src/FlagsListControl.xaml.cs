/*
 * Shows an enum value as a list of checkboxes, one for each positive member, and writes the ticks
 * back into Value. A new Value rebuilds the list from GetPossibleFlags. Ticking a box calls
 * ApplyValue, which builds the new value from the ticked items. ApplyValue sets skipValueChange
 * around its own write so the list is not rebuilt mid-toggle, and then queues the rebuild on the
 * dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Veldevik.Editor.Wpf.Design
{
	/// <summary>
	/// Interaction logic for FlagsListControl.xaml
	/// </summary>
	public partial class FlagsListControl : UserControl
	{
		/// <summary>
		/// Each new Value rebuilds the checkbox list; the write made by ApplyValue rebuilds it after the toggle completes.
		/// </summary>
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(FlagsListControl), new PropertyMetadata(null, (o, e) =>
		{
			((FlagsListControl)o).OnValueChanged();
		}));

		public FlagsListControl()
		{
			this.InitializeComponent();
		}

		public object Value
		{
			get { return (Enum)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		/// <summary>
		/// Keeps its own tick state and reports each real change to its owner.
		/// </summary>
		class Item
		{
			readonly FlagsListControl owner;
			bool isChecked = false;
			public Item(FlagsListControl owner, bool isChecked, string text, object value)
			{
				this.owner = owner;
				this.isChecked = isChecked;
				Text = text;
				Value = value;
			}

			public bool IsChecked
			{
				get => this.isChecked;
				set
				{
					if (this.isChecked == value)
						return;
					this.isChecked = value;
					owner.ApplyValue();
				}
			}

			public string Text { get; private set; }
			public object Value { get; private set; }
		}

		public object[] GetPossibleFlags()
		{
			if (Value == null)
				return new object[] { };

			var enumValues = Enum.GetValues(Value.GetType());
			var result = new List<object>();
			foreach (var item in enumValues)
			{
				// Members whose value is zero or below get no checkbox, so a zero member never
				// appears.
				if ((int)item > 0)
				{
					var isChecked = ((Enum)Value).HasFlag((Enum)item);
					result.Add(new Item(this, isChecked, item.ToString(), item));
				}
			}
			return result.ToArray();
		}

		void OnValueChanged()
		{
			if (this.skipValueChange)
				return;
			List.ItemsSource = GetPossibleFlags();
		}

		bool skipValueChange = false;
		void ApplyValue()
		{
			var sb = new StringBuilder();
			foreach (Item item in List.ItemsSource)
			{
				// A ticked composite is dropped when one of its parts has been unticked. With
				// Read=1, Write=2, ReadWrite=3 and Value=ReadWrite, unticking Write skips
				// ReadWrite and keeps Read, so the new value is Read.
				if (item.IsChecked && !ContainsUntickedFlag(item))
					sb.Append(item.Value?.ToString() + ",");
			}

			skipValueChange = true;
			// When no item is ticked, the result is the zero value of the enum type.
			if (sb.Length == 0)
				this.Value = Enum.ToObject(this.Value.GetType(), 0);
			else
				this.Value = Enum.Parse(this.Value.GetType(), sb.ToString().TrimEnd(','));
			skipValueChange = false;
			Dispatcher.BeginInvoke(new Action(OnValueChanged));
		}

		bool ContainsUntickedFlag(Item item)
		{
			foreach (Item other in List.ItemsSource)
			{
				if (!other.IsChecked && ((Enum)this.Value).HasFlag((Enum)other.Value) && ((Enum)item.Value).HasFlag((Enum)other.Value))
					return true;
			}
			return false;
		}
	}
}

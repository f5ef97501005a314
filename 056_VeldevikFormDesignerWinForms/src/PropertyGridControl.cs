/*
 * Hosts a property grid under a filter row (icon, text box, clear button) and keeps it in step
 * with an attached form designer's selection. Setting FormDesignerControl subscribes to that
 * designer's selection and host changes; each change flows into SelectedObjects, which pushes the
 * array into the inner grid and rebuilds the events tab. Filtering is pull-based: the inner grid
 * and the events tab call IsPropertyIncluded, which applies the PreFilterProperties handlers, then
 * PropertyBlacklist, then the typed text. Typing in the filter box re-lays out the row and
 * reapplies the selection so the grid queries the filter again.
 */
namespace Veldevik.FormDesigner.WinForms
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Drawing;
	using System.Linq;
	using System.Windows.Forms;
	using System.Windows.Forms.Design;
	using Veldevik.Common;
	using Veldevik.FormDesigner.WinForms.PropertyGrid;
	using Veldevik.FormDesigner.WinForms.Properties;

	/// <summary>
	/// Implements a combination of a property grid and a custom filter that can
	/// bind to a form designer.
	/// </summary>
	[DesignerCategory("Code")]
	[ToolboxBitmap(typeof(PropertyGridControl), "Images.PropertyGridControl.Icon.bmp")]
	public class PropertyGridControl : Control, IPropertyGridControl, IPropertyFilterProvider
	{
		/// <summary>
		/// The form designer control the property grid is attached to.
		/// </summary>
		private IFormDesignerControl formDesignerControl;

		private InnerPropertyGrid propertyGrid;

		private TextBox filterTextBox;

		private Button clearFilterButton;

		private Button filterIconButton;

		private object[] selectedObjects;

		private bool filterTextBoxVisible = true;

		/// <summary>
		/// Creates a new instance of the property grid control.
		/// </summary>
		public PropertyGridControl()
		{
			this.PropertyBlacklist = new List<string>();

			this.propertyGrid = new InnerPropertyGrid(this)
			{
				LineColor = SystemColors.Control
			};

			// do not apply scaling to property grid contents
			if (!DisplayScalingHelper.IsWindowsFormsHighDpiAutoResizingEnabled())
			{
				// Large grid buttons are only used when Windows Forms does not auto-resize for
				// high DPI itself and the effective scale exceeds 1.1.
				this.propertyGrid.LargeButtons = DisplayScaling.Settings.EffectiveDpiScale > 1.1;
			}

			this.filterIconButton = new ImageButton
			{
				Image = KnownDesignerImages.PropertyGridFilterIcon,
				AutoSize = false,
				Enabled = false,
			};

			this.clearFilterButton = new ImageButton
			{
				Image = KnownDesignerImages.PropertyGridClearFilterButton,
				AutoSize = false,
			};
			// Clearing the text raises TextChanged, which re-lays out and refilters just like
			// typing.
			this.clearFilterButton.Click += (o, e) => this.filterTextBox.Text = null;

			this.filterTextBox = new TextBox();
			this.filterTextBox.TextChanged += (o, e) =>
			{
				// text of the filter textbox was changed, relayout the filter control
				this.PerformLayout();
				// The layout must be redone because the clear button is zero-width while the text
				// is empty, and reassigning the selection makes the grid ask IsPropertyIncluded
				// again with the new text.
				this.ApplySelectedObjects();
			};

			this.filterTextBox.KeyDown += (o, e) =>
			{
				if (e.KeyCode == Keys.Escape)
				{
					this.filterTextBox.Text = null;
				}
			};

			this.Controls.AddRange(
				new Control[] { this.propertyGrid, this.filterTextBox, this.clearFilterButton, this.filterIconButton });
		}

		/// <summary>
		/// Occurs when property grid needs to filter the properties it displays.
		/// </summary>
		public event EventHandler<PreFilterPropertiesEventArgs> PreFilterProperties;

		/// <summary>
		/// Gets the list of properties to be excluded from the view.
		/// </summary>
		[Description("properties in this list are not shown")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Editor("System.Windows.Forms.Design.StringCollectionEditor, System.Design, Version=2.0.0.0, Culture=" +
			"neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor))]
		public List<string> PropertyBlacklist { get; private set; }

		/// <summary>
		/// Gets or sets the color of the horizontal lines in the property grid.
		/// </summary>
		[DefaultValue(typeof(Color), "Control")]
		public Color LineColor
		{
			get
			{
				return this.propertyGrid.LineColor;
			}

			set
			{
				this.propertyGrid.LineColor = value;
			}
		}

		/// <summary>
		/// Returns property grid inside of the control of this type.
		/// </summary>
		public System.Windows.Forms.PropertyGrid PropertyGrid => this.propertyGrid;

		/// <summary>
		/// Gets or sets a value indicating whether the filter text box is displayed in the <see cref="PropertyGridControl"/>.
		/// </summary>
		[DefaultValue(true)]
		public bool FilterTextBoxVisible
		{
			get
			{
				return this.filterTextBoxVisible;
			}

			set
			{
				// Returning early avoids clearing the filter text when the value is unchanged.
				if (this.filterTextBoxVisible == value)
				{
					return;
				}

				this.filterTextBoxVisible = value;
				// The text is cleared so a hidden filter box can no longer hide properties.
				this.filterTextBox.Text = null;
				this.PerformLayout();
			}
		}

		/// <summary>
		/// Gets or sets the form designer control to attach to.
		/// </summary>
		[DefaultValue(null)]
		public IFormDesignerControl FormDesignerControl
		{
			get
			{
				return this.formDesignerControl;
			}

			set
			{
				// Reference comparison, so assigning the same designer again keeps the existing
				// subscriptions.
				if (this.formDesignerControl == value)
				{
					return;
				}

				if (this.formDesignerControl != null)
				{
					// Handlers are detached from the old designer first so it no longer drives
					// this grid.
					this.formDesignerControl.SelectionChanged -= this.FormDesignerControl_SelectionChanged;
					this.formDesignerControl.DesignerHostChanged -= this.FormDesignerControl_DesignerHostChanged;
				}

				this.formDesignerControl = value;

				if (this.formDesignerControl != null)
				{
					// The current selection is copied before subscribing, so the grid shows it
					// right away instead of waiting for the next SelectionChanged.
					object[] selectedObjects = this.formDesignerControl.SelectedComponents.ToArray();
					this.SelectedObjects = selectedObjects;

					this.formDesignerControl.DesignerHostChanged += this.FormDesignerControl_DesignerHostChanged;
					this.formDesignerControl.SelectionChanged += this.FormDesignerControl_SelectionChanged;
				}
				else
				{
					this.SelectedObjects = null;
				}

				this.UpdateEventsTab();
			}
		}

		/// <summary>
		/// Gets or sets the selected objects to show in the property grid.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public object[] SelectedObjects
		{
			get
			{
				return this.selectedObjects;
			}

			set
			{
				// Reference check only; the arrays built from SelectedComponents are new each
				// time, so every selection change is applied.
				if (this.selectedObjects == value)
				{
					return;
				}

				this.selectedObjects = value;
				this.ApplySelectedObjects();
			}
		}

		private bool DesignMode
		{
			get
			{
				// base.DesignMode is true only once the control is sited, so
				// LicenseManager.UsageMode also catches construction inside a designer.
				if (base.DesignMode)
				{
					return true;
				}

				if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
				{
					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Excludes a property on the first of three tests that fails: a PreFilterProperties
		/// handler, PropertyBlacklist (exact, case-sensitive name), then the filter text. The text
		/// must be a case-insensitive prefix of the name starting at position 0, at an uppercase
		/// letter or at a non-letter. With "BackColor", the filter "col" matches at the 'C' of
		/// "Color", but "ack" fails because 'a' is a lowercase letter inside a word. An empty
		/// filter matches any non-empty name at position 0, and an empty name is never included.
		/// </summary>
		bool IPropertyFilterProvider.IsPropertyIncluded(PropertyDescriptor property)
		{
			if (!this.IsIncludedInPreFilter(property))
			{
				return false;
			}

			string propertyName = property.Name;

			// test for properties to be excluded from grid first
			if (this.PropertyBlacklist != null)
			{
				if (this.PropertyBlacklist.Contains(propertyName))
				{
					return false;
				}
			}

			char[] arr = propertyName.ToCharArray();

			for (int i = 0; i < arr.Length; i++)
			{
				char ch = arr[i];

				if (i == 0 || char.IsUpper(ch) || !char.IsLetter(ch))
				{
					if (propertyName.Substring(i).StartsWith(this.filterTextBox.Text, StringComparison.OrdinalIgnoreCase))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <inheritdoc/>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			this.PerformLayout();
		}

		/// <inheritdoc/>
		protected override void OnLayout(LayoutEventArgs levent)
		{
			Rectangle bounds = this.ClientRectangle
				.DeflatedWithPadding(this.Padding)
				.DeflatedWithPadding(new Padding(0, 0, DisplayScaling.AutoScale(2), 0));
			// The clear button takes space only while there is text to clear; otherwise the text
			// box stretches to the right edge.
			int clearButtonWidth = string.IsNullOrEmpty(this.filterTextBox.Text) ? 0 : DisplayScaling.AutoScale(16);
			int defaultImageHeight = DisplayScaling.AutoScale(16);
			// Two scaled pixels of spacing between the filter row and the grid, dropped together
			// with the row when the filter is hidden.
			int filterVisibleAsNum = this.filterTextBoxVisible ? DisplayScaling.AutoScale(2) : 0;
			// The filter row takes the text box's preferred height, or zero height when hidden, so
			// the grid then fills the whole client area.
			int filterTextBoxVisibleAsNum = this.filterTextBoxVisible ? this.filterTextBox.PreferredHeight : 0;
			this.filterIconButton.Bounds = new Rectangle(
				bounds.Left, bounds.Top, defaultImageHeight, filterTextBoxVisibleAsNum);

			this.filterTextBox.Bounds = new Rectangle(
				bounds.Left + defaultImageHeight, bounds.Top, bounds.Width - clearButtonWidth - defaultImageHeight, filterTextBoxVisibleAsNum);

			this.clearFilterButton.Bounds = new Rectangle(
				bounds.Right - clearButtonWidth, bounds.Top, clearButtonWidth, filterTextBoxVisibleAsNum);

			// refill with property grid
			this.propertyGrid.Bounds = new Rectangle(
				bounds.Left,
				bounds.Top + filterTextBoxVisibleAsNum + filterVisibleAsNum,
				bounds.Width,
				bounds.Height - filterTextBoxVisibleAsNum - filterVisibleAsNum);
		}

		/// <summary>
		/// Applies selection to current selected objects property grid.
		/// </summary>
		protected virtual void ApplySelectedObjects()
		{
			// Assigning the array makes the inner grid rebuild its entries, which runs the filter
			// for every property.
			this.propertyGrid.SelectedObjects = this.selectedObjects;

			// selection may have changed; update the events tab
			this.UpdateEventsTab();
		}

		private bool IsIncludedInPreFilter(PropertyDescriptor property)
		{
			if (this.PreFilterProperties == null)
			{
				return true;
			}

			var e = new PreFilterPropertiesEventArgs(property);

			// Each handler is called on its own with the same arguments, and the loop stops at the
			// first one that sets IsExcluded, so later handlers are not called for that property.
			foreach (Delegate del in this.PreFilterProperties.GetInvocationList())
			{
				del.DynamicInvoke(this, e);
				if (e.IsExcluded)
				{
					return false;
				}
			}

			return true;
		}

		private void FormDesignerControl_DesignerHostChanged(object sender, EventArgs e)
		{
			// add the event tab for new designer
			this.UpdateEventsTab();
		}

		private void FormDesignerControl_SelectionChanged(object sender, EventArgs e)
		{
			// The new selection is read from the raising designer and goes through SelectedObjects
			// so the grid and events tab refresh.
			var control = (IFormDesignerControl)sender;

			object[] selectedObjects = control.SelectedComponents.ToArray();
			this.SelectedObjects = selectedObjects;
		}

		private void UpdateEventsTab()
		{
			// Nothing is changed while the control itself is being designed, so no site or tab is
			// set up inside a designer.
			if (this.DesignMode)
			{
				return;
			}

			if (this.formDesignerControl != null && this.formDesignerControl.DesignerHost != null)
			{
				// add a site to the property grid so that services of the designer host
				// are available from the property grid
				this.propertyGrid.Site = new PropertyGridSite(
					this.formDesignerControl.DesignerHost, this, new Container(), string.Empty);

				// add an event tab so that we can also see and set events for the selected object
				this.propertyGrid.PropertyTabs.AddTabType(typeof(FilteredEventsTab), PropertyTabScope.Document);

				// Single() requires exactly one FilteredEventsTab among the grid's tabs, and would
				// throw on zero or several.
				FilteredEventsTab tab = this.propertyGrid.PropertyTabs.OfType<FilteredEventsTab>().Single();
				// The events tab then filters events through IsPropertyIncluded, the same way
				// properties are filtered.
				tab.FilterProvider = this;

				this.propertyGrid.ShowEventsButton(true);
			}
			else
			{
				this.propertyGrid.Site = null;
				this.propertyGrid.PropertyTabs.RemoveTabType(typeof(FilteredEventsTab));
				this.propertyGrid.ShowEventsButton(false);
			}
		}
	}
}

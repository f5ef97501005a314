/*
 * Holds the designer's grid, snapping and smart tag settings and writes them into the host's
 * DesignerOptionService. GridSize, ShowGrid and SnapToGrid are pushed at once when a designer host
 * exists. UseSnapLines and UseSmartTags are only stored, and reach the service on the next
 * Apply(host) call, which writes all five by property name. ExpandableObjectConverter lets a
 * property grid show the settings as an expandable nested object.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;

namespace Veldevik.FormDesigner.WinForms
{
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class FormDesignerOptions
	{
		private const bool ShowGridDefaultValue = true;
		private const bool SnapToGridDefaultValue = true;
		private const bool UseSnapLinesDefaultValue = true;
		private const bool UseSmartTagsDefaultValue = true;

		/// <summary>
		/// Size is not a compile-time constant, so it cannot appear in a DefaultValue attribute;
		/// ShouldSerializeGridSize and ResetGridSize provide the default to serialization and the
		/// property grid instead.
		/// </summary>
		private static readonly Size GridSizeDefaultValue = new Size(8, 8);

		private readonly FormDesignerControl designer;

		private Size gridSize = GridSizeDefaultValue;
		private bool showGrid = ShowGridDefaultValue;
		private bool snapToGrid = SnapToGridDefaultValue;
		private bool useSnapLines = UseSnapLinesDefaultValue;
		private bool useSmartTags = UseSmartTagsDefaultValue;
		
		public FormDesignerOptions(FormDesignerControl designer)
		{
			this.designer = designer;
		}

		[Description("Sets the default X and Y grid setting on designers. Effective only when UseSnapLines is set false.")]
		public Size GridSize
		{
			get
			{
				return gridSize;
			}
			set
			{
				gridSize = value;
				Apply();
			}
		}

		[Description("Controls whether designer should display a sizing grid. Effective only when UseSnapLines is set false.")]
		[DefaultValue(ShowGridDefaultValue)]
		public bool ShowGrid
		{
			get
			{
				return showGrid;
			}
			set
			{
				showGrid = value;
				Apply();
			}
		}

		[Description("Controls whether designer should snap to grid dots. Effective only when UseSnapLines is set false.")]
		[DefaultValue(SnapToGridDefaultValue)]
		public bool SnapToGrid
		{
			get
			{
				return snapToGrid;
			}
			set
			{
				snapToGrid = value;
				Apply();
			}
		}

		[Description("Controls whether designer should use snap lines. If true, snap lines will be used as guides. If false, grid lines will be used. Designer needs to be reloaded for this change to take effect.")]
		[DefaultValue(UseSnapLinesDefaultValue)]
		public bool UseSnapLines
		{
			get
			{
				return useSnapLines;
			}
			set
			{
				// No Apply here; the value reaches the service only when Apply(host) is next
				// called.
				useSnapLines = value;
			}
		}

		[Description("Controls whether designer should show smart tag popup windows. Designer needs to be reloaded for this change to take effect.")]
		[DefaultValue(UseSmartTagsDefaultValue)]
		public bool UseSmartTags
		{
			get
			{
				return useSmartTags;
			}
			set
			{
				useSmartTags = value;
			}
		}

		internal void Apply(IDesignerHost host)
		{
			var optionService = (DesignerOptionService)host.GetService(typeof (DesignerOptionService));

			Action<string, object> assign = (name, value) =>
			{
				// Finds a top-level option property by exact, case-sensitive name and sets it with
				// a null component, so each of the five names must exist at the top level of the
				// option collection.
				optionService.Options.Properties.Find(name, false).SetValue(null, value);
			};

			assign("GridSize", GridSize);
			assign("ShowGrid", ShowGrid);
			assign("SnapToGrid", SnapToGrid);
			assign("UseSnapLines", UseSnapLines);
			assign("UseSmartTags", UseSmartTags);
		}

		void Apply()
		{
			// Before a designer host exists, nothing is applied; the stored value waits for a
			// later Apply(host).
			if (designer.DesignerHost == null)
			{
				return;
			}

			Apply(designer.DesignerHost);
		}

		bool ShouldSerializeGridSize()
		{
			// True only when the size differs from 8 by 8, so the default is not written out.
			return gridSize != GridSizeDefaultValue;
		}

		void ResetGridSize()
		{
			gridSize = GridSizeDefaultValue;
		}
	}
}

/*
 * Holds grid, snap-line and smart-tag settings for one FormDesignerControl and pushes them into
 * its designer host's DesignerOptionService. Setting GridSize, ShowGrid or SnapToGrid rewrites all
 * five options at once, but only while the designer has a host. UseSnapLines and UseSmartTags only
 * store their value, which reaches the host on the next Apply. The ExpandableObjectConverter lets
 * a property grid show these options as a nested, expandable object.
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
        /// <summary>
        /// Owner whose DesignerHost receives the settings. That host is checked for null before
        /// each apply, since there may be none yet.
        /// </summary>
        readonly FormDesignerControl designer;
        Size gridSize = GridSizeDefaultValue;
        bool showGrid = ShowGridDefaultValue;
        bool snapToGrid = SnapToGridDefaultValue;
        bool useSnapLines = UseSnapLinesDefaultValue;
        bool useSmartTags = UseSmartTagsDefaultValue;

        private const bool ShowGridDefaultValue = true;
        private const bool SnapToGridDefaultValue = true;
        private const bool UseSnapLinesDefaultValue = true;
        private const bool UseSmartTagsDefaultValue = true;
        /// <summary>
        /// Size is a struct and cannot be a const, so its default lives in a static readonly field.
        /// It also has no DefaultValue attribute, which is why ShouldSerializeGridSize and
        /// ResetGridSize exist below.
        /// </summary>
        private readonly static Size GridSizeDefaultValue = new Size(8, 8);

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
        [DefaultValue(true)]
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
        [DefaultValue(true)]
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
        [DefaultValue(true)]
        public bool UseSnapLines
        {
            get
            {
                return useSnapLines;
            }
            set
            {
                useSnapLines = value;
            }
        }

        [Description("Controls whether designer should show smart tag popup windows. Designer needs to be reloaded for this change to take effect.")]
        [DefaultValue(true)]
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

        /// <summary>
        /// Each option is looked up by name among the service's top-level option properties and set
        /// with a null component. All five values are written on every call, so after it returns
        /// the host matches this whole object.
        /// </summary>
        internal void Apply(IDesignerHost host)
        {
            var optionService = (DesignerOptionService)host.GetService(typeof(DesignerOptionService));

            Action<string, object> apply = (name, value) =>
                {
                    optionService.Options.Properties.Find(name, false).SetValue(null, value);
                };

            apply("GridSize", GridSize);
            apply("ShowGrid", ShowGrid);
            apply("SnapToGrid", SnapToGrid);
            apply("UseSnapLines", UseSnapLines);
            apply("UseSmartTags", UseSmartTags);
        }

        /// <summary>
        /// Does nothing while the designer has no host. Values set during that time are kept here
        /// and reach the host only when Apply(IDesignerHost) is called.
        /// </summary>
        void Apply()
        {
            if (designer.DesignerHost == null)
                return;

            Apply(designer.DesignerHost);
        }

        #region Serialization Support

        #region GridSize

        /// <summary>
        /// Found by naming convention by the component model. Returning false while the size is
        /// still 8 by 8 keeps it from being serialized and shows it as unchanged in a property
        /// grid.
        /// </summary>
        bool ShouldSerializeGridSize()
        {
            return gridSize != GridSizeDefaultValue;
        }

        /// <summary>
        /// Restores the default without calling Apply, so an active host keeps the old grid size
        /// until the next apply.
        /// </summary>
        void ResetGridSize()
        {
            gridSize = GridSizeDefaultValue;
        }

        #endregion GridSize

        #endregion
    }
}

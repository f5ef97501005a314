using System;
using System.ComponentModel;
using System.Linq;
using Veldevik.Common;

namespace Veldevik.FormDesigner.WinForms.PropertyGrid
{
    [DesignerCategory("Code")]
    internal class InnerPropertyGrid : global::System.Windows.Forms.PropertyGrid
    {
        public InnerPropertyGrid(PropertyGridControl owner)
        {
            // The grid creates its default tab type, so exactly one filtered tab is expected here;
            // Single throws otherwise.
            PropertyTabs.OfType<FilteredPropertiesTab>().Single().FilterProvider = owner;
        }

        protected override Type DefaultTabType => typeof(FilteredPropertiesTab);

        /// <summary>
        /// Exposes the base method publicly.
        /// </summary>
        public new void ShowEventsButton(bool value)
        {
            base.ShowEventsButton(value);
        }
    }
}

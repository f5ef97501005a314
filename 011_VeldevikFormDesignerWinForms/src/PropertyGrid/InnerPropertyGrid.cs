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
            // The grid creates its default tab type, so exactly one filtered tab is expected here.
            // Mono's PropertyGrid keeps that tab in its properties_tab field, out of PropertyTabs
            // until another tab is added.
            (PropertyTabs.OfType<FilteredPropertiesTab>().SingleOrDefault()
                ?? (FilteredPropertiesTab)typeof(global::System.Windows.Forms.PropertyGrid).GetField("properties_tab", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(this)).FilterProvider = owner;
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

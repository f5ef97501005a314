/*
 * Property grid whose default properties tab is the filtering tab, with the owning control acting
 * as its filter provider.
 */
using Veldevik.Common;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Veldevik.FormDesigner.WinForms.PropertyGrid
{
    [DesignerCategory("Code")]
    class InnerPropertyGrid : System.Windows.Forms.PropertyGrid
    {
        public InnerPropertyGrid(PropertyGridControl owner)
        {

            // Single throws unless exactly one filtering tab exists, which DefaultTabType below
            // provides.
            PropertyTabs.OfType<FilteredPropertiesTab>().Single().FilterProvider = owner;
        }

        protected override Type DefaultTabType => typeof(FilteredPropertiesTab);

        /// <summary>
        /// Re-exposes the base class's protected method publicly.
        /// </summary>
        public new void ShowEventsButton(bool value)
        {
            base.ShowEventsButton(value);
        }
    }
}

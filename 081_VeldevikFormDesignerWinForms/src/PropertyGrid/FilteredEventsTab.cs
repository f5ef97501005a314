/*
 * Events tab for the property grid that shows only the events the filter provider accepts. The
 * base tab's descriptors are copied into a new collection, keeping those for which
 * IsPropertyIncluded returns true. FilterProvider has to be assigned before the grid asks for
 * properties.
 */
using Veldevik.Common;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms.Design;

namespace Veldevik.FormDesigner.WinForms.PropertyGrid
{
    class FilteredEventsTab : EventsTab
    {
        /// <summary>
        /// The icon resource is looked up beside the framework's EventsTab type, not this subclass,
        /// so the stock icon is reused.
        /// </summary>
        PropertyTabBitmapProvider bitmapProvider = new PropertyTabBitmapProvider(typeof(EventsTab));

        public FilteredEventsTab(IServiceProvider sp)
            : base(sp)
        {
        }

        public IPropertyFilterProvider FilterProvider { get; internal set; }

        public override Bitmap Bitmap { get => bitmapProvider.Bitmap; }

        public override PropertyDescriptorCollection GetProperties(
            ITypeDescriptorContext context,
            object component,
            Attribute[] attributes)
        {
            // Order from the base collection is kept; only rejected descriptors are dropped.
            return new PropertyDescriptorCollection(
                base.GetProperties(context, component, attributes)
                .Cast<PropertyDescriptor>()
                .Where(p => FilterProvider.IsPropertyIncluded(p))
                .ToArray());
        }
    }
}

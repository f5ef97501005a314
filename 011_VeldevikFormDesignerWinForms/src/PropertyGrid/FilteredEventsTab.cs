/*
 * An events tab for the property grid that shows only the events its filter provider accepts. It
 * takes the base tab's descriptors, keeps those for which IsPropertyIncluded returns true, and
 * preserves their order. Its icon comes from a PropertyTabBitmapProvider keyed to the base
 * EventsTab type.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Veldevik.Common;

namespace Veldevik.FormDesigner.WinForms.PropertyGrid
{
    internal class FilteredEventsTab : global::System.Windows.Forms.Design.EventsTab
    {
        /// <summary>
        /// Keyed to the base EventsTab type, so the bitmap resource is looked up under that type's
        /// name.
        /// </summary>
        private PropertyTabBitmapProvider bitmapProvider = new PropertyTabBitmapProvider(
            typeof(global::System.Windows.Forms.Design.EventsTab));

        public FilteredEventsTab(global::System.IServiceProvider sp) : base(sp)
        {
        }

        /// <summary>
        /// Must be assigned before the grid asks for properties, because GetProperties calls it for
        /// each descriptor.
        /// </summary>
        public IPropertyFilterProvider FilterProvider { get; internal set; }

        public override Bitmap Bitmap => bitmapProvider.Bitmap;

        public override PropertyDescriptorCollection GetProperties(
            ITypeDescriptorContext context,
            object component,
            Attribute[] attributes)
        {
            return new PropertyDescriptorCollection(
                base.GetProperties(context, component, attributes)
                .Cast<PropertyDescriptor>()
                .Where(p => FilterProvider.IsPropertyIncluded(p))
                .ToArray());
        }
    }
}

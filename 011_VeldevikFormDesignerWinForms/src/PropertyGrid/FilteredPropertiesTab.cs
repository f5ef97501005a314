/*
 * A properties tab that shows only the properties its filter provider accepts. It takes the
 * descriptors produced by the base PropertiesTab, keeps those for which IsPropertyIncluded returns
 * true, and preserves their order. InnerPropertyGrid makes this the grid's default tab type and
 * assigns its FilterProvider in its constructor.
 */
using System;
using System.Drawing;
using System.Linq;
using Veldevik.Common;

namespace Veldevik.FormDesigner.WinForms.PropertyGrid
{
    internal class FilteredPropertiesTab : global::System.Windows.Forms.PropertyGridInternal.PropertiesTab
    {
        /// <summary>
        /// The icon is looked up under the base PropertiesTab type's name, not under this
        /// subclass's name.
        /// </summary>
        private PropertyTabBitmapProvider bitmapProvider = new PropertyTabBitmapProvider(
            typeof(global::System.Windows.Forms.PropertyGridInternal.PropertiesTab));

        public IPropertyFilterProvider FilterProvider { get; internal set; }

        public override Bitmap Bitmap => bitmapProvider.Bitmap;

        public override global::System.ComponentModel.PropertyDescriptorCollection GetProperties(
            global::System.ComponentModel.ITypeDescriptorContext context,
                    object component,
                    Attribute[] attributes)
        {
            // The filter delegates to FilterProvider for every descriptor, so it has to be set
            // before the first call.
            return new global::System.ComponentModel.PropertyDescriptorCollection(
                base.GetProperties(context, component, attributes)
                .Cast<global::System.ComponentModel.PropertyDescriptor>()
                .Where(p => FilterProvider.IsPropertyIncluded(p))
                .ToArray());
        }
    }
}

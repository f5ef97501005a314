/*
 * Properties tab for the property grid that hides properties the filter provider rejects. It
 * builds a fresh collection from the base tab's descriptors, keeping those for which
 * IsPropertyIncluded returns true. FilterProvider must be set before the grid queries properties.
 */
using Veldevik.Common;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.PropertyGridInternal;

namespace Veldevik.FormDesigner.WinForms.PropertyGrid
{
    class FilteredPropertiesTab : PropertiesTab
    {
        /// <summary>
        /// Passing PropertiesTab makes the bitmap load from the framework tab's resource, giving
        /// the usual properties icon.
        /// </summary>
        PropertyTabBitmapProvider bitmapProvider = new PropertyTabBitmapProvider(typeof(PropertiesTab));

        public IPropertyFilterProvider FilterProvider { get; internal set; }

        public override Bitmap Bitmap { get => bitmapProvider.Bitmap; }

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

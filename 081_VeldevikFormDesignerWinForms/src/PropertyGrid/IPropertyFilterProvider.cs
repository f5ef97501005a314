/*
 * Contract for deciding which property descriptors the filtered tabs show, plus event arguments
 * through which handlers can mark a single property as excluded.
 */
using System.ComponentModel;

namespace Veldevik.FormDesigner.WinForms.PropertyGrid
{
    public interface IPropertyFilterProvider
    {
        event System.EventHandler<PreFilterPropertiesEventArgs> PropertyPreFilter;

        bool IsPropertyIncluded(PropertyDescriptor propertyDescriptor);
    }

    public class PreFilterPropertiesEventArgs : System.EventArgs
    {
        public PreFilterPropertiesEventArgs(PropertyDescriptor property)
        {
            Property = property;
        }

        public PropertyDescriptor Property { get; }

        /// <summary>
        /// Handlers set this to true to ask that Property be left out.
        /// </summary>
        public bool IsExcluded { get; set; }
    }
}

using System.ComponentModel;

namespace Veldevik.FormDesigner.WinForms.PropertyGrid
{
    /// <summary>
    /// Decides which properties and events the property grid's tabs show.
    /// </summary>
    public interface IPropertyFilterProvider
    {
        bool IsPropertyIncluded(PropertyDescriptor propertyDescriptor);
    }
}

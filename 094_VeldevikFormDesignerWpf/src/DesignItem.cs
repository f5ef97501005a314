using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Veldevik.FormDesigner.Wpf
{
    /// <summary>
    /// One object element of the designed XAML (the root, a panel, a button ...): its element, the type it
    /// creates, its child elements, and the live instance shown on the design surface.
    /// </summary>
    public class DesignItem
    {
        internal const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";

        internal DesignItem(FormDesignerControl designer, XElement element, Type componentType, DesignItem parent)
        {
            Designer = designer;
            Element = element;
            ComponentType = componentType;
            Parent = parent;
        }

        public FormDesignerControl Designer { get; }

        /// <summary>
        /// The element in the designed XAML document.
        /// </summary>
        public XElement Element { get; }

        /// <summary>
        /// The type the element creates; null when the XAML schema does not know it.
        /// </summary>
        public Type ComponentType { get; }

        public DesignItem Parent { get; }

        public IList<DesignItem> Children { get; } = new List<DesignItem>();

        /// <summary>
        /// The instance created from the element on the design surface; null when the view could not be built.
        /// </summary>
        public object View { get; internal set; }

        /// <summary>
        /// x:Name of the element (or its Name attribute); null when it has none.
        /// </summary>
        public string Name
        {
            get => (Element.Attribute(XName.Get("Name", XamlNamespace)) ?? Element.Attribute("Name"))?.Value;
        }

        /// <summary>
        /// The writable properties that XAML can set from text (by their type converters, or any text for an
        /// object property such as Content), sorted by name.
        /// </summary>
        public IEnumerable<DesignItemProperty> Properties
        {
            get
            {
                if (ComponentType == null)
                    return Enumerable.Empty<DesignItemProperty>();

                return TypeDescriptor.GetProperties(ComponentType).Cast<PropertyDescriptor>()
                    .Where(x => !x.IsReadOnly && x.IsBrowsable &&
                        (x.PropertyType == typeof(object) || (x.Converter != null && x.Converter.CanConvertFrom(typeof(string)))))
                    .OrderBy(x => x.Name, StringComparer.Ordinal)
                    .Select(x => new DesignItemProperty(this, x.Name, x.PropertyType, false));
            }
        }

        /// <summary>
        /// The public events of the type, sorted by name; a property's value is the handler's name.
        /// </summary>
        public IEnumerable<DesignItemProperty> Events
        {
            get
            {
                if (ComponentType == null)
                    return Enumerable.Empty<DesignItemProperty>();

                return ComponentType.GetEvents(BindingFlags.Public | BindingFlags.Instance)
                    .OrderBy(x => x.Name, StringComparer.Ordinal)
                    .Select(x => new DesignItemProperty(this, x.Name, x.EventHandlerType, true));
            }
        }

        /// <summary>
        /// The event of the type's DefaultEventAttribute (Click of a button), or null.
        /// </summary>
        public DesignItemProperty GetDefaultEvent()
        {
            var name = ComponentType == null ? null : TypeDescriptor.GetDefaultEvent(ComponentType)?.Name;
            return name == null ? null : Events.FirstOrDefault(x => x.Name == name);
        }

        public override string ToString()
        {
            var typeName = ComponentType?.Name ?? Element.Name.LocalName;
            return string.IsNullOrEmpty(Name) ? typeName : Name + " (" + typeName + ")";
        }
    }
}

using System;
using System.Xml.Linq;

namespace Veldevik.FormDesigner.Wpf
{
    /// <summary>
    /// A property or an event of a <see cref="DesignItem"/>, held as the element's attribute of that name
    /// (for an event: the name of its handler in the code-behind).
    /// </summary>
    public class DesignItemProperty
    {
        internal DesignItemProperty(DesignItem designItem, string name, Type returnType, bool isEvent)
        {
            DesignItem = designItem;
            Name = name;
            ReturnType = returnType;
            IsEvent = isEvent;
        }

        public DesignItem DesignItem { get; }

        public string Name { get; }

        /// <summary>
        /// The property's type; for an event, the handler's delegate type.
        /// </summary>
        public Type ReturnType { get; }

        public bool IsEvent { get; }

        /// <summary>
        /// The attribute's text, or null when the XAML does not set it.
        /// </summary>
        public string ValueText => DesignItem.Element.Attribute(AttributeName)?.Value;

        /// <summary>
        /// The Name property of an element named by x:Name is its x:Name.
        /// </summary>
        XName AttributeName =>
            !IsEvent && Name == "Name" && DesignItem.Element.Attribute(XName.Get("Name", DesignItem.XamlNamespace)) != null
                ? XName.Get("Name", DesignItem.XamlNamespace)
                : XName.Get(Name);

        /// <summary>
        /// Sets the attribute (an empty value removes it) and rebuilds the design surface.
        /// </summary>
        public void SetValue(string value)
        {
            if (ValueText == (string.IsNullOrEmpty(value) ? null : value))
                return;

            DesignItem.Element.SetAttributeValue(AttributeName, string.IsNullOrEmpty(value) ? null : value);
            DesignItem.Designer.OnDesignedContentChanged(false);
        }

        public void Reset()
        {
            SetValue(null);
        }
    }
}

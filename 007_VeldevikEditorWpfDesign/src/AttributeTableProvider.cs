using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Windows.Design.Metadata;
using Microsoft.Windows.Design.Features;
using Microsoft.Windows.Design;
using System.Resources;

namespace Veldevik.Editor.Wpf.Design
{
    /// <summary>
    /// Attribute table provider.
    /// </summary>
    class AttributeTableProvider : IProvideAttributeTable
    {
        /// <summary>
        /// Gets the attribute table.
        /// </summary>
        /// <value>
        /// The attribute table.
        /// </value>
        public AttributeTable AttributeTable
        {
            // A new builder and table are made on every read, so all registrations run again each
            // time.
            get { return new ControlsAttributeTableBuilder().CreateTable(); }
        }
    }
}

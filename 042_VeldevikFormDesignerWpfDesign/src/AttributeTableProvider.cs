/*
 * Supplies the designer's attribute table, building a new one from ControlsAttributeTableBuilder
 * each time the property is read.
 */
using Microsoft.Windows.Design.Metadata;

namespace Veldevik.FormDesigner.Wpf.Design {
    class AttributeTableProvider : IProvideAttributeTable {
        public AttributeTable AttributeTable {
            get {
                var builder = new ControlsAttributeTableBuilder();
                return builder.CreateTable();
            }
        }
    }
}

/*
 * Marks public FrameworkElement subclasses for the designer toolbox: the four listed controls are
 * shown and every other one is hidden. All attributes are registered in the constructor, so the
 * inherited CreateTable can be called right after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Metadata;

namespace Veldevik.FormDesigner.Wpf.Design {
    public class ControlsAttributeTableBuilder : AttributeTableBuilder {
        public ControlsAttributeTableBuilder() {
            var browsableTypes = new HashSet<Type>() { typeof(FormDesignerControl), typeof(Wpf.PropertyGrid.PropertyGridControl), typeof(Wpf.Outline.OutlineControl), typeof(Wpf.Toolbox.ToolboxControl) };
            var frameworkElementType = typeof(FrameworkElement);

            // Only the assembly of the set's first entry is scanned, so a listed type defined in
            // another assembly gets no attribute.
            var allElements = from x in browsableTypes.First().Assembly.GetTypes() where x.IsPublic && x.IsSubclassOf(frameworkElementType) select x;

            foreach (var type in allElements) {
                var toolboxBrowsAttr = browsableTypes.Contains(type) 
                    ? ToolboxBrowsableAttribute.Yes
                    : ToolboxBrowsableAttribute.No;

                AddTypeAttributes(type, toolboxBrowsAttr);
            }
        }

        void AddTypeAttributes(Type type, params Attribute[] attribs) {
            // The callback adds the attributes later, when the builder handles this type.
            AddCallback(type, builder => { builder.AddCustomAttributes(attribs); });
        }
    }
}

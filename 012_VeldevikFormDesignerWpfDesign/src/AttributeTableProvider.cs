using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Windows.Design;

namespace Veldevik.FormDesigner.Wpf.Design
{
    using Microsoft.Windows.Design.Metadata;

    /// <summary>
    /// Implementation of <see cref="IProvideAttributeTable"/> interface. Used by WPF designer
    /// for dynamic loading of design-time attributes for standard classes.
    /// </summary>
    internal class AttributeTableProvider : IProvideAttributeTable
    {
        public AttributeTable AttributeTable
        {
            get
            {
                // A new builder is made on every get, so each read rescans the assembly.
                return new ControlsAttributeTableBuilder().CreateTable();
            }
        }
    }

    /// <summary>
    /// Design-time attributes for Veldevik Form Designer control.
    /// </summary>
    public class ControlsAttributeTableBuilder : AttributeTableBuilder
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlsAttributeTableBuilder"/>
        /// class.
        /// </summary>
        public ControlsAttributeTableBuilder()
        {
            var mainTypes = new HashSet<Type> { typeof(FormDesignerControl),
                typeof(PropertyGrid.PropertyGridControl),
                typeof(Outline.OutlineControl),
                typeof(Toolbox.ToolboxControl)
            };

            var frameworkElementType = typeof(FrameworkElement);

            // Every main type lives in one assembly, so taking the first element's assembly is
            // enough to find all of them; a main type moved to another assembly would no longer be
            // matched by the scan.
            var assembly = mainTypes.First().Assembly;

            // IsSubclassOf excludes FrameworkElement itself and covers only classes, so non-visual
            // public types get no attributes at all.
            var publicAssemblyTypes = assembly.GetTypes().Where(x => x.IsPublic && x.IsSubclassOf(frameworkElementType));

            foreach (var type in publicAssemblyTypes)
            {
                // Public controls outside the four main ones are explicitly marked No so they stay
                // hidden from the designer's toolbox.
                var toolboxBrowsable =
                    mainTypes.Contains(type) ? ToolboxBrowsableAttribute.Yes : ToolboxBrowsableAttribute.No;

                AddTypeAttributes(
                    type,
                    toolboxBrowsable);
            }
        }
        #endregion

        #region Other Private Methods

        /// <summary>
        /// Adds the type attributes.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="attribs">The attribs.</param>
        private void AddTypeAttributes(
           Type type,
           params Attribute[] attribs)
        {
            // The callback defers attaching the attributes until the designer asks for metadata on
            // that type.
            this.AddCallback(
                type,
                b =>
                {
                    b.AddCustomAttributes(attribs);
                });
        }
        #endregion
    }
}

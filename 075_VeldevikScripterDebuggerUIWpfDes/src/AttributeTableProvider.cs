/*
 * Supplies the WPF designer with the attribute table built by ControlsAttributeTableBuilder,
 * making a new one on each read.
 */
using Microsoft.Windows.Design.Metadata;

namespace Veldevik.Scripter.Debugger.UI.Wpf.Design;

internal class AttributeTableProvider : IProvideAttributeTable
{
    public AttributeTable AttributeTable
    {
        get
        {
            return new ControlsAttributeTableBuilder().CreateTable();
        }
    }
}

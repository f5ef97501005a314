/*
 * Decides which public controls of the debugger UI assembly the WPF designer toolbox shows. The
 * constructor does all the work: it scans the assembly for FrameworkElement subclasses and
 * registers an attribute callback for each one. Types in the allowed set get ToolboxBrowsable Yes,
 * and every other scanned type gets No.
 */
using System.Windows;
using System.Collections.Generic;
using System;
using System.Windows.Controls;
using System.Linq;
using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Metadata;

namespace Veldevik.Scripter.Debugger.UI.Wpf.Design;

/// <summary>
/// Controls attribute table builder
/// </summary>
public class ControlsAttributeTableBuilder : AttributeTableBuilder
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ControlsAttributeTableBuilder"/> class.
    /// </summary>
    public ControlsAttributeTableBuilder()
    {
        // Only these types appear in the toolbox; adding a control here is what makes it
        // browsable.
        HashSet<Type> allowedComponents = new HashSet<Type>
        {
            typeof(Breakpoints), typeof(CallStack),
            typeof(Errors), typeof(Locals), typeof(Output),
            typeof(Threads), typeof(Watches),
            typeof(DebuggerControlToolbar),
        };

        Type frameworkElementType = typeof(FrameworkElement);

        // The set is used only to find the assembly. Nested and non-public types are skipped and
        // get no attribute at all.
        IEnumerable<Type> types = allowedComponents.First().Assembly.GetTypes()
            .Where(x => x.IsPublic && x.IsSubclassOf(frameworkElementType));
        foreach(Type type in types)
        {
            ToolboxBrowsableAttribute attribute =
                allowedComponents.Contains(type) ?
                    ToolboxBrowsableAttribute.Yes : ToolboxBrowsableAttribute.No;
            AddTypeAttributes(type, attribute);
        }
    }

    private void AddTypeAttributes(Type type, params Attribute[] attribs)
    {
        // The attributes are added through a callback on the builder rather than placed on the
        // type directly.
        AddCallback(type, (AttributeCallbackBuilder builder) =>
        {
            builder.AddCustomAttributes(attribs);
        });
    }
}

// Stand-in for Visual Studio's Microsoft.Windows.Design.ToolboxBrowsableAttribute (WPF designer
// extensibility, not on NuGet): whether a control is offered in the designer's toolbox.
using System;

namespace Microsoft.Windows.Design
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ToolboxBrowsableAttribute : Attribute
    {
        public static readonly ToolboxBrowsableAttribute Yes = new ToolboxBrowsableAttribute(true);

        public static readonly ToolboxBrowsableAttribute No = new ToolboxBrowsableAttribute(false);

        public ToolboxBrowsableAttribute(bool browsable)
        {
            Browsable = browsable;
        }

        public bool Browsable { get; }
    }
}

using System.Drawing.Design;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// The designer's toolbox service, backed by a toolbox control.
    /// </summary>
    public interface IToolboxServiceExtended : IToolboxService
    {
        IToolboxControl ToolboxControl { get; set; }
    }
}

using System.ComponentModel.Design;
using System.Windows.Forms.Design;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// Designer options of the form designer: the Windows Forms designer's options (grid, snap lines,
    /// smart tags ...) under "WindowsFormsDesigner\General".
    /// </summary>
    public class ExtendedDesignerOptionService : WindowsFormsDesignerOptionService
    {
    }
}

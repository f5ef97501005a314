namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// The property grid bound to a form designer's selection.
    /// </summary>
    public interface IPropertyGridControl
    {
        IFormDesignerControl FormDesignerControl { get; set; }

        object[] SelectedObjects { get; set; }
    }
}

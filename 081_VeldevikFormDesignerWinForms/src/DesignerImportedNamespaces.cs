namespace Veldevik.FormDesigner.WinForms
{
/// <summary>
/// Represents a collection of default namespace declarations for form designers.
/// </summary>
public class DesignerImportedNamespaces
{
    /// <summary>
    /// A <see cref="DesignerImportedNamespaces"/> object representing default namespaces
    /// for code written with Visual Basic.
    /// <seealso href="http://msdn.microsoft.com/en-us/library/h826s7ky.aspx"/>
    /// </summary>
    public static readonly DesignerImportedNamespaces DefaultForVisualBasic =
        new DesignerImportedNamespaces(
            "Microsoft.VisualBasic",
            "Microsoft.VisualBasic.VBMath",
            "System",
            "System.Collections",
            "System.Collections.Generic",
            "System.Data",
            "System.Drawing",
            "System.Diagnostics",
            "System.Windows.Forms",
            "System.Linq",
            "System.Xml.Linq",
            "System.Threading.Tasks");

    /// <summary>
    /// Initializes a new instance of the <see cref="DesignerImportedNamespaces" /> class using the
    /// specified array of namespaces.
    /// </summary>
    /// <param name="namespaces">
    /// An array of strings containing the namespaces to import by default
    /// when compiling designer code.
    /// </param>
    public DesignerImportedNamespaces(params string[] namespaces)
    {
        // The array is kept by reference, so a caller that changes it later also changes
        // Namespaces, including for the shared default.
        Namespaces = namespaces;
    }

    /// <summary>
    /// Gets the collection of namespaces imported by default in designer code.
    /// </summary>
    public string[] Namespaces
    {
        get;
        private set;
    }
}
}

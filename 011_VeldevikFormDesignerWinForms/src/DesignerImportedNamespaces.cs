namespace Veldevik.FormDesigner.WinForms;

/// <summary>
/// Represents imported namespaces.
/// </summary>
public class DesignerImportedNamespaces
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DesignerImportedNamespaces"/> class.
    /// </summary>
    /// <param name="namespaces">The namespaces.</param>
    public DesignerImportedNamespaces(params string[] namespaces)
    {
        // The array is kept by reference, so callers that change it afterwards also change
        // Namespaces.
        Namespaces = namespaces;
    }

    /// <summary>
    /// Gets the imported namespaces.
    /// </summary>
    public string[] Namespaces { get; private set; }

    /// <summary>
    /// Gets the default imported namespaces for Visual Basic.
    /// </summary>
    /// <value>The default <see cref="DesignerImportedNamespaces"/> instance.</value>
    public static readonly DesignerImportedNamespaces DefaultForVisualBasic = new(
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
        "System.Threading.Tasks"
        );
}

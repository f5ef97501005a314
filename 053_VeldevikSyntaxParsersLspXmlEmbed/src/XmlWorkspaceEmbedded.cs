/*
 * Workspace that switches server deployment to embedded mode and supplies the embedded locator.
 */
namespace Veldevik.Syntax.Parsers.Lsp.Xml.Embedded;

/// <summary>
/// Implements a class representing an embedded Xml server.
/// </summary>
/// <seealso cref="XmlWorkspace" />
public class XmlWorkspaceEmbedded : XmlWorkspace
{
    /// <summary>
    /// Initializes a new instance of the <see cref="XmlWorkspaceEmbedded"/> class.
    /// </summary>
    public XmlWorkspaceEmbedded()
    {
        // Setting the mode in the constructor puts every instance in embedded mode from
        // construction on.
        ServerDeploymentOptions.Mode = ServerDeploymentMode.Embedded;
    }

    /// <inheritdoc />
    protected override ServerLocator CreateServerLocator() => new XmlServerLocatorEmbedded();
}

using System;
using System.Globalization;

namespace Veldevik.FormDesigner.WinForms
{
/// <summary>
/// Represents a set of event data for <see cref="EditorFormDesignerDataSource.ResourceCultureAdded" />
/// and <see cref="WizardFormDesignerDataSource.ResourceCultureAdded" /> events.
/// </summary>
public class ResourceCultureAddedEventArgs : EventArgs
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ResourceCultureAddedEventArgs" /> class
    /// using the specified culture information and the path to the resource file associated
    /// with that culture.
    /// </summary>
    /// <param name="culture">Contains information about the culture.</param>
    /// <param name="resourceFileName">The path to the resource file associated with the specified culture.</param>
    public ResourceCultureAddedEventArgs(
        CultureInfo culture,
        string resourceFileName)
    {
        // Neither value is checked for null.
        Culture = culture;
        ResourceFileName = resourceFileName;
    }

    /// <summary>
    /// Gets the object containing information about the culture which was added.
    /// </summary>
    /// <value>A <see cref="CultureInfo" /> instance.</value>
    public CultureInfo Culture
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the path to the resource file corresponding to the culture which was added.
    /// </summary>
    /// <value>A resource file corresponding to the culture which was added.</value>
    public string ResourceFileName
    {
        get;
        private set;
    }
}
}

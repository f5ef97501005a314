using System;
using System.Collections.Generic;
using System.Globalization;

namespace Veldevik.FormDesigner.WinForms;

/// <summary>
/// Provides data about the <see cref="IFormDesignerDataSource.DiscoverTypesForBaseType">IFormDesignerDataSource.DiscoverTypesForBaseType</see> event.
/// </summary>
public class TypeDiscoveryEventArgs : EventArgs
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TypeDiscoveryEventArgs"/> class.
    /// </summary>
    /// <param name="baseType">The base type.</param>
    /// <param name="excludeGlobalTypes">Indicates whether to exclude global types.</param>
    public TypeDiscoveryEventArgs(Type baseType, bool excludeGlobalTypes)
    {
        BaseType = baseType;
        ExcludeGlobalTypes = excludeGlobalTypes;
    }

    /// <summary>
    /// Gets the base type.
    /// </summary>
    public Type BaseType { get; private set; }

    /// <summary>
    /// Gets a value indicating whether to exclude global types.
    /// </summary>
    public bool ExcludeGlobalTypes { get; private set; }

    /// <summary>
    /// Gets or sets the types currently discovered by the event handler.
    /// </summary>
    public Type[] DiscoveredTypes { get; set; }
}

/// <summary>
/// Provides data for the <see cref="IFormDesignerDataSource.ResourceCultureAdded"/>
/// event.
/// </summary>
public class ResourceCultureAddedEventArgs : EventArgs
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ResourceCultureAddedEventArgs"/> class.
    /// </summary>
    /// <param name="culture">The culture.</param>
    /// <param name="resourceFileName">Name of the resource file.</param>
    public ResourceCultureAddedEventArgs(CultureInfo culture, string resourceFileName)
    {
        Culture = culture;
        ResourceFileName = resourceFileName;
    }

    /// <summary>
    /// Gets the culture.
    /// </summary>
    public CultureInfo Culture { get; private set; }

    /// <summary>
    /// Gets the name of the resource file.
    /// </summary>
    public string ResourceFileName { get; private set; }
}

/// <summary>
/// Provides data about the <see
/// cref="FormDesignerViewBase.PlaceToolboxItemAtDefaultLocation"/> event.
/// </summary>
public class PlaceToolboxItemAtDefaultLocationEventArgs : EventArgs
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PlaceToolboxItemAtDefaultLocationEventArgs"/>
    /// class.
    /// </summary>
    /// <param name="item">The item.</param>
    public PlaceToolboxItemAtDefaultLocationEventArgs(System.Drawing.Design.ToolboxItem item)
    {
        Item = item;
    }

    /// <summary>
    /// Gets the item.
    /// </summary>
    public System.Drawing.Design.ToolboxItem Item { get; private set; }

    /// <summary>
    /// Gets or sets a value indicating whether the event listener handles placing the
    /// toolbox item.
    /// </summary>
    /// <value><c>true</c> if handled; otherwise, <c>false</c>.</value>
    public bool Handled { get; set; }
}

/// <summary>
/// Provides data for the <see
/// cref="FormDesignerViewBase.DesignerLoadingError"/>
/// event.
/// </summary>
public class DesignerLoadingErrorEventArgs : EventArgs
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DesignerLoadingErrorEventArgs"/> class.
    /// </summary>
    /// <param name="errors">The designer compiler errors.</param>
    public DesignerLoadingErrorEventArgs(IEnumerable<DesignerCompilerError> errors)
    {
        // Each constructor sets only one of Errors or Message; the other stays null, so handlers
        // must check both.
        Errors = errors;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DesignerLoadingErrorEventArgs"/> class.
    /// </summary>
    /// <param name="message">The message.</param>
    public DesignerLoadingErrorEventArgs(string message)
    {
        Message = message;
    }

    /// <summary>
    /// Gets the errors.
    /// </summary>
    public IEnumerable<DesignerCompilerError> Errors
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the message.
    /// </summary>
    public string Message
    {
        get;
        private set;
    }
}

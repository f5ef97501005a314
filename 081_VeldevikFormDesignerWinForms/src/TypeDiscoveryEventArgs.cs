using System;
using System.Dynamic;

namespace Veldevik.FormDesigner.WinForms
{
/// <summary>
/// Represents a set of event data for type discovery events.
/// </summary>
public class TypeDiscoveryEventArgs : EventArgs
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TypeDiscoveryEventArgs" /> class with the
    /// specified base type and the global types excluding property.
    /// </summary>
    /// <param name="baseType">The search base type.</param>
    /// <param name="excludeGlobalTypes">If set to <c>true</c> global types are excluded.</param>
    public TypeDiscoveryEventArgs(Type baseType, bool excludeGlobalTypes)
    {
        // DiscoveredTypes starts as null; a handler is expected to set it.
        BaseType = baseType;
        ExcludeGlobalTypes = excludeGlobalTypes;
    }

    /// <summary>
    /// Gets the specified or derived search <see cref="Type" />.
    /// </summary>
    /// <value>The specified or derived search base type.</value>
    public Type BaseType
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets a value indicating whether global types are excluded.
    /// </summary>
    /// <value><c>true</c> if global types are excluded; otherwise, <c>false</c>.</value>
    public bool ExcludeGlobalTypes
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets or sets the discovered toolbox item types.
    /// </summary>
    /// <value>An array of discovered toolbox item types.</value>
    public Type[] DiscoveredTypes
    {
        get;
        set;
    }
}
}

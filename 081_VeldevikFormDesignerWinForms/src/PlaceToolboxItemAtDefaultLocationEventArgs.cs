using System;
using System.Dynamic;
using System.Drawing.Design;

namespace Veldevik.FormDesigner.WinForms
{
/// <summary>
/// Represents a set of event data for toolbox events.
/// </summary>
public class PlaceToolboxItemAtDefaultLocationEventArgs : EventArgs
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PlaceToolboxItemAtDefaultLocationEventArgs" />
    /// class using the specified toolbox item.
    /// </summary>
    /// <param name="item">The toolbox item.</param>
    public PlaceToolboxItemAtDefaultLocationEventArgs(
        ToolboxItem item)
    {
        // Handled starts as false.
        Item = item;
    }

    /// <summary>
    /// Gets or sets a value indicating whether further processing is suppressed.
    /// </summary>
    /// <value><c>true</c> if further processing is suppressed; otherwise, <c>false</c>.</value>
    public bool Handled
    {
        get;
        set;
    }

    /// <summary>
    /// Gets the toolbox item.
    /// </summary>
    /// <value>
    /// An instance of the <see cref="ToolboxItem" /> corresponding to the Toolbox item double-clicked
    /// by the user.
    /// </value>
    public ToolboxItem Item
    {
        get;
        private set;
    }
}
}

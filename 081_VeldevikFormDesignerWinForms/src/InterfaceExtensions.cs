using System;
using System.ComponentModel.Design;
using System.Dynamic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Veldevik.FormDesigner.WinForms
{
/// <summary>
/// Represents a static collection of extension methods for a COM or .NET interface.
/// </summary>
public static class InterfaceExtensions
{
    /// <summary>
    /// Resolves the specified service from the specified service provider.
    /// </summary>
    /// <typeparam name="T">The type of the service.</typeparam>
    /// <param name="serviceProvider">An object that implements <see cref="IServiceProvider" />.</param>
    /// <returns>The requested service.</returns>
    public static T Resolve<T>(this IServiceProvider serviceProvider)
    {
        var serviceType = typeof(T);
        // The cast runs before the null check. If the provider returns an object of another type,
        // an InvalidCastException is thrown instead of the message below.
        var service = (T)serviceProvider.GetService(serviceType);
        if (service == null)
        {
            throw new Exception(string.Format(
                "Unable to resolve '{0}' service.",
                serviceType.FullName));
        }

        return service;
    }

    /// <summary>
    /// Tries to resolve the specified service from the specified service provider.
    /// </summary>
    /// <typeparam name="T">The type of the service.</typeparam>
    /// <param name="serviceProvider">An object that implements <see cref="IServiceProvider" />.</param>
    /// <returns>Requested service or <c>null</c> if the service is not found.</returns>
    public static T TryResolve<T>(this IServiceProvider serviceProvider)
        where T : class
    {
        // A null provider gives null here, whereas Resolve would throw on it.
        if (serviceProvider == null)
        {
            return null;
        }

        // The cast makes a service of the wrong type throw rather than return null.
        return (T)serviceProvider.GetService(typeof(T));
    }

    /// <summary>
    /// Returns an instance of a new designer created using the specified designer host.
    /// </summary>
    /// <typeparam name="T">The type of the designer.</typeparam>
    /// <param name="designerHost">The designer host to create the new designer using.</param>
    /// <returns>An instance of the component of the specified type.</returns>
    public static T CreateComponent<T>(this IDesignerHost designerHost)
        where T : System.ComponentModel.IComponent
    {
        // The component is created through the host, so the host can register and site it.
        return (T)designerHost.CreateComponent(typeof(T));
    }
}
}

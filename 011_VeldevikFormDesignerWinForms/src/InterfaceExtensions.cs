using System;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace Veldevik.FormDesigner.WinForms;

/// <summary>
/// Provides extension methods not specific to a VS instance.
/// </summary>
public static class InterfaceExtensions
{
    /// <summary>
    /// Resolves the specified service type.
    /// </summary>
    /// <typeparam name="T">The type of the service to resolve.</typeparam>
    /// <param name="serviceProvider">The service provider.</param>
    /// <returns>The resolved service.</returns>
    public static T Resolve<T>(this IServiceProvider serviceProvider)
    {
        // A null result and a missing service are treated alike; for value types the cast fails
        // before the null check is reached.
        var type = typeof(T);
        var service = (T)serviceProvider.GetService(type);

        if (service == null)
        {
            // Throws a plain Exception rather than a specific type, so callers can catch it only
            // broadly.
            throw new Exception($"Unable to resolve '{type.FullName}' service.");
        }

        return service;
    }

    /// <summary>
    /// Resolves the specified optional service type.
    /// </summary>
    /// <typeparam name="T">The type of the service to resolve.</typeparam>
    /// <param name="serviceProvider">The service provider.</param>
    /// <returns>The resolved service.</returns>
    public static T TryResolve<T>(this IServiceProvider serviceProvider)
        where T : class
    {
        // Unlike Resolve, a null provider is allowed here and yields null instead of throwing.
        if (serviceProvider == null)
        {
            return null;
        }

        return (T)serviceProvider.GetService(typeof(T));
    }

    /// <summary>
    /// Creates the designer component.
    /// </summary>
    /// <typeparam name="T">The type of the designer component to create.</typeparam>
    /// <param name="designerHost">The designer host.</param>
    public static T CreateComponent<T>(this IDesignerHost designerHost)
        where T : IComponent
    {
        // The host names and adds the component; this only casts the result to T.
        return (T)designerHost.CreateComponent(typeof(T));
    }
}

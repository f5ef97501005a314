/*
 * Minimal ISite that ties a component to a container under a name. It forwards every service
 * request to the supplied service container.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace Veldevik.FormDesigner.WinForms.PropertyGrid
{
    class PropertyGridSite : ISite
    {
        private IServiceContainer serviceContainer;

        public PropertyGridSite(IServiceContainer serviceContainer, IComponent component,
            IContainer container, string name)
        {
            this.serviceContainer = serviceContainer;
            Component = component;
            Container = container;
            Name = name;
        }

        public IComponent Component { get; private set; }

        public IContainer Container { get; private set; }

        public bool DesignMode { get; private set; }

        public string Name { get; set; }

        public object GetService(Type serviceType)
        {
            // Lookups are not resolved here; whatever the container returns, including null, is
            // passed back.
            return serviceContainer.GetService(serviceType);
        }
    }
}

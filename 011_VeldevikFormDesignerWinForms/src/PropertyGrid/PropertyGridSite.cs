/*
 * A component site whose GetService forwards every service request to the service container it was
 * given. Component and Container are fixed at construction. DesignMode is never assigned, so it
 * stays false, and Name can be changed at any time.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using Veldevik.Common;

namespace Veldevik.FormDesigner.WinForms.PropertyGrid
{
    internal class PropertyGridSite : ISite, IServiceProvider
    {
        private IServiceContainer serviceContainer;

        public PropertyGridSite(
            IServiceContainer serviceContainer,
            IComponent component,
            IContainer container,
            string? name)
        {
            this.serviceContainer = serviceContainer;
            Component = component;
            Container = container;
            Name = name;
        }

        public IComponent Component { get; private set; }

        public IContainer Container { get; private set; }

        public bool DesignMode { get; private set; }

        public string? Name { get; set; }

        public object GetService(Type serviceType)
        {
            return serviceContainer.GetService(serviceType);
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// The services and the design surface of one loaded form.
    /// </summary>
    public interface IFormDesignerHostContext : IDisposable
    {
        Control DesignerControl { get; }

        IDesignerHost DesignerHost { get; }

        IFormDesignerLoader DesignerLoader { get; }

        IEventBindingServiceExtended EventBindingService { get; }

        IComponent PrimarySelection { get; }

        IEnumerable<IComponent> SelectedComponents { get; set; }

        IServiceContainer ServiceContainer { get; }

        IFormDesignerDataSource Source { get; }

        IToolboxServiceExtended ToolboxService { get; }

        IResourceServiceExtended ResourceService { get; }

        IFormDesignerControl Owner { get; }

        void Save();

        void RaiseComponentChanged(object changedComponent);
    }
}

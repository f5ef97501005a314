using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// The form designer as the toolbox, outline, property grid and language services see it.
    /// </summary>
    public interface IFormDesignerControl
    {
        event EventHandler SelectionChanged;

        event EventHandler DesignerHostChanged;

        event EventHandler<ComponentEventArgs> ComponentAdded;

        event EventHandler<ComponentEventArgs> ComponentRemoved;

        event EventHandler<ComponentChangedEventArgs> ComponentChanged;

        IDesignerHost DesignerHost { get; }

        IServiceContainer ServiceContainer { get; }

        IFormDesignerCommands DesignerCommands { get; }

        IFormDesignerDataSource Source { get; set; }

        IToolboxControl ToolboxControl { get; set; }

        IComponent PrimarySelection { get; }

        IEnumerable<IComponent> SelectedComponents { get; set; }

        DesignerReferencedAssemblies ReferencedAssemblies { get; set; }

        DesignerImportedNamespaces ImportedNamespaces { get; set; }

        IDictionary<string, object> UserData { get; }

        bool IsModified { get; }

        void Save();

        void Reload();
    }
}

using System;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using Veldevik.FormDesigner.WinForms;

namespace Veldevik.FormDesigner.Languages.Tests
{
    /// <summary>
    /// The design surface with the services and the loader FormDesignerHostContext sets up for FormDesignerControl.
    /// </summary>
    internal sealed class DesignerHost : IDisposable
    {
        private readonly DesignSurfaceManager manager;

        public DesignerHost(IFormDesignerDataSource source)
        {
            Services = new ServiceContainer();
            manager = new DesignSurfaceManager(Services);
            Surface = manager.CreateDesignSurface();
            Host = (IDesignerHost)Surface.GetService(typeof(IDesignerHost));
            Services.AddService(typeof(IDesignerHost), Host);
            Services.AddService(typeof(INameCreationService), new NameCreationService());
            Services.AddService(typeof(IDesignerSerializationService), new DesignerSerializationService(Services));
            Services.RemoveService(typeof(DesignerOptionService));
            Services.AddService(typeof(DesignerOptionService), new ExtendedDesignerOptionService());
            Services.AddService(typeof(ComponentSerializationService), new CodeDomComponentSerializationService(Services));
            Services.AddService(typeof(IToolboxService), new ToolboxService(Host));
            Services.AddService(typeof(IMenuCommandService), new ExtendedMenuCommandService(Host, Services));
            Services.AddService(typeof(ITypeResolutionService), new TypeResolutionService(source.DesignedComponentAssembly));
            Services.AddService(typeof(IResourceService), new ResourceService(Services, source.OpenResourceStream));
            var language = FormFilesUtility.DetectLanguageFromFileName(source.DesignerFileName);
            var events = LanguageServices.CreateEventBindingService(language, Services, source, e => true);
            Services.AddService(typeof(IEventBindingService), events);
            Host.RemoveService(typeof(IEventBindingService));
            Host.AddService(typeof(IEventBindingService), events);

            Loader = new FormDesignerLoader(Services, DesignerReferencedAssemblies.DefaultForCSharp, DesignerImportedNamespaces.DefaultForVisualBasic,
                source.AssemblyResources, source.OpenUserCodeStreamForReading, (mode, culture) => source.OpenDesignerStream(mode), () => { },
                source.UserCodeLanguage, source.UserCodeFileName, source.DesignerFileName, source.DesignedComponentAssembly);
            Surface.Loaded += (o, e) => Errors = string.Join("\n", e.Errors.Cast<object>().Select(x => x is DesignerLoadingCompilerErrorsException c ? string.Join("\n", c.CompilerErrors) : x.ToString()));
            Surface.BeginLoad(Loader.Loader);
        }

        public string Errors { get; private set; } = string.Empty;

        public ServiceContainer Services { get; }

        public DesignSurface Surface { get; }

        public IDesignerHost Host { get; }

        public FormDesignerLoader Loader { get; }

        public void Dispose() => manager.Dispose();
    }
}

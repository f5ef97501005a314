/*
 * Loads a Windows Forms design surface from two source files, user code and designer code, and
 * writes it back, by plugging a language-specific parser and code provider into the
 * CodeDomDesignerLoader pipeline. BeginLoad either hands off to the supplied reload callback or
 * starts the base load. During the base load, Initialize registers localization support and Parse
 * reads both code streams, references the project's assemblies plus a generated resources
 * assembly, and records the event bindings, the partial flag and the form name. OnEndLoad then
 * applies the recorded bindings to the loaded components. On flush, Write restores the recorded
 * partial flag and name, removes a constructor and writes generated code through the designer
 * stream opener, which Save(StringBuilder) can redirect into memory.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Messaging;
using System.Reflection;
using System.Resources;
using System.Text;

using Veldevik.Common;
using Veldevik.Common.Projects.DotNet;

using Microsoft.VisualBasic;

namespace Veldevik.FormDesigner.WinForms
{
    public class FormDesignerLoader : CodeDomDesignerLoader, IFormDesignerLoader
    {
        /// <summary>
        /// Called by BeginLoad in place of the base load when a reload was noted during Save or is
        /// forced by the base loader.
        /// </summary>
        private readonly Action reloadFunc;
        private readonly IDesignedComponentAssemblyProvider designedComponentAssembly;
        private IEnumerable<DesignerAssemblyResources> assemblyResources;
        private CodeDomProvider codeDomProvider;
        private string designerCodeFileName;

        private DesignerImportedNamespaces importedNamespaces;
        private Language language;
        /// <summary>
        /// Filled by ParseCodeDOM and consumed by SetEventBindings at the end of a load, which then
        /// clears it.
        /// </summary>
        private EventBinding[] loadedEventBindings;
        /// <summary>
        /// Not readonly because Save(StringBuilder) swaps it temporarily. Write and
        /// LoadDesignerCode both go through it, so the swap decides where generated code lands and
        /// where designer code is read from.
        /// </summary>
        private OpenStreamDelegate openDesignerCodeStreamFunc;
        private OpenStreamForReadingDelegate openUserCodeStreamFunc;
        private DesignerReferencedAssemblies referencedAssemblies;
        private IServiceContainer serviceContainer;
        private string userCodeFileName;
        private IDesignerLoaderHost host;
        /// <summary>
        /// Set in Save when the base loader reports a pending reload, and checked by BeginLoad.
        /// </summary>
        private bool reloadPending;
        /// <summary>
        /// Captured after parsing and reapplied in PreprocessCodeDomBeforeSaving.
        /// </summary>
        private bool loadedFormIsPartial;
        /// <summary>
        /// Name of the last class across all parsed namespaces, or null if none was found.
        /// </summary>
        private string loadedFormName;

        public FormDesignerLoader(
            IServiceContainer serviceContainer,
            DesignerReferencedAssemblies referencedAssemblies,
            DesignerImportedNamespaces importedNamespaces,
            IEnumerable<DesignerAssemblyResources> assemblyResources,
            OpenStreamForReadingDelegate openUserCodeStreamFunc,
            OpenStreamDelegate openDesignerCodeStreamFunc,
            Action reloadFunc,
            Language language,
            string userCodeFileName,
            string designerCodeFileName,
            IDesignedComponentAssemblyProvider designedComponentAssembly)
        {
            this.userCodeFileName = userCodeFileName;
            this.designerCodeFileName = designerCodeFileName;
            this.designedComponentAssembly = designedComponentAssembly;
            this.serviceContainer = serviceContainer;
            this.referencedAssemblies = referencedAssemblies;
            this.importedNamespaces = importedNamespaces;
            this.assemblyResources = assemblyResources;
            this.openUserCodeStreamFunc = openUserCodeStreamFunc;
            this.openDesignerCodeStreamFunc = openDesignerCodeStreamFunc;
            this.reloadFunc = reloadFunc;

            // A null language is detected from the designer file name. With neither a language nor
            // a file name, null reaches CreateCodeProvider.
            if (language == null && !string.IsNullOrEmpty(designerCodeFileName))
                language = FormFilesUtility.DetectLanguageFromFileName(designerCodeFileName);

            this.language = language;
            this.codeDomProvider = FormFilesUtility.CreateCodeProvider(language, serviceContainer);
        }

        public bool IsModified => Modified;

        public DesignerLoader Loader => this;

        public IDesignerLoaderHost LoaderHost => base.LoaderHost;

        protected override CodeDomProvider CodeDomProvider => codeDomProvider;

        protected override ITypeResolutionService TypeResolutionService
            => serviceContainer.Resolve<ITypeResolutionService>();

        protected Language Language => language;

        protected DesignerReferencedAssemblies ReferencedAssemblies => referencedAssemblies;

        protected IEnumerable<DesignerAssemblyResources> AssemblyResources => assemblyResources;

        protected DesignerImportedNamespaces ImportedNamespaces => importedNamespaces;

        /// <summary>
        /// Fills target with generated designer code without touching the designer file. If Flush
        /// never calls Write, the stream stays null and the current designer file contents are
        /// appended instead, so target receives code on both paths.
        /// </summary>
        public void Save(StringBuilder target)
        {
            MemoryStream stream = null;
            OpenStreamDelegate saveOpenStreamFunc = openDesignerCodeStreamFunc;
            try
            {
                // The designer stream opener is swapped so Flush writes into a memory buffer
                // instead of the real designer file; the finally block restores it even if Save
                // throws. Reads still get the designer code (Mono's flush parses it again).
                openDesignerCodeStreamFunc = (mode, cultureInfo) => mode == StreamAccessMode.Read
                    ? saveOpenStreamFunc(mode, cultureInfo) : stream = new MemoryStream();
                Save();
            }
            finally
            {
                openDesignerCodeStreamFunc = saveOpenStreamFunc;
            }
            if (stream != null)
            {
                // The StreamWriter in Write encodes as UTF-8 by default, which matches this
                // decode. ToArray still works after that writer has closed the MemoryStream.
                target.Append(Encoding.UTF8.GetString(stream.ToArray()));
                stream.Close();
            }
            else
            {
                // This reads through the restored opener, so it gets the real designer stream.
                using (var reader = new StreamReader(openDesignerCodeStreamFunc.Invoke(StreamAccessMode.Read, CultureInfo.InvariantCulture)))
                    target.Append(reader.ReadToEnd());
            }
        }

        public void Save()
        {
            // Remembers a reload the base loader has queued, so the next BeginLoad calls
            // reloadFunc instead of loading in place.
            if (ReloadPending)
                reloadPending = true;

            Flush();
        }

        public override void BeginLoad(IDesignerLoaderHost host)
        {
            this.host = host;

            // .NET Core targets are rejected before any load or reload starts.
            if (referencedAssemblies.TargetFramework != null && referencedAssemblies.TargetFramework.IsDotNetCore)
                throw new InvalidOperationException(".NET Framework Form Designer can not design .NET Core forms");

            if (reloadPending || IsForceReload())
                reloadFunc();
            else
                base.BeginLoad(host);
        }

        protected override void OnEndLoad(bool successful, ICollection errors)
        {
            // Bindings are applied before base.OnEndLoad, so components already carry their
            // handler names when the base finishes the load.
            SetEventBindings();
            base.OnEndLoad(successful, errors);
        }

        protected virtual void AddLocalizationProvider()
        {
            IDesignerSerializationManager designerSerializationManager =
                (IDesignerSerializationManager)GetService(typeof(IDesignerSerializationManager));

            // Mono's System.Design does not implement CodeDomLocalizationProvider (its constructor throws
            // NotImplementedException); forms then load there without localization support.
            try
            {
                designerSerializationManager.AddSerializationProvider(
                    new CodeDomLocalizationProvider(host, CodeDomLocalizationModel.PropertyReflection));
            }
            catch (NotImplementedException)
            {
            }
        }

        protected override void Initialize()
        {
            AddLocalizationProvider();

            base.Initialize();
        }

        protected override CodeCompileUnit Parse()
            => ParseCodeDOM();

        /// <summary>
        /// Virtual so a subclass can supply another parser. The language, references, resources,
        /// namespaces and component assembly provider are all passed on.
        /// </summary>
        protected virtual Parser CreateParser()
            => LanguageServices.CreateParser(language, serviceContainer, referencedAssemblies, assemblyResources, importedNamespaces, designedComponentAssembly);

        protected override void Write(CodeCompileUnit unit)
        {
            // Runs first so the partial flag, the name and the constructor removal are reflected
            // in the generated text.
            PreprocessCodeDomBeforeSaving(unit);

            // A new code provider is created for each write and disposed here; it is separate from
            // the loader's own CodeDomProvider.
            using (StreamWriter w = new StreamWriter(
                    openDesignerCodeStreamFunc.Invoke(StreamAccessMode.Write, CultureInfo.InvariantCulture)))

            using (var codeProvider = FormFilesUtility.CreateCodeProvider(language, serviceContainer))
                 codeProvider.GenerateCodeFromCompileUnit(unit, w,
                 CodeGenerationUtility.GeneratorOptions);
        }

        private bool IsForceReload()
        {
            // The force-reload flag lives in a private BitVector32 field of BasicDesignerLoader,
            // read through reflection. Mono's BasicDesignerLoader has no such field; it keeps the
            // reload options (Force = 1) in its _reloadOptions field.
            var stateField = typeof(BasicDesignerLoader).GetField("_state", BindingFlags.Instance | BindingFlags.NonPublic);
            if (stateField == null)
                return ((int)typeof(BasicDesignerLoader).GetField("_reloadOptions", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(this) & (int)ReloadOptions.Force) != 0;
            var state = (BitVector32)stateField.GetValue(this);
            const int LoaderStateForceReload = 0x0100;
            return ((state.Data & LoaderStateForceReload) != 0);
        }

        /// <summary>
        /// Each name is first resolved against the search paths, framework path and base directory
        /// for the target framework. If that fails, the name is treated as a file path and read
        /// with AssemblyName.GetAssemblyName; any exception there leaves that reference out without
        /// notice. The resources assembly, when one was built, is referenced last.
        /// </summary>
        private void AddReferencedAssemblies(string resourcesAssemblyPath)
        {
            var resolver = new FormDesignerAssemblyReferenceResolver(
                referencedAssemblies.SearchPaths,
                referencedAssemblies.FrameworkPath,
                referencedAssemblies.BaseDirectory);

            foreach (string assemblyName in referencedAssemblies.AssemblyNames)
            {
                var resolved = resolver.TryResolveReferenceAssemblyName(assemblyName, null, true, referencedAssemblies.TargetFramework);
                if (resolved != null)
                    TypeResolutionService.ReferenceAssembly(resolved);
                else
                {
                    try
                    {
                        var basicReferenceName = AssemblyName.GetAssemblyName(assemblyName);
                        if (basicReferenceName != null)
                            TypeResolutionService.ReferenceAssembly(basicReferenceName);
                    }
                    catch { }
                }
            }

            if (resourcesAssemblyPath != null)
                TypeResolutionService.ReferenceAssembly(AssemblyName.GetAssemblyName(resourcesAssemblyPath));
        }

        private void DumpParserOutputs(string nrefactoryOutput, string roslynOutput)
        {
            if (!Directory.Exists(@"c:\temp\formdumps"))
                Directory.CreateDirectory(@"c:\temp\formdumps");
            if (nrefactoryOutput != null)
                File.WriteAllText(Path.Combine(@"c:\temp\formdumps", "nrefactory.cs"), nrefactoryOutput);
            File.WriteAllText(Path.Combine(@"c:\temp\formdumps", "roslyn.cs"), roslynOutput);
        }

        /// <summary>
        /// Takes the first type of the namespace whatever its kind; First throws if the namespace
        /// has no types.
        /// </summary>
        private CodeTypeDeclaration FindFirstFormInNamespace(CodeNamespace ns)
            => ns.Types.Cast<CodeTypeDeclaration>().First();

        /// <summary>
        /// Renders the unit as Visual Basic, whatever the loader's language is.
        /// </summary>
        private string GetCodeFromUnit(CodeCompileUnit unit)
        {
            VBCodeProvider generator = new VBCodeProvider();
            using (var writer = new StringWriter())
            {
                generator.GenerateCodeFromCompileUnit(unit, writer, new CodeGeneratorOptions());
                return writer.ToString();
            }
        }

        private string LoadDesignerCode()
        {
            using (StreamReader reader = new StreamReader(
                    openDesignerCodeStreamFunc.Invoke(StreamAccessMode.Read, CultureInfo.InvariantCulture)))

                return reader.ReadToEnd();
        }

        private string LoadUserCode()
        {
            using (StreamReader reader = new StreamReader(
                    openUserCodeStreamFunc.Invoke()))

                return reader.ReadToEnd();
        }

        /// <summary>
        /// Returns null when there are no resources, which AddReferencedAssemblies takes to mean
        /// that no extra assembly is referenced.
        /// </summary>
        private string MakeResourcesAssembly()
        {
            if (assemblyResources == null || !assemblyResources.Any())
                return null;
            
            return ResourcesAssemblyMaker.MakeResourcesAssembly(assemblyResources);
        }

        private void SerializeToFile(CodeCompileUnit unit, string extension)
        {
            var codeProvider = CodeDomProvider.CreateProvider("CSharp");

            var options = new CodeGeneratorOptions
            {
                BracingStyle = "C"
            };
        }

        /// <summary>
        /// Both files are read and parsed together. Assemblies are then registered with the type
        /// resolution service before the base loader deserializes the returned unit, so types named
        /// in the code can be resolved.
        /// </summary>
        private CodeCompileUnit ParseCodeDOM()
        {
            var parser = CreateParser();
                CodeCompileUnit result = parser?.ParseCode(
                    LoadUserCode(),
                    LoadDesignerCode(),
                    userCodeFileName,
                    designerCodeFileName);

            SerializeToFile(result, string.IsNullOrEmpty(userCodeFileName) ? string.Empty : Path.GetExtension(userCodeFileName));
            AddReferencedAssemblies(MakeResourcesAssembly());
            loadedEventBindings = parser.EventBindings;
            // True if any type in any namespace is partial. The comparison with true turns a null
            // result into false.
            loadedFormIsPartial = result?.Namespaces.Cast<CodeNamespace>().Any(x => x.Types.Cast<CodeTypeDeclaration>().Any(t => t.IsPartial)) == true;
            loadedFormName = result?.Namespaces.Cast<CodeNamespace>().SelectMany(x => x.Types.Cast<CodeTypeDeclaration>()).LastOrDefault(t => t.IsClass)?.Name;
            return result;
        }

        private CodeCompileUnit ParseCodeDOMAndVerify()
        {
            CodeCompileUnit result = ParseCodeDOM();

            string codeFromUnit = GetCodeFromUnit(result);
            DumpParserOutputs(null, codeFromUnit);

            return result;
        }

        private void PreprocessCodeDomBeforeSaving(CodeCompileUnit unit)
        {
            // Only the first namespace is examined, which assumes the serializer puts the form
            // there.
            CodeTypeDeclaration formType = FindFirstFormInNamespace(unit.Namespaces[0]);

            // Remove the default constructor (the one the serializer adds to call InitializeComponent;
            // Mono's serializer adds none):
            // Mono's CodeDomDesignerLoader writes the serialized type instead of merging it into the loaded
            // one as .NET's does, which drops "partial" (the user code holds the other half) and names the
            // type after the root component (a designer class named otherwise, Form1_Designer, keeps its name).
            formType.IsPartial |= loadedFormIsPartial;
            formType.Name = loadedFormName ?? formType.Name;
            var members = formType.Members;
            // Only the first constructor found is removed; any further constructors stay.
            var ctor = members.OfType<CodeConstructor>().FirstOrDefault();
            if (ctor != null)
                members.Remove(ctor);

            // Language-specific adjustments run last, after the name and the partial flag are
            // final.
            LanguageServices.PreprocessCodeDomBeforeSaving(language, formType);
        }

        /// <summary>
        /// Each binding is matched to a component by site name and to an event by name. A binding
        /// whose component or event is missing is skipped.
        /// </summary>
        private void SetEventBindings()
        {
            if (loadedEventBindings == null || !loadedEventBindings.Any())
                return;

            var components = LoaderHost.Container.Components;
            var service = serviceContainer.Resolve<IEventBindingService>();
            foreach (EventBinding binding in loadedEventBindings)
            {
                var component = components.Cast<IComponent>()
                    .FirstOrDefault(x => x.Site.Name == binding.ComponentName);
                if (component == null)
                    continue;

                var @event = TypeDescriptor.GetEvents(component).Cast<EventDescriptor>()
                    .FirstOrDefault(x => x.Name == binding.EventName);
                if (@event == null)
                    continue;

                // Setting the handler name through the event binding service's property is how the
                // handler is recorded on the component.
                service.GetEventProperty(@event).SetValue(component, binding.HandlerName);
            }

            // Cleared so that a later end of load without a fresh parse does not bind the same
            // handlers again.
            loadedEventBindings = null;
        }
    }
}

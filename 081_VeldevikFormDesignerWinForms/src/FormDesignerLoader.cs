/*
 * Loads a Windows Forms design surface from a user code file and its designer code file, and
 * writes the designer code back. The constructor picks the language and code provider from the
 * designer file name. BeginLoad either hands off to the reload callback or lets the CodeDom base
 * loader call Parse, which parses both files, references the needed assemblies and keeps the
 * parsed event bindings. OnEndLoad then attaches those bindings to the loaded components. Saving
 * runs Flush, whose Write removes the form constructor and regenerates the designer file through
 * the open-stream delegate.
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
using System.Reflection;

using Veldevik.Common.DotNet.Projects;

namespace Veldevik.FormDesigner.WinForms
{
	public class FormDesignerLoader : CodeDomDesignerLoader, IFormDesignerLoader
	{
		private readonly Action reloadFunc;
		private readonly IDesignedComponentAssemblyProvider designedComponentAssembly;
		private IEnumerable<DesignerAssemblyResources> assemblyResources;
		private CodeDomProvider _codeDomProvider;
		private string designerCodeFileName;
		private DesignerImportedNamespaces importedNamespaces;
		private Language language;
		private EventBinding[] loadedEventBindings;
		private OpenStreamDelegate openDesignerCodeStreamFunc;
		private OpenStreamForReadingDelegate openUserCodeStreamFunc;
		private DesignerReferencedAssemblies referencedAssemblies;
		private IServiceContainer serviceContainer;

		private string userCodeFileName;

		private IDesignerLoaderHost host;

		private bool reloadPending;

		public FormDesignerLoader(
			IServiceContainer serviceContainer,
			DesignerReferencedAssemblies referencedAssemblies,
			DesignerImportedNamespaces importedNamespaces,
			IEnumerable<DesignerAssemblyResources> assemblyResources,
			OpenStreamForReadingDelegate openUserCodeStreamFunc,
			OpenStreamDelegate openDesignerCodeStreamFunc,
			Action reloadFunc, string userCodeFileName,
			string designerCodeFileName, IDesignedComponentAssemblyProvider designedComponentAssembly)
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

			this.language = FormFilesUtility.DetectLanguageFromFileName(designerCodeFileName);
			_codeDomProvider = FormFilesUtility.CreateCodeProvider(language, serviceContainer);
		}

		public bool IsModified => Modified;

		public DesignerLoader Loader => this;

		public IDesignerLoaderHost LoaderHost => base.LoaderHost;

		protected override CodeDomProvider CodeDomProvider => _codeDomProvider;

		protected override ITypeResolutionService TypeResolutionService => serviceContainer.Resolve<ITypeResolutionService>();

		protected Language Language => language;

		protected DesignerReferencedAssemblies ReferencedAssemblies => referencedAssemblies;

		protected IEnumerable<DesignerAssemblyResources> AssemblyResources => assemblyResources;

		protected DesignerImportedNamespaces ImportedNamespaces => importedNamespaces;

		/// <summary>
		/// Swaps in a delegate that hands out a fresh memory stream, so Flush writes there, and
		/// restores the original delegate in the finally block even if saving throws. If Write
		/// never ran, the stream stays null and the current designer code is read through the
		/// original delegate instead. ToArray still works after Write's writer has closed the
		/// memory stream.
		/// </summary>
		public void Save(System.Text.StringBuilder target)
		{
			MemoryStream stream = null;
			var firstStreamFunc = openDesignerCodeStreamFunc;
			try
			{
				openDesignerCodeStreamFunc = (mode, cultureInfo2) => stream = new MemoryStream();
				Save();
			}
			finally
			{
				openDesignerCodeStreamFunc = firstStreamFunc;
			}
			if (stream != null)
			{
				target.Append(System.Text.Encoding.UTF8.GetString(stream.ToArray()));
				stream.Close();
			}
			else
			using (StreamReader reader = new StreamReader(openDesignerCodeStreamFunc(StreamAccessMode.Read, CultureInfo.InvariantCulture)))
			{
				target.Append(reader.ReadToEnd());
			}
		}

		public void Save()
		{
			// Copies the base loader's pending-reload flag into the field so that the next
			// BeginLoad goes to the reload callback instead of the normal load.
			if (ReloadPending)
				reloadPending = true;

			Flush();
		}

		public override void BeginLoad(IDesignerLoaderHost host)
		{
			this.host = host;

			// Only .NET Framework targets can be designed; a missing target framework is let
			// through.
			if (referencedAssemblies.TargetFramework != null &&
				referencedAssemblies.TargetFramework.IsDotNetCore)
			{
				throw new InvalidOperationException(".NET Framework Form Designer can not design .NET Core forms");
			}

			// A pending reload is handed entirely to the supplied callback, and the base load is
			// skipped.
			if (reloadPending || IsForceReload())
			{
				reloadFunc();
				return;
			}

			base.BeginLoad(host);
		}

		protected override void OnEndLoad(bool successful, ICollection errors)
		{
			// Bindings are applied while the loaded components are in the host's container, before
			// the base class completes the load.
			SetEventBindings();
			base.OnEndLoad(successful, errors);
		}

		protected virtual void AddLocalizationProvider()
		{
			// Adds a localization provider using the property reflection model before
			// base.Initialize runs, so localizable property values are serialized through it.
			var designerSerializationManager = (IDesignerSerializationManager)GetService(typeof(IDesignerSerializationManager));
			designerSerializationManager.AddSerializationProvider(new CodeDomLocalizationProvider(host, CodeDomLocalizationModel.PropertyReflection));
		
		}

		protected override void Initialize()
		{
			AddLocalizationProvider();
			base.Initialize();
		}

		protected override CodeCompileUnit Parse()
		{
			var result = ParseCodeDOM();
			return result;
		}

		protected virtual Parser CreateParser()
		{
			return LanguageServices.CreateParser(language, serviceContainer, referencedAssemblies, assemblyResources, importedNamespaces, designedComponentAssembly);
		}

		/// <summary>
		/// Removes the form constructor first, then generates the code with a separately created
		/// provider that is disposed after use. Disposing the writer also closes the stream that
		/// the delegate returned.
		/// </summary>
		protected override void Write(CodeCompileUnit unit)
		{
			PreprocessCodeDomBeforeSaving(unit);
			
			using (StreamWriter writer = new StreamWriter(openDesignerCodeStreamFunc(StreamAccessMode.Write, CultureInfo.InvariantCulture)))
			{
				using (var codeProvider = FormFilesUtility.CreateCodeProvider(language, serviceContainer))
				{
					codeProvider.GenerateCodeFromCompileUnit(unit, writer, CodeGenerationUtility.GeneratorOptions);
				}
			}
		}
		
		private bool IsForceReload()
		{
			// Reads the private state field of BasicDesignerLoader through reflection and reports
			// whether bit 256 of it is set.
			var state = (BitVector32)typeof(BasicDesignerLoader).GetField("_state", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(this);
			bool reloadTransactionNeeded = (state.Data & 256) != 0;
			return reloadTransactionNeeded;
		}

		private void AddReferencedAssemblies(string resourcesAssemblyPath)
		{
			// Each reference goes to the resolver first. If that returns null, the assembly name
			// is read straight from the path, and any failure there is swallowed so the remaining
			// references are still added.
			var assemblyNameResolver = new FormDesignerAssemblyReferenceResolver(referencedAssemblies.SearchPaths, referencedAssemblies.FrameworkPath, referencedAssemblies.BaseDirectory);
			foreach (var asemblyReferencePath in referencedAssemblies.AssemblyNames)
			{

				var assemblyName = assemblyNameResolver.TryResolveReferenceAssemblyName(asemblyReferencePath, null, true, null);
				if (assemblyName !=null)
					TypeResolutionService.ReferenceAssembly(assemblyName);
				else
				{
					try
					{
						var assembly = AssemblyName.GetAssemblyName(asemblyReferencePath);
						if (assembly != null)
							TypeResolutionService.ReferenceAssembly(assembly);
					}
					catch { }
				}
			}
			
			// The generated resources assembly, when there is one, is referenced after all other
			// assemblies.
			if (resourcesAssemblyPath != null)
			{
				TypeResolutionService.ReferenceAssembly(AssemblyName.GetAssemblyName(resourcesAssemblyPath));
			}
		}

		private CodeTypeDeclaration FindFirstFormInNamespace(CodeNamespace ns)
		{
			// First throws InvalidOperationException when the namespace declares no types.
			var result = ns.Types.Cast<CodeTypeDeclaration>().First();
			return result;
		}

		private string LoadDesignerCode()
		{
			using (StreamReader reader = new StreamReader(openDesignerCodeStreamFunc(StreamAccessMode.Read, CultureInfo.InvariantCulture)))
			{
				return reader.ReadToEnd();
			}
		}

		private string LoadUserCode()
		{
			using (StreamReader reader = new StreamReader(openUserCodeStreamFunc()))
			{
				return reader.ReadToEnd();
			}
		}

		private string MakeResourcesAssembly()
		{
			// With no resources, null is returned and no resources assembly gets referenced.
			if (assemblyResources == null || !assemblyResources.Any())
				return null;
			
			string resourcesAssemblyPath = (ResourcesAssemblyMaker.MakeResourcesAssembly(assemblyResources));
			return resourcesAssemblyPath;
		}

		private void SerializeToFile(CodeCompileUnit unit, string extension)
		{
			CodeDomProvider provider = CodeDomProvider.CreateProvider("CSharp");
			CodeGeneratorOptions options = new CodeGeneratorOptions();
			options.BracingStyle = "C";
		}

		private CodeCompileUnit ParseCodeDOM()
		{
			var parser = CreateParser();
			
			// The user code is read before the designer code. Without a parser, neither file is
			// read and the result is null.
			var parsedNrefactory = (parser != null) ? parser.ParseCode(LoadUserCode(), LoadDesignerCode(), userCodeFileName, designerCodeFileName) : null;
			SerializeToFile(parsedNrefactory, Path.GetExtension(userCodeFileName));
			// Assemblies are referenced during Parse, before the base loader deserializes the
			// unit, so type resolution can find the component types.
			AddReferencedAssemblies(MakeResourcesAssembly());
			// The bindings are held until OnEndLoad applies them.
			loadedEventBindings = parser?.EventBindings;
			return parsedNrefactory;
		}

		private void PreprocessCodeDomBeforeSaving(CodeCompileUnit unit)
		{
			// Expects the form to be the first type of the first namespace. Its first constructor
			// is removed so it is not written to the designer file; First throws if the form
			// declares none.
			var form = FindFirstFormInNamespace(unit.Namespaces[0]);

			var members = form.Members;
			var constructor = members.OfType<CodeConstructor>().First();
			members.Remove(constructor);

			LanguageServices.PreprocessCodeDomBeforeSaving(language, form);
		}

		private void SetEventBindings()
		{
			// Nothing is bound when the parser produced no bindings.
			if (loadedEventBindings == null || !loadedEventBindings.Any())
				return;

			var container = LoaderHost.Container;
			var components = container.Components;

			var eventBindingService = serviceContainer.Resolve<IEventBindingService>();
			foreach (var binding in loadedEventBindings)
			{
				// Components are matched by site name and events by event name, and bindings with
				// a missing component or event are skipped. The handler name is set through the
				// property that the event binding service returns for the event.
				var comp = components.Cast<IComponent>().FirstOrDefault(x => x.Site.Name == binding.ComponentName);
				if (comp != null)
				{
					var eventDesc = TypeDescriptor.GetEvents(comp).Cast<EventDescriptor>().FirstOrDefault(x => x.Name == binding.EventName);
					if (eventDesc != null)
					{
						var pd = eventBindingService.GetEventProperty(eventDesc);
						pd.SetValue(comp, binding.HandlerName);
					}
				}
			}
			// Clearing the array means a set of parsed bindings is applied in only one load.
			loadedEventBindings = null;
		}
	}
}

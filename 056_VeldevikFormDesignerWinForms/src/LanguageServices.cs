/*
 * Keeps a static registry that maps each Language to the LanguageService that handles it, and
 * forwards parsing, code generation, event binding, saving and file-naming requests to that
 * service. The registry is filled the first time the class is used. The static constructor loads
 * the Roslyn and TypeScript designer assemblies that sit beside this one with the same version and
 * public key token, then runs the type initializers of their public LanguageService subclasses.
 * Services can also be added at any time through AddService. Every forwarding method throws
 * through UnsupportedLanguage when the language has no service, so the default values they start
 * with are never returned on that path.
 */
using Veldevik.Common;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.IO;

namespace Veldevik.FormDesigner.WinForms
{
	/// <summary>
	/// Provides access to form designer language services.
	/// </summary>
	public static class LanguageServices
	{
		/// <summary>
		/// Gets supported language services.
		/// </summary>
		public static IDictionary<Language, LanguageService> Services { get; private set; }

		static LanguageServices()
		{
			// Created before InitializeLanguageServices runs, so the registry already exists for
			// any AddService call made during that step.
			Services = new Dictionary<Language, LanguageService>();

			InitializeLanguageServices();
		}

		/// <summary>
		/// Add language service.
		/// </summary>
		public static void AddService(Language language, LanguageService service)
		{
			// Indexer assignment replaces a service already registered for an equal language
			// instead of throwing, as Dictionary.Add would.
			Services[language] = service;
		}

		/// <summary>
		/// Tries to get supported language with specified name. Returns null if
		/// the are no suitable language service.
		/// </summary>
		public static Language TryGetSupportedLanguage(string name)
		{
			// Scans keys in dictionary order and returns the first whose Name matches with
			// ordinal, case-sensitive equality, so "csharp" does not find "CSharp".
			foreach (var x in Services.Keys)
			{
				if (x.Name == name)
				{
					return x;
				}
			}

			return null;
		}

		/// <summary>
		/// Tries to get supported language with specified source code file name extension. Returns null if
		/// the are no suitable language service.
		/// </summary>
		public static Language TryGetSupportedLanguageByExtension(string extension)
		{
			foreach (var x in Services.Keys)
			{
				// The comparison ignores case, so ".CS" finds a language whose Extension is ".cs".
				if (String.Compare(x.Extension, extension, true) == 0)
				{
					return x;
				}
			}

			return null;
		}

		/// <summary>
		/// Gets supported language with specified name.
		/// </summary>
		/// <remarks>
		/// Throws exceptions if the are no suitable language service.
		/// </remarks>
		public static Language GetSupportedLanguage(string name)
		{
			var result = TryGetSupportedLanguage(name);

			// UnsupportedLanguage always throws, so this method never returns null.
			if (result == null)
				UnsupportedLanguage(name);

			return result;
		}

		/// <summary>
		/// Gets the language service for form designer.
		/// </summary>
		public static Parser CreateParser(Language language, IServiceProvider serviceProvider, DesignerReferencedAssemblies referencedAssemblies, IEnumerable<DesignerAssemblyResources> assemblyResources, DesignerImportedNamespaces importedNamespaces, IDesignedComponentAssemblyProvider designedComponentAssembly)
		{
			LanguageService service;

			Parser result = null;

			// Same shape as every forwarding method below: look up the service, delegate to it, or
			// throw for an unregistered language. A null language makes TryGetValue throw
			// ArgumentNullException before the lookup.
			if (Services.TryGetValue(language, out service))
			{
				result = service.CreateParser(serviceProvider, referencedAssemblies, assemblyResources, importedNamespaces, designedComponentAssembly);
			}
			else
			{
				UnsupportedLanguage(language.Name);
			}

			return result;
		}

		/// <summary>
		/// Creates the CodeDom provider.
		/// </summary>
		public static CodeDomProvider CreateCodeProvider(Language language, IServiceProvider serviceProvider)
		{
			LanguageService service;

			CodeDomProvider result = null;

			if (Services.TryGetValue(language, out service))
			{
				result = service.CreateCodeProvider(serviceProvider);
			}
			else
			{
				UnsupportedLanguage(language.Name);
			}

			return result;
		}

		/// <summary>
		/// Creates the event binding service.
		/// </summary>
		public static IEventBindingServiceExtended CreateEventBindingService(Language language, IServiceContainer serviceContainer,
			IFormDesignerDataSource source, Func<NavigateToUserMethodRequestedEventArgs, bool> showUserCodeFunc)
		{
			LanguageService service;

			IEventBindingServiceExtended result = null;

			if (Services.TryGetValue(language, out service))
			{
				result = service.CreateEventBindingService(serviceContainer, source, showUserCodeFunc);
			}
			else
			{
				UnsupportedLanguage(language.Name);
			}

			return result;
		}

		/// <summary>
		/// Gets the name of the designed class from the user code file name in a source tree.
		/// </summary>
		public static string GetDesignedClassName(Language language, string userCodeFileName)
		{
			LanguageService service;

			string result = String.Empty;

			if (Services.TryGetValue(language, out service))
			{
				result = service.GetDesignedClassName(userCodeFileName);
			}
			else
			{
				UnsupportedLanguage(language.Name);
			}

			return result;
		}

		/// <summary>
		/// Preprocess root form before saving it as a source code.
		/// </summary>
		public static void PreprocessCodeDomBeforeSaving(Language language, System.CodeDom.CodeTypeDeclaration rootForm)
		{
			LanguageService service;

			if (Services.TryGetValue(language, out service))
			{
				service.PreprocessCodeDomBeforeSaving(rootForm);
			}
			else
			{
				UnsupportedLanguage(language.Name);
			}
		}

		/// <summary>
		/// Saves differences in InitializeComponent method in source code.
		/// </summary>
		public static void SaveDifferencesInCode(Language language, IFormDesignerDataSource source, IFormDesignerLoader designerLoader,
			IFormDesignerControl designer)
		{
			LanguageService service;

			if (Services.TryGetValue(language, out service))
			{
				service.SaveDifferencesInCode(source, designerLoader, designer);
			}
			else
			{
				UnsupportedLanguage(language.Name);
			}
		}

		/// <summary>
		/// Strip header comment from source code.
		/// </summary>
		/// <returns>
		/// Length of stripped comment.
		/// </returns>
		public static int StripHeaderComment(Language language, string code)
		{
			LanguageService service;

			int result = 0;

			if (Services.TryGetValue(language, out service))
			{
				result = service.StripHeaderComment(code);
			}
			else
			{
				UnsupportedLanguage(language.Name);
			}

			return result;
		}

		/// <summary>
		/// Gets the name of the resource file.
		/// </summary>
		public static string GetResourceFileName(Language language, string resourcesClassName, string rootNamespace)
		{
			LanguageService service;

			string result = string.Empty;

			if (Services.TryGetValue(language, out service))
			{
				result = service.GetResourceFileName(resourcesClassName, rootNamespace);
			}
			else
			{
				UnsupportedLanguage(language.Name);
			}

			return result;
		}

		/// <summary>
		/// Gets the assembly resources parameters.
		/// </summary>
		public static void GetAssemblyResourcesParameters(Language language, out string resourcesDirectoryName,
			out string projectFileExtension)
		{
			// Both outs are assigned first because the compiler cannot see that
			// UnsupportedLanguage never returns, and the else branch would otherwise leave them
			// unassigned.
			resourcesDirectoryName = string.Empty;
			projectFileExtension = string.Empty;

			LanguageService service;

			if (Services.TryGetValue(language, out service))
			{
				service.GetAssemblyResourcesParameters(out resourcesDirectoryName, out projectFileExtension);
			}
			else
			{
				UnsupportedLanguage(language.Name);
			}
		}

		/// <summary>
		/// Patches source code.
		/// </summary>
		public static string PatchSourceCode(Language language, string code)
		{
			LanguageService service;

			string result = string.Empty;

			if (Services.TryGetValue(language, out service))
			{
				result = service.PatchSourceCode(code);
			}
			else
			{
				UnsupportedLanguage(language.Name);
			}

			return result;
		}

		/// <summary>
		/// Gets the root namespace from project file.
		/// </summary>
		public static string GetRootNamespaceFromProjectFile(Language language, string projectFilePath)
		{
			LanguageService service;

			string result = string.Empty;

			if (Services.TryGetValue(language, out service))
			{
				result = service.GetRootNamespaceFromProjectFile(projectFilePath);
			}
			else
			{
				UnsupportedLanguage(language.Name);
			}

			return result;
		}

		/// <summary>
		/// Throws exception when problem is detected.
		/// </summary>
		public static void ReportError(string message)
		{
			// The hint naming the two optional companion assemblies is appended only while a
			// debugger is attached; in every case a plain Exception is thrown.
			if (Debugger.IsAttached)
			{
				message += "\r\n" + @"Please consider adding reference to Veldevik.FormDesigner.Roslyn or Veldevik.FormDesigner.TypeScript to your project";
			}

			throw new Exception(message);
		}

		static void UnsupportedLanguage(string language)
		{
			var message = string.Format("Unkwnown language: {0}", language);
			ReportError(message);
		}

		static IList<Assembly> LoadDefaultAssemblies()
		{
			// Only these two assemblies are probed for language services; each is loaded by this
			// simple name plus the version suffix of the designer assembly.
			var assemblyNames = new[]
			{
				"Veldevik.FormDesigner.Roslyn",
				"Veldevik.FormDesigner.TypeScript"
			};

			return LoadNearbyAssemblies(assemblyNames);
		}

		static IList<Assembly> LoadNearbyAssemblies(string[] assemblyNames)
		{
			var result = new List<Assembly>();

			// Assemblies that fail to load are skipped, so the list can be empty and Services then
			// stays empty.
			foreach (var name in assemblyNames)
			{
				var assembly = TryLoadNearbyAssembly(name);

				if (assembly != null)
				{
					result.Add(assembly);
				}
			}

			return result;
		}

		static string GetVersion(string assemblyName)
		{
			// Example: for "Veldevik.FormDesigner.v7" the extension is ".v7", it starts with ".v"
			// and "7" parses, so ".v7" is returned. A name such as "Foo.Bar" yields ".Bar", fails
			// the check, and gives an empty string.
			var extension = Path.GetExtension(assemblyName);
			int dummy;
			if (!string.IsNullOrEmpty(extension) && extension.ToLower().StartsWith(".v")
				&& int.TryParse(extension.Substring(2), out dummy))
			{
				return extension;
			}

			return string.Empty;
		}

		static Assembly TryLoadNearbyAssembly(string assemblySimpleName)
		{
			var designerAssemblyName = typeof(LanguageServices).GetTypeInfo().Assembly.GetName();
			var designerName = designerAssemblyName.Name;
			var designerVersion = designerAssemblyName.Version;
			// Writes each token byte as two lowercase hex digits; an unsigned assembly gives an
			// empty token, which is replaced below by "null", the display-name form for no key.
			var designerPublicKeyToken = designerAssemblyName.GetPublicKeyToken().Aggregate(string.Empty, (s, b) => s + b.ToString("x2"));
			var versionPart = GetVersion(designerName);

			if (!string.IsNullOrEmpty(versionPart))
			{
				assemblySimpleName += versionPart;
			}

			if (string.IsNullOrEmpty(designerPublicKeyToken))
			{
				designerPublicKeyToken = "null";
			}

			// Builds a name such as "Veldevik.FormDesigner.Roslyn.v7, Version=<designer version>,
			// Culture=neutral, PublicKeyToken=<designer token>", so only a companion with the same
			// version and key matches.
			var executingAssemblyName = new AssemblyName(string.Format("{0}, Version={1}, Culture=neutral, PublicKeyToken={2}", assemblySimpleName, designerVersion, designerPublicKeyToken));

			try
			{
				return Assembly.Load(executingAssemblyName);
			}
			catch (Exception)
			{
				// Any load failure, such as a missing file, becomes null, so initialization goes
				// on without that language.
				return null;
			}
		}

		static void InitializeLanguageServices()
		{
			var assemblies = LoadDefaultAssemblies();

			foreach (var assembly in assemblies)
			{
				foreach (var type in assembly.GetTypes())
				{
					// Only public types whose direct base is LanguageService qualify, so deeper
					// subclasses are skipped. Invoking TypeInitializer runs the static constructor
					// without creating an instance.
					if (type.IsPublic && type.BaseType == typeof(LanguageService))
					{
						type.TypeInitializer.Invoke(null, null);
					}
				}
			}
		}
	}
}

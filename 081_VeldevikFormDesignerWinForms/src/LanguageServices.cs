using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Reflection;
using System.IO;
using System.Linq;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// Contains information about supported languages and services for this languages.
    /// </summary>
    public static class LanguageServices
    {
        /// <summary>
        /// Initializes static members of the <see cref="LanguageServices"/> class.
        /// </summary>
        static LanguageServices()
        {
            // The dictionary must exist before the language assemblies are scanned, because their
            // static constructors may call AddService, which writes into it.
            Services = new Dictionary<Language, LanguageService>();
            InitializeLanguageServices();
        }

        /// <summary>
        /// Gets collection of supported languages and services for this languages.
        /// </summary>
        public static IDictionary<Language, LanguageService> Services { get; private set; }

        /// <summary>
        /// Adds the service.
        /// </summary>
        /// <param name="language">The language.</param>
        /// <param name="service">The service.</param>
        public static void AddService(Language language, LanguageService service)
        {
            // The indexer replaces any service already registered for the language. A second
            // registration overrides the first and does not throw.
            Services[language] = service;
        }

        /// <summary>
        /// Tries the get supported language.
        /// </summary>
        /// <param name="name">The name.</param>
        public static Language TryGetSupportedLanguage(string name)
        {
            // Matching by name is a linear scan over the keys, so two languages with the same name
            // resolve to whichever one the dictionary enumerates first.
            foreach (var language in Services.Keys)
            {
                if (language.Name == name)
                {
                    return language;
                }
            }

            return null;
        }

        /// <summary>
        /// Looks up a language by file extension, ignoring case, for example ".CS" and ".cs" match.
        /// Returns null when no registered language matches.
        /// </summary>
        public static Language TryGetSupportedLanguageByExtension(string extension)
        {
            foreach (var language in Services.Keys)
            {
                if (string.Compare(language.Extension, extension, true) == 0)
                {
                    return language;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets supported language or issue error.
        /// </summary>
        /// <param name="name">Language name.</param>
        /// <returns>Language if any; if not, error.</returns>
        public static Language GetSupportedLanguage(string name)
        {
            // The null check is a fallback. UnsupportedLanguage always throws through ReportError,
            // so this method never returns null.
            var result = TryGetSupportedLanguage(name);
            if (result == null)
            {
                UnsupportedLanguage(name);
            }

            return result;
        }

        /// <summary>
        /// Every wrapper below follows the same pattern: it delegates to the registered service,
        /// and an unknown language throws through UnsupportedLanguage. The default result is only
        /// returned when the service itself returns it.
        /// </summary>
        public static Parser CreateParser(
            Language language,
            IServiceProvider serviceProvider,
            DesignerReferencedAssemblies referencedAssemblies,
            IEnumerable<DesignerAssemblyResources> assemblyResources,
            DesignerImportedNamespaces importedNamespaces,
            IDesignedComponentAssemblyProvider designedComponentAssembly)
        {
            LanguageService service;
            Parser result = null;
            // The lookup uses the Language instance as the dictionary key, so it depends on how
            // Language compares for equality, not just on its name.
            if (Services.TryGetValue(language, out service))
            {
                result = service.CreateParser(serviceProvider, referencedAssemblies, assemblyResources, importedNamespaces, designedComponentAssembly);
            }
            else
            {
                // language must not be null here, or reading Name throws NullReferenceException
                // before the intended error is raised.
                UnsupportedLanguage(language.Name);
            }

            return result;
        }

        /// <summary>
        /// Gets the <see cref="CodeDomProvider"/> for given language.
        /// </summary>
        /// <param name="language">The language.</param>
        /// <param name="serviceProvider"><see cref="IServiceProvider"/> for editing project (<see cref="IDesignerHost"/>, <see cref="ITypeResolutionService"/> and others).</param>
        /// <returns>The <see cref="CodeDomProvider"/> for given if found; if not, <c>null</c>.</returns>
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
        /// <param name="language">The language.</param>
        /// <param name="serviceContainer">Service container.</param>
        /// <param name="source">Form designer data source.</param>
        /// <param name="showUserCodeFunc">Function for navigating to user code.</param>
        /// <returns>The created event binding service.</returns>
        public static IEventBindingServiceExtended CreateEventBindingService(
            Language language,
            IServiceContainer serviceContainer,
            IFormDesignerDataSource source,
            Func<NavigateToUserMethodRequestedEventArgs, bool> showUserCodeFunc)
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
        /// Attempts to get designed class name by user code file name for given language.
        /// </summary>
        /// <param name="language">The language.</param>
        /// <param name="userCodeFileName">User code file name.</param>
        /// <returns>Designed class name if found; if not, empty string.</returns>
        public static string GetDesignedClassName(Language language, string userCodeFileName)
        {
            LanguageService service;
            string result = string.Empty;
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
        /// Perform additional actions before saving CodeDom to designer code file.
        /// </summary>
        /// <param name="language">The <see cref="Language"/>.</param>
        /// <param name="rootForm">CodeDom for root form.</param>
        public static void PreprocessCodeDomBeforeSaving(Language language, CodeTypeDeclaration rootForm)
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
        /// Saves differences in user code and code generated from editor data.
        /// </summary>
        /// <param name="language">The <see cref="Language"/>.</param>
        /// <param name="source">The <see cref="IFormDesignerDataSource"/> for getting file paths and name of the class.</param>
        /// <param name="designerLoader">The <see cref="IFormDesignerLoader"/> used for loading designer file.</param>
        /// <param name="designer">Instance of designer used to get generated code.</param>
        public static void SaveDifferencesInCode(Language language, IFormDesignerDataSource source, IFormDesignerLoader designerLoader, IFormDesignerControl designer)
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
        /// Removes header comment.
        /// </summary>
        /// <param name="language">Language used to determine how to remove header comment.</param>
        /// <param name="code">Source code of the class.</param>
        /// <returns>Modified source code.</returns>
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
        /// Gets resource file name which contains strings for specified class.
        /// </summary>
        /// <param name="language">The language.</param>
        /// <param name="resourcesClassName">Resources class name.</param>
        /// <param name="rootNamespace">Root namespace.</param>
        /// <returns>Name of resource file.</returns>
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
        /// Gets parameters required by AssemblyResources given language and assembly location.
        /// </summary>
        /// <param name="language">The language.</param>
        /// <param name="resourcesDirectoryName">Name of the resources directory.</param>
        /// <param name="projectFileExtension">Extension of the project file.</param>
        public static void GetAssemblyResourcesParameters(Language language, out string resourcesDirectoryName, out string projectFileExtension)
        {
            // The out parameters are assigned first because UnsupportedLanguage throws, and the
            // compiler still requires every out parameter to be assigned on every path.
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
        /// Customizes generated source code.
        /// </summary>
        /// <param name="language">Language used to determine how to customize generated code.</param>
        /// <param name="code">Generated source code.</param>
        /// <returns>Customized source code.</returns>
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
        /// Gets namespace from project file.
        /// </summary>
        /// <param name="language">The language.</param>
        /// <param name="projectFilePath">Path to projtect file.</param>
        /// <returns>Namespace.</returns>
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
        /// Reports an error.
        /// </summary>
        /// <param name="message">The error message.</param>
        public static void ReportError(string message)
        {
            // The extra hint is added only while a debugger is attached, so end users see just the
            // original message.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                message += "\r\nPlease consider adding reference to Veldevik.FormDesigner.Roslyn, Veldevik.FormDesigner.TypeScript or Veldevik.FormDesigner.Pyton to your project";
            }

            // ReportError always throws, so code after any call to it is never reached.
            throw new Exception(message);
        }

        /// <summary>
        /// Tries to load the specified assemblies, if found.
        /// </summary>
        /// <param name="assemblyNames">The assembly names.</param>
        /// <returns>List of loaded assemblies.</returns>
        public static IList<Assembly> LoadNearbyAssemblies(string[] assemblyNames)
        {
            // Assemblies that fail to load are skipped without error, so the list may be shorter
            // than assemblyNames or empty.
            var assemblies = new List<Assembly>();
            foreach (var assemblyName in assemblyNames)
            {
                var assembly = TryLoadNearbyAssembly(assemblyName);

                if (assembly != null)
                {
                    assemblies.Add(assembly);
                }
            }

            return assemblies;
        }

        /// <summary>
        /// Throws through ReportError, with the language name in the message.
        /// </summary>
        private static void UnsupportedLanguage(string language)
        {
            var message = string.Format("Unkwnown language: {0}", language);
            ReportError(message);
        }

        /// <summary>
        /// These language assemblies are optional. Those that are absent are skipped, leaving fewer
        /// registered languages.
        /// </summary>
        private static IList<Assembly> LoadDefaultAssemblies()
        {
            var defaultAssemblyNames = new string[] { "Veldevik.FormDesigner.Roslyn", "Veldevik.FormDesigner.TypeScript", "Veldevik.FormDesigner.Python" };
            return LoadNearbyAssemblies(defaultAssemblyNames);
        }

        /// <summary>
        /// Returns a version-style extension only when it is ".v" followed by an integer. For
        /// example, "Name.v2" gives ".v2", while "Name.Core" or "Name.vX" gives an empty string.
        /// </summary>
        private static string GetVersion(string assemblyName)
        {
            var ext = Path.GetExtension(assemblyName);
            // The comparison is lower-cased, so ".V2" is accepted as well as ".v2".
            if (!string.IsNullOrEmpty(ext) && ext.ToLower().StartsWith(".v"))
            {
                if (int.TryParse(ext.Substring(2), out _))
                {
                    return ext;
                }
            }

            return string.Empty;
        }

        private static Assembly TryLoadNearbyAssembly(string assemblySimpleName)
        {
            // The companion assemblies are loaded under this assembly's own version and public key
            // token, so they must be built and signed to match it.
            var assemblyName = typeof(LanguageServices).GetTypeInfo().Assembly.GetName();
            var name = assemblyName.Name;
            var version = assemblyName.Version;
            // Converts the public key token bytes to lowercase hex. An unsigned assembly has an
            // empty token, which produces an empty string here.
            var publicKeyTokenString = assemblyName.GetPublicKeyToken().Aggregate(string.Empty, (s, b) => s + b.ToString("x2"));

            // Carries this assembly's ".vN" suffix over to the companion name, so
            // "Veldevik.FormDesigner.Roslyn" becomes "Veldevik.FormDesigner.Roslyn.v2" when this
            // assembly ends in ".v2".
            var ext = GetVersion(name);
            if (!string.IsNullOrEmpty(ext))
            {
                assemblySimpleName += ext;
            }

            // An assembly display name needs the literal "null" for an unsigned assembly; an empty
            // token value is not accepted there.
            if (string.IsNullOrEmpty(publicKeyTokenString))
            {
                publicKeyTokenString = "null";
            }

            var assembly_name = new AssemblyName(string.Format("{0}, Version={1}, Culture=neutral, PublicKeyToken={2}", assemblySimpleName, version, publicKeyTokenString));
            try
            {
                // Any load failure, including a file that was not found or a version mismatch, is
                // swallowed, and the method returns null.
                return Assembly.Load(assembly_name);
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Runs during the static constructor, so an exception thrown here surfaces as a
        /// TypeInitializationException on the first use of LanguageServices.
        /// </summary>
        private static void InitializeLanguageServices()
        {
            var langServiceAssemblies = LoadDefaultAssemblies();
            foreach (var assembly in langServiceAssemblies)
            {
                foreach (var type in assembly.GetTypes())
                {
                    // Only public types that derive directly from LanguageService are considered.
                    // Types further down the hierarchy are ignored.
                    if (type.IsPublic && type.BaseType == typeof(LanguageService))
                    {
                        // Runs the type's static constructor explicitly. The language is
                        // registered only if that constructor calls AddService.
                        type.TypeInitializer.Invoke(null, null);
                    }
                }
            }
        }
    }
}

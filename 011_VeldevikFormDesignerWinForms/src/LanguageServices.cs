/*
 * Keeps a registry that maps each Language to a LanguageService and forwards every
 * language-specific operation to the registered service. The static constructor creates the
 * registry, then tries to load the default language assemblies that sit next to this one. For each
 * public type in them whose direct base is LanguageService, it runs that type's static
 * constructor; services enter the registry through AddService. Each forwarding method throws
 * through ReportError when the language has no service, so the default value it sets up is never
 * returned for an unknown language. Lookups by name compare exactly; lookups by extension ignore
 * case.
 */
using System;
using System.Collections.Generic;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Linq;
using System.Reflection;
using System.ComponentModel.Design;
using System.IO;

namespace Veldevik.FormDesigner.WinForms
{
    public static class LanguageServices
    {
        static LanguageServices()
        {
            // Assigned before the assemblies are scanned, so AddService calls made from the
            // service types' static constructors, which run synchronously during that scan, find
            // the dictionary.
            Services = new Dictionary<Language, LanguageService>();
            InitializeLanguageServices();
        }

        public static IDictionary<Language, LanguageService> Services
        {
            get;
            private set;
        }

        public static void AddService(Language language, LanguageService service)
        {
            // Assigning through the indexer replaces any service already registered for the
            // language instead of throwing.
            Services[language] = service;
        }

        public static Language TryGetSupportedLanguage(string name)
        {
            // Matches names case-sensitively, against registered languages only; the first match
            // wins, and null means no match.
            foreach (Language language in Services.Keys)
                if (language.Name == name)
                    return language;

            return null;
        }

        public static Language TryGetSupportedLanguageByExtension(string extension)
        {
            foreach (Language language in Services.Keys)
            {
                // The third argument makes the comparison ignore case, so "CS" and "cs" match the
                // same language.
                if (string.Compare(
                    language.Extension,
                    extension,
                    true) == 0)
                {
                    return language;
                }
            }

            return null;
        }

        public static Language GetSupportedLanguage(string name)
        {
            Language language = TryGetSupportedLanguage(name);

            // UnsupportedLanguage throws, so this method never returns null.
            if (language == null)
                UnsupportedLanguage(name);

            return language;
        }

        public static Parser CreateParser(Language language, IServiceProvider serviceProvider, DesignerReferencedAssemblies referencedAssemblies, System.Collections.Generic.IEnumerable<DesignerAssemblyResources> assemblyResources, DesignerImportedNamespaces importedNamespaces, IDesignedComponentAssemblyProvider designedComponentAssembly)
        {
            LanguageService languageService;
            Parser parser = null;

            // A null language makes the dictionary throw ArgumentNullException here, before the
            // unsupported-language path is reached. Every forwarding method below uses the same
            // lookup.
            if (Services.TryGetValue(language, out languageService))
            {
                parser = languageService.CreateParser(serviceProvider, referencedAssemblies, assemblyResources, importedNamespaces, designedComponentAssembly);
            }
            else
            {
                UnsupportedLanguage(language.Name);
            }

            return parser;
        }

        public static CodeDomProvider CreateCodeProvider(Language language, IServiceProvider serviceProvider)
        {
            LanguageService languageService;
            CodeDomProvider codeProvider = null;

            if (Services.TryGetValue(language, out languageService))
            {
                codeProvider = languageService.CreateCodeProvider(serviceProvider);
            }
            else
            {
                UnsupportedLanguage(language.Name);
            }

            return codeProvider;
        }

        public static IEventBindingServiceExtended CreateEventBindingService(Language language, IServiceContainer serviceContainer, IFormDesignerDataSource source, Func<NavigateToUserMethodRequestedEventArgs, bool> showUserCodeFunc)
        {
            LanguageService languageService;
            IEventBindingServiceExtended eventBindingService = null;

            if (Services.TryGetValue(language, out languageService))
            {
                eventBindingService = languageService.CreateEventBindingService(serviceContainer, source, showUserCodeFunc);
            }
            else
            {
                UnsupportedLanguage(language.Name);
            }

            return eventBindingService;
        }

        public static string GetDesignedClassName(Language language, string userCodeFileName)
        {
            LanguageService languageService;
            string className = string.Empty;

            if (Services.TryGetValue(language, out languageService))
            {
                className = languageService.GetDesignedClassName(userCodeFileName);
            }
            else
            {
                UnsupportedLanguage(language.Name);
            }

            return className;
        }

        public static void PreprocessCodeDomBeforeSaving(Language language, CodeTypeDeclaration rootForm)
        {
            LanguageService languageService;

            if (Services.TryGetValue(language, out languageService))
            {
                languageService.PreprocessCodeDomBeforeSaving(rootForm);
            }
            else
            {
                UnsupportedLanguage(language.Name);
            }
        }

        public static void SaveDifferencesInCode(Language language, IFormDesignerDataSource source, IFormDesignerLoader designerLoader, IFormDesignerControl designer)
        {
            LanguageService languageService;

            if (Services.TryGetValue(language, out languageService))
            {
                languageService.SaveDifferencesInCode(source, designerLoader, designer);
            }
            else
            {
                UnsupportedLanguage(language.Name);
            }
        }

        public static int StripHeaderComment(Language language, string code)
        {
            LanguageService languageService;
            int headerCommentLength = 0;

            if (Services.TryGetValue(language, out languageService))
            {
                headerCommentLength = languageService.StripHeaderComment(code);
            }
            else
            {
                UnsupportedLanguage(language.Name);
            }

            return headerCommentLength;
        }

        public static string GetResourceFileName(Language language, string resourcesClassName, string rootNamespace)
        {
            LanguageService languageService;
            string resourceFileName = string.Empty;

            if (Services.TryGetValue(language, out languageService))
            {
                resourceFileName = languageService.GetResourceFileName(resourcesClassName, rootNamespace);
            }
            else
            {
                UnsupportedLanguage(language.Name);
            }

            return resourceFileName;
        }

        public static void GetAssemblyResourcesParameters(Language language, out string resourcesDirectoryName, out string projectFileExtension)
        {
            // The compiler cannot see that UnsupportedLanguage always throws, so the out values
            // need a value on that branch too.
            resourcesDirectoryName = string.Empty;
            projectFileExtension = string.Empty;

            LanguageService languageService;

            if (Services.TryGetValue(language, out languageService))
            {
                languageService.GetAssemblyResourcesParameters(out resourcesDirectoryName, out projectFileExtension);
            }
            else
            {
                UnsupportedLanguage(language.Name);
            }
        }

        public static string PatchSourceCode(Language language, string code)
        {
            LanguageService languageService;
            string patchedCode = string.Empty;

            if (Services.TryGetValue(language, out languageService))
            {
                patchedCode = languageService.PatchSourceCode(code);
            }
            else
            {
                UnsupportedLanguage(language.Name);
            }

            return patchedCode;
        }

        public static string GetRootNamespaceFromProjectFile(Language language, string projectFilePath)
        {
            LanguageService languageService;
            string rootNamespace = string.Empty;

            if (Services.TryGetValue(language, out languageService))
            {
                rootNamespace = languageService.GetRootNamespaceFromProjectFile(projectFilePath);
            }
            else
            {
                UnsupportedLanguage(language.Name);
            }

            return rootNamespace;
        }

        public static void ReportError(string message)
        {
            // The hint about adding language assemblies is appended only while a debugger is
            // attached; the method always throws a plain Exception.
            if (System.Diagnostics.Debugger.IsAttached)
                message += "\r\nPlease consider adding reference to Veldevik.FormDesigner.Roslyn, Veldevik.FormDesigner.TypeScript or Veldevik.FormDesigner.Pyton to your project";

            throw new Exception(message);
        }

        public static IList<Assembly> LoadNearbyAssemblies(string[] assemblyNames)
        {
            // Each name is loaded through TryLoadNearbyAssembly. Names that fail to load are left
            // out, so the result can be shorter than the input, or empty.
            var languageServicesAssemblies = new List<Assembly>();

            foreach (var assemblyName in assemblyNames)
            {
                var assembly = TryLoadNearbyAssembly(assemblyName);
                if (assembly != null)
                {
                    languageServicesAssemblies.Add(assembly);
                }
            }

            return languageServicesAssemblies;
        }

        private static void UnsupportedLanguage(string language)
        {
            ReportError(string.Format("Unkwnown language: {0}", language));
        }

        private static IList<Assembly> LoadDefaultAssemblies()
        {
            return LoadNearbyAssemblies(new[]
            {
                "Veldevik.FormDesigner.Roslyn",
                "Veldevik.FormDesigner.TypeScript",
                "Veldevik.FormDesigner.Python"
            });
        }

        /// <summary>
        /// Returns the extension when it is ".v" (the "v" in either case) followed by an integer,
        /// and an empty string otherwise. Example: "Lib.v12" gives ".v12", and "Lib.Extra" gives an
        /// empty string.
        /// </summary>
        private static string GetVersion(string assemblyName)
        {
            var extension = Path.GetExtension(assemblyName);
            int version;
            if (!string.IsNullOrEmpty(extension) &&
                extension.ToLower().StartsWith(".v") &&
                int.TryParse(extension.Substring(2), out version))
            {
                return extension;
            }

            return string.Empty;
        }

        private static Assembly TryLoadNearbyAssembly(string assemblySimpleName)
        {
            // The target is named with this assembly's version and public key token, so only a
            // build matching this one is loaded.
            AssemblyName thisAssembly = typeof(LanguageServices).GetTypeInfo().Assembly.GetName();
            string thisAssemblyName = thisAssembly.Name;
            Version thisAssemblyVersion = thisAssembly.Version;
            // Each token byte becomes two lowercase hex digits. An unsigned assembly gives an
            // empty token, which is written as "null" in the display name below.
            string thisAssemblyPublicKeyToken = thisAssembly.GetPublicKeyToken().Aggregate(string.Empty, (s, b) => s + b.ToString("x2"));

            // A ".vN" suffix on this assembly's name is copied to the target name. Example: if
            // this assembly were named "Lib.v3", "Veldevik.FormDesigner.Roslyn" would be looked up
            // as "Veldevik.FormDesigner.Roslyn.v3".
            var version = GetVersion(thisAssemblyName);
            if (!string.IsNullOrEmpty(version))
            {
                assemblySimpleName += version;
            }

            if (string.IsNullOrEmpty(thisAssemblyPublicKeyToken))
                thisAssemblyPublicKeyToken = "null";

            var assemblyName = new AssemblyName(string.Format("{0}, Version={1}, Culture=neutral, PublicKeyToken={2}", assemblySimpleName, thisAssemblyVersion, thisAssemblyPublicKeyToken));
            try
            {
                // Any load failure yields null, so an absent language assembly is simply skipped.
                return Assembly.Load(assemblyName);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static void InitializeLanguageServices()
        {
            foreach (var asm in LoadDefaultAssemblies())
            {
                try
                {
                    // Only public types whose direct base is LanguageService qualify; deeper
                    // subclasses are not matched. Any exception silently ends the scan of that
                    // assembly, and the next assembly is tried.
                    foreach (Type t in asm.GetTypes())
                    {
                        if (t.IsPublic && t.BaseType == typeof(LanguageService))
                        {
                            t.TypeInitializer.Invoke(null, null);
                        }
                    }
                }
                catch
                {
                }
            }
        }
    }
}

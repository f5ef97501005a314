using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Veldevik.FormDesigner.Wpf
{
    /// <summary>
    /// Registry mapping each Language to its service. The static constructor fills it by loading the
    /// language assembly found next to this one (Veldevik.FormDesigner.Roslyn.Wpf), whose services register
    /// themselves from their static constructors.
    /// </summary>
    public static class LanguageServices
    {
        static LanguageServices()
        {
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
            Services[language] = service;
        }

        /// <summary>
        /// Case-insensitive match of the extension (".cs", ".vb"); null when no language has it.
        /// </summary>
        public static Language TryGetSupportedLanguageByExtension(string extension)
        {
            foreach (Language language in Services.Keys)
            {
                if (string.Compare(language.Extension, extension, true) == 0)
                    return language;
            }

            return null;
        }

        public static CodeDomProvider CreateCodeProvider(Language language)
        {
            return GetService(language).CreateCodeProvider();
        }

        public static IEventHandlerService CreateEventHanderService(Language language, FormDesignerControl formDesigner)
        {
            return GetService(language).CreateEventHanderService(formDesigner);
        }

        /// <summary>
        /// Always throws. The reference hint is appended only while a debugger is attached.
        /// </summary>
        public static void ReportError(string message)
        {
            if (System.Diagnostics.Debugger.IsAttached)
                message += "\r\nPlease consider adding reference to Veldevik.FormDesigner.Roslyn.Wpf to your project";

            throw new Exception(message);
        }

        private static LanguageService GetService(Language language)
        {
            if (language == null || !Services.TryGetValue(language, out var service))
            {
                ReportError(string.Format("Unkwnown language: {0}", language?.Name));
                return null;
            }

            return service;
        }

        /// <summary>
        /// Siblings must share this assembly's version and key token, otherwise the load fails and null is
        /// returned.
        /// </summary>
        private static Assembly TryLoadNearbyAssembly(string assemblySimpleName)
        {
            AssemblyName thisAssembly = typeof(LanguageServices).GetTypeInfo().Assembly.GetName();
            string thisAssemblyPublicKeyToken = (thisAssembly.GetPublicKeyToken() ?? new byte[0]).Aggregate(string.Empty, (s, b) => s + b.ToString("x2"));
            if (string.IsNullOrEmpty(thisAssemblyPublicKeyToken))
                thisAssemblyPublicKeyToken = "null";

            var assemblyName = new AssemblyName(string.Format("{0}, Version={1}, Culture=neutral, PublicKeyToken={2}", assemblySimpleName, thisAssembly.Version, thisAssemblyPublicKeyToken));
            try
            {
                return Assembly.Load(assemblyName);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Runs the static constructor of each public direct LanguageService subclass, which calls
        /// AddService. Any failure in an assembly is swallowed, so that language stays unregistered.
        /// </summary>
        private static void InitializeLanguageServices()
        {
            var asm = TryLoadNearbyAssembly("Veldevik.FormDesigner.Roslyn.Wpf");
            if (asm == null)
                return;

            try
            {
                foreach (Type t in asm.GetTypes())
                {
                    if (t.IsPublic && t.BaseType == typeof(LanguageService))
                        System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                }
            }
            catch
            {
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Reflection;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// List of designers.
    /// </summary>
    public static class ComponentDesigners
    {
        /// <summary>
        /// Gets or sets an array
        /// types of designers that should override designers
        /// containing in designer assemblies
        /// </summary>
        public static string[] OverridenTypes { get; set; } = new string[] { "System.Windows.Forms.Design.TableLayoutPanelDesigner" };

        /// <summary>
        /// Designers is created before the scan so InitializeDesigners can write into it. Any
        /// failure while loading or scanning assemblies surfaces as a type initialization exception
        /// on first use of the class.
        /// </summary>
        static ComponentDesigners()
        {
            Designers = new Dictionary<string, Type>();
            InitializeDesigners();
        }

        /// <summary>
        /// Gets the dictionary of designers. Key is desired type,
        /// value is designer type.
        /// </summary>
        public static IDictionary<string, Type> Designers
        {
            get;
            private set;
        }

        /// <summary>
        /// Adds a desired type and designer type to the
        /// a dictionary of designers.
        /// </summary>
        /// <param name="desiredType"></param>
        /// <param name="designer"></param>
        public static void AddDesigner(string desiredType, Type designer)
        {
            // The indexer replaces an existing entry, so a later call for the same desired type
            // wins over a scanned designer.
            Designers[desiredType] = designer;
        }

        /// <summary>
        /// Gets a desired type in type out variable
        /// associated with passed desired type.
        /// Returns true if designer was found.
        /// </summary>
        /// <param name="desiredType"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool GetDesigner(string desiredType, out Type type)
        {
            // Returns false and sets type to null when no designer is registered for the key.
            return Designers.TryGetValue(desiredType, out type);
        }

        private static IList<Assembly> LoadDefaultAssemblies()
        {
            var items = new string[] { "Veldevik.FormDesigner.Designers" };
            return LanguageServices.LoadNearbyAssemblies(items);
        }

        /// <summary>
        /// Walks only the base class chain, starting from the parent, so baseType itself never
        /// counts as inheriting from itself and interfaces are ignored.
        /// </summary>
        private static bool InheritsFrom(Type type, Type baseType)
        {
            type = type.BaseType;

            while (type != null)
            {
                if (type == baseType)
                {
                    return true;
                }

                type = type.BaseType;
            }

            return false;
        }

        private static void InitializeDesigners()
        {
            var assemblies = LoadDefaultAssemblies();

            foreach (var asm in assemblies)
            {
                // GetTypes throws ReflectionTypeLoadException when any type in the assembly cannot
                // be loaded, which aborts the whole scan.
                foreach (var type in asm.GetTypes())
                {
                    if (type.IsPublic
                        && InheritsFrom(type, typeof(ComponentDesigner)))
                    {
                        // The key is built from the short type name only, so two designers with
                        // the same name in different assemblies or namespaces collide and the last
                        // one scanned wins.
                        var name = "System.Windows.Forms.Design." + type.Name;
                        Designers[name] = type;
                    }
                }
            }
        }
    }
}

/*
 * Resolves type names and assemblies for a Windows Forms designer. GetType tries sources in a
 * fixed order: the designed component assembly, Type.GetType, the referenced assemblies plus the
 * System.ComponentModel assembly, and the caller-filled known-types table. A designer substitution
 * from ComponentDesigners can then replace the result. The designed assembly is loaded from bytes
 * given by an optional provider and is reloaded whenever that provider raises AssemblyChanged.
 * Referenced assemblies sit in a dictionary keyed by AssemblyName.ToString(), which each accessor
 * creates lazily.
 */
namespace Veldevik.FormDesigner.WinForms
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Drawing;
    using System.Linq;
    using System.Reflection;
    using System.Resources;
    using System.Security.Policy;
    using System.Text;
    using System.Windows.Forms;

    /// <summary>
    /// Service for resolving type names.
    /// </summary>
    public class TypeResolutionService : ITypeResolutionService
    {
        /// <summary>
        /// May be null, in which case the designed assembly stays null and every lookup falls
        /// through to the other sources.
        /// </summary>
        private readonly IDesignedComponentAssemblyProvider designedComponentAssemblyProvider;
        /// <summary>
        /// Keyed by the assembly display name; null until the first accessor or ReferenceAssembly
        /// call creates it.
        /// </summary>
        private Dictionary<string, Assembly> assemblies;
        /// <summary>
        /// Replaced on every reload, and null whenever the provider has no bytes to give.
        /// </summary>
        private Assembly designedComponentAssembly;
        /// <summary>
        /// Filled by callers through KnownTypes; keys may be plain or assembly-qualified type
        /// names.
        /// </summary>
        private Dictionary<string, Type> knownTypes = new Dictionary<string, Type>();

        /// <summary>
        /// Initializes a new instance of the <see cref="WinForms.TypeResolutionService"/> class.
        /// </summary>
        public TypeResolutionService(
            IDesignedComponentAssemblyProvider designedComponentAssemblyProvider)
        {
            this.designedComponentAssemblyProvider = designedComponentAssemblyProvider;

            if (designedComponentAssemblyProvider != null)
            {
                // Loading once here and again on every AssemblyChanged means later lookups see the
                // newest bytes, not a stale build.
                LoadDesignerComponentAssembly();

                designedComponentAssemblyProvider.AssemblyChanged += (o, e) => LoadDesignerComponentAssembly();
            }
        }

        /// <summary>
        /// Gets referenced assemblies.
        /// </summary>
        public Assembly[] ReferencedAssemblies
        {
            get
            {
                if (assemblies == null)
                {
                    assemblies = new Dictionary<string, Assembly>();
                }

                // Copies into a new array so callers cannot alter the dictionary through the
                // result.
                var referencedAssemblies = new Assembly[assemblies.Values.Count];
                assemblies.Values.CopyTo(referencedAssemblies, 0);
                return referencedAssemblies;
            }
        }

        /// <summary>
        /// Gets known types.
        /// </summary>
        public IDictionary<string, Type> KnownTypes
        {
            get
            {
                return knownTypes;
            }
        }

        private Assembly[] SearchAssemblies
        {
            get
            {
                if (assemblies == null)
                {
                    assemblies = new Dictionary<string, Assembly>();
                }

                var asms = assemblies.Values.ToList();

                // Appended after the referenced assemblies, so it is searched last; it is not
                // stored in the dictionary, so ReferencedAssemblies does not list it.
                asms.Add(typeof(ISupportInitialize).Assembly);

                return asms.ToArray();
            }
        }

        /// <summary>
        /// Sets a reference to the runtime assembly specified.
        /// </summary>
        public void ReferenceAssembly(AssemblyName name)
        {
            if (assemblies == null)
            {
                assemblies = new Dictionary<string, Assembly>();
            }

            // Already referenced names are skipped, and a failed load is swallowed, so an assembly
            // that cannot be loaded is simply not added.
            if (!assemblies.ContainsKey(name.ToString()))
            {
                try
                {
                    assemblies.Add(name.ToString(), Assembly.Load(name));
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Returns the runtime assembly corresponding to the specified AssemblyName.
        /// </summary>
        public Assembly GetAssembly(AssemblyName name, bool throwOnError)
        {
            Assembly asm = null;

            if (assemblies != null)
            {
                assemblies.TryGetValue(name.ToString(), out asm);
            }

            // A designed assembly with the same full name wins over a referenced one.
            if (designedComponentAssembly != null && designedComponentAssembly.FullName == name.FullName)
            {
                asm = designedComponentAssembly;
            }

            if (asm == null && throwOnError)
            {
                throw new Exception("Assembly " + name.Name + " not found in referenced assemblies.");
            }

            return asm;
        }

        Assembly ITypeResolutionService.GetAssembly(AssemblyName name)
        {
            return GetAssembly(name, false);
        }

        /// <summary>
        /// Returns the Type for the type specified by the given type name and assembly name.
        /// </summary>
        public virtual Type GetKnownType(string name)
        {
            if (knownTypes.Any())
            {
                Type knownType = null;

                if (knownTypes.TryGetValue(name, out knownType))
                {
                    return knownType;
                }
                else
                {
                    for
                        (
                        int index = name.LastIndexOf(',', name.Length - 1);
                        index >= 0;
                    index = name.LastIndexOf(',', name.Length - 1))
                    {
                        name = name.Substring(0, index);

                        if (knownTypes.TryGetValue(name, out knownType))
                        {
                            return knownType;
                        }
                    }
                }
            }

            // Maps this designer type name to ComponentDesigner, testing the name as the loop
            // above left it.
            if (name.StartsWith(
                "Microsoft.VSDesigner.Data.VS.DataSetDesigner, Microsoft.VSDesigner,"))
            {
                return typeof(ComponentDesigner);
            }

            return null;
        }

        /// <summary>
        /// Returns the Type for the type specified by the given type name, and specifies whether to throw an exception if any error occurs.
        /// </summary>
        public Type GetType(string name, bool throwOnError, bool ignoreCase)
        {
            // Strips the brackets and commas off the name before lookup. For example, "My.[Class],
            // MyAsm" becomes "My.Class, MyAsm" and then "My.Class". Assembly-level GetType takes
            // only the plain name.
            name = RemoveVisualBasicKeywordEscapeBrackets(name);
            string nameWithoutAsm = EnsureTypeNameDoesntIncludeAssembly(name);

            Type type = null;

            if (designedComponentAssembly != null)
            {
                try
                {
                    // Errors raised by the designed assembly are swallowed, so lookup moves on to
                    // the next source.
                    type = designedComponentAssembly.GetType(nameWithoutAsm);
                }
                catch
                {
                }
            }

            if (type == null)
            {
                // Gets the full name, so an assembly-qualified name can still be loaded here.
                type = Type.GetType(name, false, ignoreCase);
            }

            if (type == null)
            {
                // The first assembly that defines the name wins.
                foreach (var asm in SearchAssemblies)
                {
                    type = asm.GetType(nameWithoutAsm, false, ignoreCase);

                    if (type != null)
                    {
                        break;
                    }
                }
            }

            if (type == null)
            {
                // Passes the name with any assembly part, so known types keyed by qualified names
                // can match exactly.
                type = GetKnownType(name);
            }

            // Names listed in OverridenTypes are swapped for their designer type even when already
            // resolved, provided GetDesigner finds one.
            if (type == null || ComponentDesigners.OverridenTypes.Contains(nameWithoutAsm))
            {
                if (ComponentDesigners.GetDesigner(nameWithoutAsm, out var designerType))
                {
                    type = designerType;
                }
            }

            if (type == null & throwOnError)
            {
                throw new Exception("The type " + name + " could not be found. " +
                    "If it is an unqualified name, then its assembly has not been referenced.");
            }

            return type;
        }

        Type ITypeResolutionService.GetType(string name, bool throwOnError)
        {
            // Both interface overloads match case-sensitively.
            return GetType(name, throwOnError, false);
        }

        Type ITypeResolutionService.GetType(string name)
        {
            return GetType(name, false, false);
        }

        /// <summary>
        /// Returns a path to the assembly specified by the given assembly name.<br />
        /// </summary>
        public string GetPathOfAssembly(AssemblyName name)
        {
            var assembly = GetAssembly(name, false);

            if (assembly != null)
            {
                // An assembly loaded from a byte array has no file, so for the designed assembly
                // this is empty rather than null.
                return assembly.Location;
            }

            return null;
        }

        private static string RemoveVisualBasicKeywordEscapeBrackets(string name)
        {
            if (!name.Contains("["))
            {
                return name;
            }

            StringBuilder sb = new StringBuilder();
            string[] components = name.Split('.');
            int len = components.Length;
            for (int i = 0; i < len; i++)
            {
                // Only a segment wrapped in brackets at both ends is unwrapped. For example,
                // "[Class]" becomes "Class", while "List`1[T]" is left alone.
                string component = components[i].StartsWith("[") && components[i].EndsWith("]")
                    ? components[i].Substring(1, components[i].Length - 2)
                    : components[i];
                sb.Append(component);
                if (i != len - 1)
                {
                    sb.Append(".");
                }
            }

            return sb.ToString();
        }

        private static string EnsureTypeNameDoesntIncludeAssembly(string name)
        {
            int comma = name.IndexOf(',');
            if (comma == -1)
            {
                return name;
            }
            // Everything from the first comma onward is dropped. For example, "Ns.Foo , MyAsm"
            // gives "Ns.Foo".
            return name.Substring(0, comma).TrimEnd();
        }

        private void LoadDefaultAssemblies()
        {
            // The indexer overwrites existing keys, so two types from the same assembly leave a
            // single entry.
            void AddAsm(Type type)
            {
                var result = type.Assembly;

                var key = result.GetName().ToString();

                assemblies[key] = result;
            }

            if (assemblies == null)
            {
                assemblies = new Dictionary<string, Assembly>();
            }

            AddAsm(typeof(Form));
            AddAsm(typeof(Point));
            AddAsm(typeof(Font));
            AddAsm(typeof(ComponentResourceManager));
        }

        private void LoadDesignerComponentAssembly()
        {
            // Cleared first so that, when no bytes are given or Assembly.Load throws, no assembly
            // from an earlier load stays in use.
            designedComponentAssembly = null;

            if (designedComponentAssemblyProvider.TryGetAssemblyBytes(out byte[] bytes))
            {
                designedComponentAssembly = Assembly.Load(bytes);
            }
        }
    }
}

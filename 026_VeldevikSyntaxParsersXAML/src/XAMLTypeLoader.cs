using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;

namespace Veldevik.Syntax.Parsers.XAML
{
    /// <summary>
    /// Fills the type database of <see cref="XAMLRepository"/>: from a type database file or XML
    /// text, from types, and from the assemblies of an XML namespace. No database file ships with
    /// the parser: the built-in WPF and MAUI databases are read by reflection from the framework's
    /// assemblies when they load at run time (Microsoft.Maui.Controls for MAUI; PresentationFramework,
    /// PresentationCore and WindowsBase for WPF). Where the WPF assemblies do not exist (not
    /// Windows), the WPF reference assemblies (Microsoft.WindowsDesktop.App.Ref) are read through a
    /// MetadataLoadContext from <see cref="WpfReferencePath"/>, or found in the .NET packs folder or
    /// the NuGet package folder.
    /// </summary>
    /// <remarks>
    /// The database XML: <c>&lt;XamlTypes&gt;</c> holding <c>&lt;Type Name="" Parent=""&gt;</c> with
    /// <c>&lt;Member Name="" Type="" Values="a,b" Static="" StaticParam="" Instance=""/&gt;</c>,
    /// <c>&lt;Resource Name="" Parent="p1,p2"/&gt;</c> (an element allowed under the property
    /// elements named), and <c>&lt;Binding Name="" Types="t1,t2"&gt;&lt;Param Name=""/&gt;&lt;/Binding&gt;</c>
    /// (a markup extension, the property types it applies to and its parameters).
    /// </remarks>
    internal static class XAMLTypeLoader
    {
        public const string WpfNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        public const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";
        public const string MauiXamlNamespace = "http://schemas.microsoft.com/winfx/2009/xaml";

        private static readonly string[] WpfAssemblies = { "PresentationFramework", "PresentationCore", "WindowsBase" };
        private static readonly string[] MauiAssemblies = { "Microsoft.Maui.Controls", "Microsoft.Maui.Controls.Xaml" };
        private static readonly string[] XamlDirectives = { "Name", "Key", "Class", "ClassModifier", "FieldModifier", "Uid", "Shared", "Subclass", "TypeArguments", "DataType", "FactoryMethod", "Arguments" };
        private static readonly string[] XamlTypes = { "Array", "Static", "Type", "Null", "Reference", "Code", "XData", "String", "Int32", "Double", "Boolean", "Object" };
        private static readonly object Sync = new object();
        private static Database wpf;
        private static Database maui;

        /// <summary>
        /// Gets or sets the folder of the WPF reference assemblies read where WPF does not run.
        /// </summary>
        public static string WpfReferencePath { get; set; } = Environment.GetEnvironmentVariable("VELDEVIK_WPF_REFERENCE_PATH");

        /// <summary>
        /// Loads the built-in WPF or MAUI database.
        /// </summary>
        public static void LoadTypesFromXml(bool useMaui, IDictionary<string, XAMLRepository.TypeInfo> typeInfos, IDictionary<string, IList<string>> bindings,
            IDictionary<string, IList<string>> bindingTypes, IDictionary<string, XAMLRepository.TypeInfo> resources, IDictionary<string, XAMLRepository.NameSpaceInfo> nameSpaces)
        {
            Database db = GetDatabase(useMaui);
            foreach (var info in db.Types.Values)
                typeInfos[info.Name] = info;
            foreach (var info in db.Resources.Values)
                resources[info.Name] = info;
            foreach (var pair in db.Bindings)
                bindings[pair.Key] = pair.Value;
            foreach (var pair in db.BindingTypes)
                bindingTypes[pair.Key] = pair.Value;
        }

        /// <summary>
        /// Loads types and markup extensions from a database file.
        /// </summary>
        public static void LoadTypesFromXml(IDictionary<string, XAMLRepository.TypeInfo> typeInfos, IDictionary<string, IList<string>> bindings,
            IDictionary<string, IList<string>> bindingTypes, string path, bool keepExisting)
        {
            var doc = new XmlDocument();
            doc.Load(path);
            if (!keepExisting)
            {
                typeInfos.Clear();
                bindings.Clear();
                bindingTypes.Clear();
            }

            Read(doc, typeInfos, null, bindings, bindingTypes);
        }

        /// <summary>
        /// Loads types from database XML text.
        /// </summary>
        public static void LoadTypesFromXmlString(IDictionary<string, XAMLRepository.TypeInfo> typeInfos, string xml, bool keepExisting)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            if (!keepExisting)
                typeInfos.Clear();
            Read(doc, typeInfos, null, null, null);
        }

        /// <summary>
        /// Adds the type's properties, events and attached properties.
        /// </summary>
        public static void LoadTypeInfoFromType(IDictionary<string, XAMLRepository.TypeInfo> typeInfos, Type type)
        {
            typeInfos[type.Name] = CreateTypeInfo(type);
        }

        /// <summary>
        /// Loads the types of an XML namespace: the XAML language namespace, the framework
        /// namespaces, or clr-namespace:N;assembly=A and using:N (MAUI).
        /// </summary>
        public static bool LoadNameSpaceTypesFromAssemby(XAMLRepository.NameSpaceInfo info, string fullName)
        {
            info.Name = fullName;
            try
            {
                if (fullName == XamlNamespace || fullName == MauiXamlNamespace)
                {
                    foreach (string name in XamlDirectives)
                        info.Elements.Add(new XAMLRepository.TypeMemberInfo { Name = name, IsStaticParam = true });
                    foreach (string name in XamlTypes)
                        info.Elements.Add(new XAMLRepository.TypeInfo { Name = name });
                    return true;
                }

                if (fullName == WpfNamespace || fullName == XAMLParser.MauiNamespace)
                {
                    foreach (var type in GetDatabase(fullName != WpfNamespace).Types.Values)
                        info.Elements.Add(type);
                    return true;
                }

                string clrNamespace = null;
                string assemblyName = null;
                foreach (string part in fullName.Split(';'))
                {
                    string item = part.Trim();
                    if (item.StartsWith("clr-namespace:", StringComparison.Ordinal))
                        clrNamespace = item.Substring("clr-namespace:".Length);
                    else if (item.StartsWith("using:", StringComparison.Ordinal))
                        clrNamespace = item.Substring("using:".Length);
                    else if (item.StartsWith("assembly=", StringComparison.Ordinal))
                        assemblyName = item.Substring("assembly=".Length);
                }

                if (string.IsNullOrEmpty(clrNamespace))
                    return false;
                IEnumerable<Assembly> assemblies = string.IsNullOrEmpty(assemblyName)
                    ? AppDomain.CurrentDomain.GetAssemblies()
                    : new[] { Assembly.Load(new AssemblyName(assemblyName)) };
                foreach (var assembly in assemblies)
                {
                    foreach (var type in SafeTypes(assembly))
                    {
                        if (type.IsPublic && type.Namespace == clrNamespace && !type.IsGenericTypeDefinition)
                            info.Elements.Add(CreateTypeInfo(type));
                    }
                }

                return info.Elements.Count > 0;
            }
            catch (Exception ex) when (ex is IOException || ex is BadImageFormatException || ex is ArgumentException || ex is TypeLoadException)
            {
                return false;
            }
        }

        private static Database GetDatabase(bool useMaui)
        {
            lock (Sync)
            {
                if (useMaui)
                    return maui ?? (maui = LoadFramework(MauiAssemblies, "Microsoft.Maui.Controls.BindableObject", true));
                return wpf ?? (wpf = LoadFramework(WpfAssemblies, "System.Windows.DependencyObject", false));
            }
        }

        private static Database LoadFramework(string[] names, string elementBase, bool useMaui)
        {
            var db = new Database();
            var assemblies = new List<Assembly>();
            foreach (string name in names)
            {
                try
                {
                    assemblies.Add(Assembly.Load(new AssemblyName(name)));
                }
                catch (Exception ex) when (ex is IOException || ex is BadImageFormatException)
                {
                }
            }

            // The first assembly holds the elements (the runtime has a WindowsBase facade without WPF).
            if (!useMaui && (assemblies.Count == 0 || assemblies[0].GetName().Name != names[0]))
                return LoadReferenceAssemblies(names, elementBase, db);
            Fill(db, assemblies, elementBase, useMaui);
            return db;
        }

        /// <summary>
        /// Reads the WPF reference assemblies through a MetadataLoadContext (where WPF does not run).
        /// </summary>
        private static Database LoadReferenceAssemblies(string[] names, string elementBase, Database db)
        {
            string folder = FindWpfReferencePath();
            if (folder == null)
                return db;
            var paths = new List<string>(Directory.GetFiles(folder, "*.dll"));
            paths.AddRange(Directory.GetFiles(RuntimeEnvironment.GetRuntimeDirectory(), "*.dll")
                .Where(p => !paths.Any(q => string.Equals(Path.GetFileName(q), Path.GetFileName(p), StringComparison.OrdinalIgnoreCase))));
            // The database keeps names only, so the context is released once it is read.
            using (var context = new MetadataLoadContext(new PathAssemblyResolver(paths)))
            {
                var assemblies = names.Select(n => context.LoadFromAssemblyPath(Path.Combine(folder, n + ".dll"))).ToList();
                Fill(db, assemblies, elementBase, false);
            }

            return db;
        }

        private static string FindWpfReferencePath()
        {
            if (!string.IsNullOrEmpty(WpfReferencePath) && File.Exists(Path.Combine(WpfReferencePath, "PresentationFramework.dll")))
                return WpfReferencePath;
            var roots = new List<string>();
            string runtime = RuntimeEnvironment.GetRuntimeDirectory();
            // <dotnet>/shared/Microsoft.NETCore.App/<version>/ -> <dotnet>/packs/Microsoft.WindowsDesktop.App.Ref
            string dotnet = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(runtime.TrimEnd(Path.DirectorySeparatorChar))));
            if (dotnet != null)
                roots.Add(Path.Combine(dotnet, "packs", "Microsoft.WindowsDesktop.App.Ref"));
            string packages = Environment.GetEnvironmentVariable("NUGET_PACKAGES");
            if (string.IsNullOrEmpty(packages))
                packages = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".nuget", "packages");
            roots.Add(Path.Combine(packages, "microsoft.windowsdesktop.app.ref"));
            foreach (string root in roots.Where(Directory.Exists))
            {
                foreach (string version in Directory.GetDirectories(root).OrderByDescending(d => ParseVersion(Path.GetFileName(d))))
                {
                    string refFolder = Path.Combine(version, "ref");
                    if (!Directory.Exists(refFolder))
                        continue;
                    foreach (string tfm in Directory.GetDirectories(refFolder).OrderByDescending(d => d))
                    {
                        if (File.Exists(Path.Combine(tfm, "PresentationFramework.dll")))
                            return tfm;
                    }
                }
            }

            return null;
        }

        private static Version ParseVersion(string text)
        {
            int dash = text.IndexOf('-');
            return Version.TryParse(dash >= 0 ? text.Substring(0, dash) : text, out Version version) ? version : new Version();
        }

        private static void Fill(Database db, IList<Assembly> assemblies, string elementBase, bool useMaui)
        {
            foreach (var assembly in assemblies)
            {
                foreach (var type in SafeTypes(assembly))
                {
                    if (!type.IsPublic || type.IsGenericTypeDefinition || type.IsInterface)
                        continue;
                    if (IsMarkupExtension(type))
                    {
                        AddBinding(db, type, useMaui);
                        continue;
                    }

                    bool element = type.IsClass && !type.IsAbstract && Derives(type, elementBase) && type.GetConstructor(Type.EmptyTypes) != null;
                    if (element || (type.IsClass && HasAttachedProperties(type)))
                    {
                        if (!db.Types.ContainsKey(type.Name))
                            db.Types[type.Name] = CreateTypeInfo(type);
                    }
                }
            }
        }

        private static void AddBinding(Database db, Type type, bool useMaui)
        {
            if (type.IsAbstract)
                return;
            string name = type.Name;
            string shortName = name.EndsWith("Extension", StringComparison.Ordinal) ? name.Substring(0, name.Length - "Extension".Length) : name;
            // The XAML language's extensions are written with the x: prefix.
            bool language = shortName == "Static" || shortName == "Type" || shortName == "Null" || shortName == "Reference" || shortName == "Array";
            string key = language ? name + ":" + (useMaui ? MauiXamlNamespace : XamlNamespace) : name;
            db.Bindings[key] = new List<string> { "System.Object" };
            db.BindingTypes[shortName] = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanWrite && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0)
                .Select(p => p.Name).Distinct().OrderBy(n => n, StringComparer.Ordinal).ToList();
        }

        private static XAMLRepository.TypeInfo CreateTypeInfo(Type type)
        {
            var info = new XAMLRepository.TypeInfo { Name = type.Name, ParentName = type.BaseType?.Name ?? string.Empty };
            var names = new HashSet<string>();
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetIndexParameters().Length > 0 || !names.Add(property.Name))
                    continue;
                // Read-only collections are set in XAML through their property element.
                if (property.GetSetMethod() == null && !IsCollection(property.PropertyType))
                    continue;
                info.Members.Add(new XAMLRepository.TypeMemberInfo
                {
                    Name = property.Name,
                    TypeName = property.PropertyType.FullName,
                    IsInstanceParam = true,
                    Values = GetValues(property.PropertyType),
                });
            }

            foreach (var ev in type.GetEvents(BindingFlags.Public | BindingFlags.Instance))
            {
                if (names.Add(ev.Name))
                    info.Members.Add(new XAMLRepository.TypeMemberInfo { Name = ev.Name, TypeName = ev.EventHandlerType?.FullName, IsInstanceParam = true });
            }

            // Attached properties: a static SetX(target, value) beside a static XProperty field.
            foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly))
            {
                if (!method.Name.StartsWith("Set", StringComparison.Ordinal) || method.GetParameters().Length != 2)
                    continue;
                string name = method.Name.Substring(3);
                if (name.Length == 0 || type.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static) == null || !names.Add(name))
                    continue;
                Type valueType = method.GetParameters()[1].ParameterType;
                info.Members.Add(new XAMLRepository.TypeMemberInfo
                {
                    Name = name,
                    TypeName = valueType.FullName,
                    IsStatic = true,
                    IsStaticParam = true,
                    Values = GetValues(valueType),
                });
            }

            return info;
        }

        private static bool HasAttachedProperties(Type type)
        {
            return type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly).Any(m =>
                m.Name.StartsWith("Set", StringComparison.Ordinal) && m.Name.Length > 3 && m.GetParameters().Length == 2 &&
                type.GetField(m.Name.Substring(3) + "Property", BindingFlags.Public | BindingFlags.Static) != null);
        }

        /// <summary>
        /// The values offered for a property of the type: enumeration members, True/False, or the
        /// type's static fields of its own type (LayoutOptions.Center ...).
        /// </summary>
        private static string GetValues(Type type)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition().FullName == "System.Nullable`1")
                type = type.GetGenericArguments()[0];
            if (type.FullName == "System.Boolean")
                return "True,False";
            if (type.IsEnum)
                return string.Join(",", type.GetFields(BindingFlags.Public | BindingFlags.Static).Select(f => f.Name));
            if (type.IsValueType)
            {
                var fields = type.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == type).Select(f => f.Name).ToList();
                return string.Join(",", fields);
            }

            return string.Empty;
        }

        private static bool IsCollection(Type type)
        {
            return type.GetInterfaces().Any(i => i.FullName == "System.Collections.IList" || i.FullName == "System.Collections.IDictionary");
        }

        private static bool IsMarkupExtension(Type type)
        {
            return Derives(type, "System.Windows.Markup.MarkupExtension") ||
                (type.IsClass && type.GetInterfaces().Any(i => i.Name == "IMarkupExtension" || i.Name == "IMarkupExtension`1"));
        }

        private static bool Derives(Type type, string baseName)
        {
            for (Type t = type.BaseType; t != null; t = t.BaseType)
            {
                if (t.FullName == baseName)
                    return true;
            }

            return false;
        }

        private static IEnumerable<Type> SafeTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetExportedTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
            catch (Exception ex) when (ex is IOException || ex is TypeLoadException || ex is NotSupportedException)
            {
                return Type.EmptyTypes;
            }
        }

        private static void Read(XmlDocument doc, IDictionary<string, XAMLRepository.TypeInfo> typeInfos, IDictionary<string, XAMLRepository.TypeInfo> resources,
            IDictionary<string, IList<string>> bindings, IDictionary<string, IList<string>> bindingTypes)
        {
            foreach (XmlElement element in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                string name = element.GetAttribute("Name");
                switch (element.Name)
                {
                    case "Type":
                        var info = new XAMLRepository.TypeInfo { Name = name, ParentName = element.GetAttribute("Parent") };
                        foreach (XmlElement member in element.GetElementsByTagName("Member"))
                        {
                            bool isStatic = member.GetAttribute("Static") == "true";
                            info.Members.Add(new XAMLRepository.TypeMemberInfo
                            {
                                Name = member.GetAttribute("Name"),
                                TypeName = member.GetAttribute("Type"),
                                IsStatic = isStatic,
                                IsStaticParam = member.HasAttribute("StaticParam") ? member.GetAttribute("StaticParam") == "true" : isStatic,
                                IsInstanceParam = member.HasAttribute("Instance") ? member.GetAttribute("Instance") == "true" : !isStatic,
                                Values = member.GetAttribute("Values"),
                            });
                        }

                        typeInfos[name] = info;
                        break;
                    case "Resource":
                        if (resources != null)
                            resources[name] = new XAMLRepository.TypeInfo { Name = name, ParentName = element.GetAttribute("Parent") };
                        break;
                    case "Binding":
                        if (bindings == null)
                            break;
                        bindings[name] = element.GetAttribute("Types").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        string shortName = name.Split(':')[0];
                        if (shortName.EndsWith("Extension", StringComparison.Ordinal))
                            shortName = shortName.Substring(0, shortName.Length - "Extension".Length);
                        bindingTypes[shortName] = element.GetElementsByTagName("Param").OfType<XmlElement>().Select(p => p.GetAttribute("Name")).ToList();
                        break;
                }
            }
        }

        private class Database
        {
            public Dictionary<string, XAMLRepository.TypeInfo> Types { get; } = new Dictionary<string, XAMLRepository.TypeInfo>();

            public Dictionary<string, XAMLRepository.TypeInfo> Resources { get; } = new Dictionary<string, XAMLRepository.TypeInfo>();

            public Dictionary<string, IList<string>> Bindings { get; } = new Dictionary<string, IList<string>>();

            public Dictionary<string, IList<string>> BindingTypes { get; } = new Dictionary<string, IList<string>>();
        }
    }
}

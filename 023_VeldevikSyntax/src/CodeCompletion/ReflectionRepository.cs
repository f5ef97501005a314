using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Veldevik.Common;
using Veldevik.Syntax.Parsers.Advanced;

namespace Veldevik.Syntax.CodeCompletion
{
    /// <summary>
    /// What a member list completes: the static members of a type, the members of an instance,
    /// the types and namespaces of a namespace, or (C#) the members a declaration may override.
    /// </summary>
    [Flags]
    public enum CodeCompletionScope
    {
        None = 0,
        Static = 1,
        Instance = 2,
        Namespace = 4,

        /// <summary>Choosing an item inserts a whole template (see CsRepository).</summary>
        Ctrl = 8,

        /// <summary>The members a C# class may override.</summary>
        CsharpOverride = 16,
    }

    /// <summary>
    /// Kinds of completion items (<see cref="IListMember.MemberType"/>); types are Class,
    /// Delegate, Enum, Interface and Structure, methods Method and ExtensionMethod.
    /// </summary>
    public static class CodeCompletionMemberType
    {
        public const int Unknown = 0;
        public const int Namespace = 1;
        public const int Class = 2;
        public const int Delegate = 3;
        public const int Constant = 4;
        public const int Field = 5;
        public const int Enum = 6;
        public const int EnumItem = 7;
        public const int Event = 8;
        public const int Interface = 9;
        public const int Method = 10;
        public const int Property = 11;
        public const int Structure = 12;
        public const int CodeSnippet = 13;
        public const int Keyword = 14;
        public const int ExtensionMethod = 46;
    }

    /// <summary>
    /// A namespace completion offers.
    /// </summary>
    public interface INetNamespace
    {
        string Namespace { get; }

        /// <summary>Whether the namespace's types are in scope without qualification (imported).</summary>
        bool Imported { get; }
    }

    /// <summary>
    /// A namespace completion offers.
    /// </summary>
    public class NetNamespace : INetNamespace
    {
        public NetNamespace(string nspace, bool imported)
        {
            Namespace = nspace ?? string.Empty;
            Imported = imported;
        }

        public string Namespace { get; }

        public bool Imported { get; }

        public override string ToString() => Namespace;
    }

    /// <summary>
    /// A completion repository that reads types from assemblies.
    /// </summary>
    public interface IReflectionRepository : ICodeCompletionRepository
    {
        HashSet<Assembly> Assemblies { get; }

        void RegisterAssembly(Assembly assembly);

        bool RegisterAssembly(string name);

        /// <summary>Registers the assemblies a program of the technology references by default.</summary>
        void RegisterDefaultAssemblies(TechnologyEnvironment technology);

        void RegisterNamespace(string nspace);

        void RegisterType(string name, Type type);

        /// <summary>Registers a type; a global one's members are in scope without qualification (VB modules).</summary>
        void RegisterType(string name, Type type, bool global);

        void RegisterObject(string name, object obj);

        /// <summary>Registers a word completion offers; <paramref name="keyword"/>: a statement keyword, else a type name.</summary>
        void RegisterSnippet(string name, bool keyword);

        object GetRegisteredObject(string name);

        object GetRegisteredType(string name);

        object GetTypeByName(string name);
    }

    /// <summary>
    /// The completion repository of the .NET languages: resolves what stands before a '.' (a
    /// declaration of the outline tree, a registered object, a type or a namespace) through the
    /// registered assemblies (<see cref="NetTypes"/>) and lists its members by reflection.
    /// </summary>
    public class ReflectionRepository : CodeCompletionRepository, IReflectionRepository
    {
        private static readonly Dictionary<Type, string> Aliases = new Dictionary<Type, string>
        {
            [typeof(void)] = "void", [typeof(bool)] = "bool", [typeof(byte)] = "byte", [typeof(sbyte)] = "sbyte", [typeof(char)] = "char",
            [typeof(decimal)] = "decimal", [typeof(double)] = "double", [typeof(float)] = "float", [typeof(int)] = "int",
            [typeof(uint)] = "uint", [typeof(long)] = "long", [typeof(ulong)] = "ulong", [typeof(short)] = "short",
            [typeof(ushort)] = "ushort", [typeof(object)] = "object", [typeof(string)] = "string",
        };

        private readonly HashSet<Assembly> assemblies = new HashSet<Assembly>();
        private readonly Dictionary<string, Type> types;
        private readonly Dictionary<string, object> objects;
        private readonly List<INetNamespace> namespaces = new List<INetNamespace>();
        private readonly Dictionary<string, bool> snippets = new Dictionary<string, bool>();

        public ReflectionRepository(bool caseSensitive, ISyntaxTree syntaxTree)
            : base(caseSensitive, syntaxTree)
        {
            var comparer = caseSensitive ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase;
            types = new Dictionary<string, Type>(comparer);
            objects = new Dictionary<string, object>(comparer);
        }

        /// <summary>The assemblies whose types completion reads.</summary>
        public virtual HashSet<Assembly> Assemblies => assemblies;

        /// <summary>
        /// Finds a loaded assembly by its simple name, full name or file path.
        /// </summary>
        public static bool FindAssembly(string name, out Assembly assembly)
        {
            assembly = null;
            if (string.IsNullOrEmpty(name))
                return false;
            string simple = name.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) ? Path.GetFileNameWithoutExtension(name) : name;
            foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
            {
                AssemblyName an = loaded.GetName();
                if (string.Equals(an.Name, simple, StringComparison.OrdinalIgnoreCase) || string.Equals(an.FullName, name, StringComparison.OrdinalIgnoreCase) ||
                    (!loaded.IsDynamic && !string.IsNullOrEmpty(loaded.Location) && string.Equals(loaded.Location, name, StringComparison.OrdinalIgnoreCase)))
                {
                    assembly = loaded;
                    return true;
                }
            }

            return false;
        }

        public virtual void RegisterAssembly(Assembly assembly)
        {
            if (assembly == null)
                return;
            assemblies.Add(assembly);
            NetTypes.AddAssembly(assembly);
        }

        public virtual bool RegisterAssembly(string name)
        {
            if (!FindAssembly(name, out Assembly assembly))
            {
                try
                {
                    assembly = File.Exists(name) ? Assembly.LoadFrom(name) : Assembly.Load(name);
                }
                catch (Exception)
                {
                }
            }

            RegisterAssembly(assembly);
            return assembly != null;
        }

        /// <summary>
        /// Registers the core assemblies (base types, collections, LINQ, I/O, console, text,
        /// XML) and those of the technology's UI framework when it loads.
        /// </summary>
        public virtual void RegisterDefaultAssemblies(TechnologyEnvironment technology)
        {
            foreach (Type type in new[] { typeof(object), typeof(Uri), typeof(Enumerable), typeof(Console), typeof(List<>),
                typeof(System.Text.RegularExpressions.Regex), typeof(System.Xml.XmlDocument), typeof(System.ComponentModel.Component) })
                RegisterAssembly(type.Assembly);
            switch (technology)
            {
                case TechnologyEnvironment.WindowsForms:
                    RegisterAssembly("System.Windows.Forms");
                    RegisterAssembly("System.Drawing");
                    break;
                case TechnologyEnvironment.Wpf:
                case TechnologyEnvironment.WpfAndWindowsForms:
                    RegisterAssembly("PresentationFramework");
                    RegisterAssembly("PresentationCore");
                    RegisterAssembly("WindowsBase");
                    if (technology == TechnologyEnvironment.WpfAndWindowsForms)
                        RegisterAssembly("System.Windows.Forms");
                    break;
            }
        }

        public virtual void RegisterNamespace(string nspace)
        {
            if (!namespaces.Any(n => n.Namespace == nspace))
                namespaces.Add(new NetNamespace(nspace, true));
        }

        public virtual void RegisterType(string name, Type type)
        {
            RegisterType(name, type, false);
        }

        public virtual void RegisterType(string name, Type type, bool global)
        {
            types[name] = type;
            NetTypes.AddType(type, global);
            if (global && !string.IsNullOrEmpty(type.Namespace))
                RegisterNamespace(type.Namespace);
        }

        public virtual void RegisterObject(string name, object obj)
        {
            objects[name] = obj;
        }

        public virtual void RegisterSnippet(string name, bool keyword)
        {
            snippets[name] = keyword;
        }

        public virtual object GetRegisteredObject(string name)
        {
            return name != null && objects.TryGetValue(name, out object obj) ? obj : null;
        }

        public virtual object GetRegisteredType(string name)
        {
            return name != null && types.TryGetValue(name, out Type type) ? type : null;
        }

        /// <summary>
        /// Gives the type of the name (as written: "string", "List&lt;int&gt;", "int[]" ...) from the
        /// registered types and assemblies, or null.
        /// </summary>
        public virtual object GetTypeByName(string type)
        {
            if (string.IsNullOrEmpty(type))
                return null;
            return GetRegisteredType(type) ?? NetTypes.GetTypeByName(FixupArrayType(type), Assemblies, CaseSensitive);
        }

        /// <summary>
        /// Gives the name registered assemblies know a written type by: arrays as System.Array
        /// (their members), generic types as "Name&lt;&gt;".
        /// </summary>
        protected string FixupArrayType(string type)
        {
            type = type.Trim().TrimEnd('?');
            if (type.EndsWith("]"))
                return typeof(Array).FullName;
            int lt = type.IndexOf('<');
            return lt > 0 ? type.Substring(0, lt) + "<>" : type;
        }

        /// <summary>
        /// The registered namespaces (a new list).
        /// </summary>
        protected virtual IList<INetNamespace> GetNamespaces()
        {
            return new List<INetNamespace>(namespaces);
        }

        /// <summary>
        /// The namespaces in scope at the node: the registered ones, the usings of the tree (and
        /// the namespaces enclosing the node), and System when <paramref name="system"/> is set;
        /// every namespace of the registered assemblies when <paramref name="all"/> is set.
        /// </summary>
        protected virtual IList<INetNamespace> GetNamespaces(ISyntaxNode node, bool system, bool all)
        {
            IList<INetNamespace> result = GetNamespaces();
            void Add(string name)
            {
                if (!string.IsNullOrEmpty(name) && !result.Any(n => n.Namespace == name))
                    result.Add(new NetNamespace(name, true));
            }

            if (system)
                Add("System");
            for (ISyntaxNode n = node; n != null; n = n.Parent)
            {
                if (n.NodeType == (int)NetNodeType.Namespace)
                    Add(n.Name);
                if (n.HasChildren)
                {
                    foreach (ISyntaxNode child in n.ChildList)
                    {
                        if (child.NodeType == (int)NetNodeType.Using)
                            Add(child.Name);
                    }
                }
            }

            if (all)
            {
                foreach (string name in NetTypes.GetNamespaces(Assemblies.ToList()))
                    Add(name);
            }

            return result;
        }

        /// <summary>
        /// Whether the type name is one of the language's built-in types.
        /// </summary>
        protected virtual bool IsBuiltInType(string dataType)
        {
            return false;
        }

        /// <summary>
        /// Whether the node is a type declaration whose body the caret is in (where members are declared).
        /// </summary>
        protected virtual bool IsDeclarationReference(ISyntaxNode node, bool includeMembers)
        {
            if (node == null)
                return false;
            switch ((NetNodeType)node.NodeType)
            {
                case NetNodeType.Class:
                case NetNodeType.Struct:
                case NetNodeType.Module:
                    return true;
                case NetNodeType.Method:
                case NetNodeType.Property:
                    return includeMembers;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Gives the type declaration the node is in.
        /// </summary>
        protected virtual ISyntaxNode GetDeclarationNode(ISyntaxNode node)
        {
            while (node != null && !IsDeclarationReference(node, false))
                node = node.Parent;
            return node;
        }

        /// <summary>
        /// Finds the declaration (variable, parameter, field, property ...) of the name that is
        /// visible at the position in the node.
        /// </summary>
        public virtual object FindDeclaration(string text, ISyntaxNode node, Point position)
        {
            for (ISyntaxNode n = node; n != null; n = n.Parent)
            {
                if (!n.HasChildren)
                    continue;
                foreach (ISyntaxNode child in n.ChildList)
                {
                    switch ((NetNodeType)child.NodeType)
                    {
                        case NetNodeType.Variable:
                            if (child.Position.Y > position.Y || child.Position.Y == position.Y && child.Position.X > position.X)
                                continue;
                            break;
                        case NetNodeType.Parameter:
                        case NetNodeType.Field:
                        case NetNodeType.Constant:
                        case NetNodeType.Property:
                        case NetNodeType.Event:
                            break;
                        default:
                            continue;
                    }

                    if (string.Equals(child.Name, text, CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase))
                        return child;
                }
            }

            return null;
        }

        /// <summary>
        /// Gives the type of a declaration node as written; "var" resolves to the type of its initializer.
        /// </summary>
        protected virtual string GetNodeDataType(ISyntaxNode node, ISyntaxNode refNode, bool keepPointer, bool resolveType,
            ref Point position, ref bool isArray, ref int pointerType)
        {
            string type = node.GetAttrValue(NetSyntaxParser.DataTypeAttribute) ?? string.Empty;
            if (resolveType && (type == "var" || type.Length == 0))
            {
                string init = (node.GetAttrValue(NetSyntaxParser.InitializerAttribute) ?? string.Empty).Trim();
                if (init.StartsWith("new "))
                    type = new string(init.Substring(4).TakeWhile(c => c != '(' && c != '{' && c != '[').ToArray()).Trim();
                else if (init.StartsWith("\"") || init.StartsWith("@\"") || init.StartsWith("$\""))
                    type = "string";
                else if (init.Length > 0 && init != node.Name)
                {
                    var expr = new SyntaxNode(node.Position, init, (int)NetNodeType.MemberAccessExpression);
                    string name = string.Empty;
                    Point pos = node.Position;
                    if (GetMemberAccessType(expr, refNode ?? node, ref name, ref pos, out CodeCompletionScope scope, out int pointer) is Type t && scope == CodeCompletionScope.Instance)
                        type = t.FullName;
                }
            }

            isArray = type.EndsWith("]");
            return type;
        }

        /// <summary>
        /// Resolves the expression the node names ("a.b.c", "System.Console", "s.Substring(1)")
        /// to a type (static or instance scope) or a namespace.
        /// </summary>
        protected virtual object GetMemberAccessType(ISyntaxNode node, ISyntaxNode refNode, ref string name,
            ref Point position, out CodeCompletionScope scope, out int pointerType)
        {
            scope = CodeCompletionScope.None;
            pointerType = 0;
            List<string> parts = SplitMembers(node.Name);
            if (parts.Count == 0)
                return null;
            object current = null;
            int next = 0;
            string first = StripArguments(parts[0], out bool call, out bool index);
            if (!call && FindDeclaration(first, refNode, position) is ISyntaxNode decl && first.Length > 0)
            {
                bool isArray = false;
                string type = GetNodeDataType(decl, refNode, false, true, ref position, ref isArray, ref pointerType);
                current = ResolveType(type, refNode);
                if (index)
                    current = ElementType(current as Type);
                scope = CodeCompletionScope.Instance;
                next = 1;
            }
            else if (!call && GetRegisteredObject(first) is object obj)
            {
                current = obj.GetType();
                scope = CodeCompletionScope.Instance;
                next = 1;
            }
            else
            {
                string prefix = null;
                for (int i = 0; i < parts.Count; i++)
                {
                    if (parts[i].IndexOfAny(new[] { '(', '[' }) >= 0)
                        break;
                    prefix = i == 0 ? parts[0] : prefix + "." + parts[i];
                    if (ResolveType(prefix, refNode) is Type type)
                    {
                        current = type;
                        scope = CodeCompletionScope.Static;
                    }
                    else if (IsNamespace(prefix))
                    {
                        current = new NetNamespace(prefix, false);
                        scope = CodeCompletionScope.Namespace;
                    }
                    else
                    {
                        break;
                    }

                    next = i + 1;
                }
            }

            for (int i = next; i < parts.Count && current != null; i++)
            {
                if (!(current is Type type))
                    return null;
                current = GetMemberType(type, parts[i], ref scope);
            }

            return current;
        }

        /// <summary>
        /// Gives what the expression before the '.' (or "-&gt;") at the caret stands for, the
        /// name typed after it (<paramref name="name"/>) and the range it replaces.
        /// </summary>
        public virtual object GetSpecialMemberType(string text, ISyntaxNode node, ref string name,
            ref Point position, ref Point endPos, out CodeCompletionScope scope)
        {
            scope = CodeCompletionScope.None;
            text = text ?? string.Empty;
            int x = Math.Min(position.X, text.Length);
            int start = x;
            while (start > 0 && (char.IsLetterOrDigit(text[start - 1]) || text[start - 1] == '_'))
                start--;
            name = text.Substring(start, x - start);
            int dot = start - 1;
            while (dot >= 0 && text[dot] == ' ')
                dot--;
            bool pointer = dot > 0 && text[dot] == '>' && text[dot - 1] == '-';
            if (dot < 0 || (text[dot] != '.' && !pointer))
                return null;
            int exprEnd = pointer ? dot - 1 : dot;
            int exprStart = ExpressionStart(text, exprEnd);
            string expr = text.Substring(exprStart, exprEnd - exprStart).Trim();
            if (expr.Length == 0)
                return null;
            var exprNode = new SyntaxNode(new Point(exprStart, position.Y), expr,
                (int)(pointer ? NetNodeType.PointerMemberAccessExpression : NetNodeType.MemberAccessExpression));
            Point at = position;
            position = new Point(start, position.Y);
            endPos = new Point(x, at.Y);
            string member = name;
            return GetMemberAccessType(exprNode, node, ref member, ref at, out scope, out int pointerType);
        }

        /// <summary>
        /// Fills the list with the members of what <see cref="GetSpecialMemberType"/> found and
        /// selects the first that starts with <paramref name="name"/>.
        /// </summary>
        public virtual void FillMembers(ISyntaxNode node, Point position, IListMembers members, object member, string name,
            CodeCompletionScope scope, ref int selIndex)
        {
            ClearListMembers();
            if (member is Type type)
            {
                bool isStatic = (scope & CodeCompletionScope.Static) != 0;
                AddTypeMembers(members, type, isStatic, false);
                if (!isStatic && SyntaxParserConsts.UseExtensionMethods)
                    AddExtensionMethods(members, type, node);
            }
            else if (member is INetNamespace nspace)
            {
                AddNamespaceMembers(members, nspace.Namespace);
            }
            else if (member is ISyntaxNode declaration && (scope & CodeCompletionScope.CsharpOverride) != 0)
            {
                string baseType = declaration.GetAttrValue(NetSyntaxParser.BaseTypeAttribute) ?? "object";
                if (ResolveType(baseType, declaration) is Type t)
                    AddTypeMembers(members, t, false, true);
            }

            members.Sort();
            selIndex = -1;
            for (int i = 0; i < members.Count && name.Length > 0; i++)
            {
                if (members[i].Name.StartsWith(name, CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase))
                {
                    selIndex = i;
                    break;
                }
            }
        }

        /// <summary>
        /// Gives the type of a written name in scope at the node (as is, then in each namespace in scope).
        /// </summary>
        protected Type ResolveType(string name, ISyntaxNode node)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            if (GetTypeByName(name) is Type type)
                return type;
            foreach (INetNamespace nspace in GetNamespaces(node, true, false))
            {
                if (GetTypeByName(nspace.Namespace + "." + name) is Type t)
                    return t;
            }

            return null;
        }

        /// <summary>
        /// Whether the name is a namespace (or the start of one) of the registered assemblies.
        /// </summary>
        protected bool IsNamespace(string name)
        {
            return NetTypes.GetNamespaces(Assemblies.ToList()).Any(n => n == name || n.StartsWith(name + ".", StringComparison.Ordinal)) ||
                GetNamespaces().Any(n => n.Namespace == name);
        }

        /// <summary>
        /// Gives the type a member access ("Name", "Name(args)", "Name[i]") of the type gives.
        /// </summary>
        protected virtual Type GetMemberType(Type type, string part, ref CodeCompletionScope scope)
        {
            string name = StripArguments(part, out bool call, out bool index);
            bool isStatic = scope == CodeCompletionScope.Static;
            BindingFlags flags = BindingFlags.Public | (isStatic ? BindingFlags.Static : BindingFlags.Instance) | BindingFlags.FlattenHierarchy;
            Type result = null;
            foreach (MemberInfo info in AllMembers(type, flags).Where(m => m.Name == name))
            {
                if (info is MethodInfo method && call)
                    result = method.ReturnType;
                else if (info is PropertyInfo property && !call)
                    result = property.PropertyType;
                else if (info is FieldInfo field && !call)
                    result = field.FieldType;
                else if (info is EventInfo ev && !call)
                    result = ev.EventHandlerType;
                else
                    continue;
                break;
            }

            if (result == null && isStatic && !call && type.GetNestedType(name, BindingFlags.Public) is Type nested)
                return nested;
            if (result == null && !isStatic && call && SyntaxParserConsts.UseExtensionMethods)
                result = GetExtensionMethods(type).FirstOrDefault(m => m.Name == name)?.ReturnType;
            scope = CodeCompletionScope.Instance;
            return index ? ElementType(result) : result;
        }

        /// <summary>
        /// Adds the public members of the type (static or instance; the overridable ones when <paramref name="overrides"/>).
        /// </summary>
        protected virtual void AddTypeMembers(IListMembers members, Type type, bool isStatic, bool overrides)
        {
            BindingFlags flags = BindingFlags.Public | (overrides ? BindingFlags.NonPublic : 0) |
                (isStatic ? BindingFlags.Static : BindingFlags.Instance) | BindingFlags.FlattenHierarchy;
            foreach (var group in AllMembers(type, flags).GroupBy(m => m.Name))
            {
                MemberInfo info = group.First();
                if (overrides && !IsOverridable(info))
                    continue;
                if (info is MethodInfo method && (method.IsSpecialName || overrides && method.IsFinal) || info is ConstructorInfo || info is Type ||
                    info is PropertyInfo property && property.GetIndexParameters().Length > 0)
                    continue;
                AddMember(members, info, group.Count() - 1, overrides);
            }

            if (isStatic)
            {
                foreach (Type nested in type.GetNestedTypes(BindingFlags.Public))
                    AddTypeItem(members, nested);
            }
        }

        /// <summary>
        /// Adds the extension methods of the namespaces in scope whose first parameter takes the type.
        /// </summary>
        protected virtual void AddExtensionMethods(IListMembers members, Type type, ISyntaxNode node)
        {
            var scopes = new HashSet<string>(GetNamespaces(node, true, false).Select(n => n.Namespace));
            foreach (var group in GetExtensionMethods(type).Where(m => scopes.Contains(m.DeclaringType.Namespace)).GroupBy(m => m.Name))
            {
                IListMember item = AddMember(members, group.First(), group.Count() - 1, false);
                if (item != null)
                    item.MemberType = CodeCompletionMemberType.ExtensionMethod;
            }
        }

        /// <summary>
        /// Adds the types and the nested namespaces of the namespace.
        /// </summary>
        protected virtual void AddNamespaceMembers(IListMembers members, string nspace)
        {
            var names = new HashSet<string>();
            foreach (Assembly assembly in Assemblies.ToList())
            {
                foreach (Type type in NetTypes.GetTypes(assembly))
                {
                    if (type.Namespace == nspace)
                        AddTypeItem(members, type);
                }
            }

            foreach (string name in NetTypes.GetNamespaces(Assemblies.ToList()))
            {
                if (!name.StartsWith(nspace + ".", StringComparison.Ordinal))
                    continue;
                string child = name.Substring(nspace.Length + 1).Split('.')[0];
                if (names.Add(child) && CanAddMember(members, MemberAttribute.None, child, -1, true))
                {
                    IListMember item = AddMember(members, child, -1);
                    item.MemberType = CodeCompletionMemberType.Namespace;
                    item.Description = nspace + "." + child;
                }
            }
        }

        /// <summary>
        /// Gives the name a type is written with (C# keywords for the built-in types, generic arguments in &lt;&gt;).
        /// </summary>
        protected virtual string GetTypeName(Type type)
        {
            if (type == null)
                return string.Empty;
            if (type.IsByRef)
                return GetTypeName(type.GetElementType());
            if (type.IsArray)
                return GetTypeName(type.GetElementType()) + "[]";
            foreach (var pair in Aliases)
            {
                if (pair.Key.FullName == type.FullName)
                    return pair.Value;
            }

            if (!type.IsGenericType)
                return type.Name;
            string name = type.Name;
            int tick = name.IndexOf('`');
            return (tick > 0 ? name.Substring(0, tick) : name) + "<" + string.Join(", ", type.GetGenericArguments().Select(GetTypeName)) + ">";
        }

        private IListMember AddTypeItem(IListMembers members, Type type)
        {
            string name = type.Name;
            int tick = name.IndexOf('`');
            if (tick > 0)
                name = name.Substring(0, tick);
            if (!CanAddMember(members, MemberAttribute.None, name, -1, true))
                return null;
            IListMember item = AddMember(members, name, -1);
            item.MemberType = type.IsEnum ? CodeCompletionMemberType.Enum : type.IsInterface ? CodeCompletionMemberType.Interface :
                typeof(Delegate).IsAssignableFrom(type) ? CodeCompletionMemberType.Delegate :
                type.IsValueType ? CodeCompletionMemberType.Structure : CodeCompletionMemberType.Class;
            item.DataType = type.Namespace ?? string.Empty;
            item.Qualifier = type.IsEnum ? "enum" : type.IsInterface ? "interface" : type.IsValueType ? "struct" : "class";
            item.Obj = type;
            return item;
        }

        private IListMember AddMember(IListMembers members, MemberInfo info, int overloads, bool overrides)
        {
            if (!CanAddMember(members, MemberAttribute.None, info.Name, -1, true))
                return null;
            IListMember item = AddMember(members, info.Name, -1);
            item.Obj = info;
            item.Description = DescriptionHelper.GetDescription(info);
            var listMember = item as ListMember;
            if (listMember != null)
                listMember.Overloads = overloads;
            string qualifier = overrides ? "public" : string.Empty;
            switch (info)
            {
                case MethodInfo method:
                    item.MemberType = CodeCompletionMemberType.Method;
                    item.DataType = GetTypeName(method.ReturnType);
                    item.IsStatic = method.IsStatic;
                    if (overrides)
                        qualifier = method.IsFamily ? "protected" : "public";
                    item.Parameters = new ParameterMembers();
                    foreach (System.Reflection.ParameterInfo parameter in method.GetParameters())
                    {
                        IParameterMember p = item.Parameters.AddParameterMember();
                        p.Name = parameter.Name;
                        p.DataType = GetTypeName(parameter.ParameterType);
                        p.Text = (parameter.IsOut ? "out " : parameter.ParameterType.IsByRef ? "ref " : string.Empty) + p.DataType + " " + p.Name;
                    }

                    break;
                case PropertyInfo property:
                    item.MemberType = CodeCompletionMemberType.Property;
                    item.DataType = GetTypeName(property.PropertyType);
                    MethodInfo getter = property.GetGetMethod(overrides);
                    MethodInfo setter = property.GetSetMethod(overrides);
                    item.IsStatic = (getter ?? setter)?.IsStatic == true;
                    if (overrides)
                        qualifier = (getter ?? setter)?.IsFamily == true ? "protected" : "public";
                    if (listMember != null)
                        listMember.Attributes = (getter != null ? CodeCompletionMemberAttributes.Getter : 0) | (setter != null ? CodeCompletionMemberAttributes.Setter : 0);
                    break;
                case FieldInfo field:
                    item.MemberType = field.DeclaringType.IsEnum ? CodeCompletionMemberType.EnumItem : field.IsLiteral ? CodeCompletionMemberType.Constant : CodeCompletionMemberType.Field;
                    item.DataType = GetTypeName(field.FieldType);
                    item.IsStatic = field.IsStatic;
                    break;
                case EventInfo ev:
                    item.MemberType = CodeCompletionMemberType.Event;
                    item.DataType = GetTypeName(ev.EventHandlerType);
                    break;
            }

            item.Qualifier = overrides ? qualifier : item.IsStatic ? "static" : string.Empty;
            return item;
        }

        private static bool IsOverridable(MemberInfo info)
        {
            MethodInfo method = info as MethodInfo ?? (info as PropertyInfo)?.GetGetMethod(true) ?? (info as PropertyInfo)?.GetSetMethod(true);
            return method != null && method.IsVirtual && !method.IsFinal && (method.IsPublic || method.IsFamily || method.IsFamilyOrAssembly);
        }

        private static IEnumerable<MemberInfo> AllMembers(Type type, BindingFlags flags)
        {
            IEnumerable<MemberInfo> result = type.GetMembers(flags);
            if (type.IsInterface && (flags & BindingFlags.Instance) != 0)
            {
                foreach (Type inherited in type.GetInterfaces())
                    result = result.Concat(inherited.GetMembers(flags));
                result = result.Concat(typeof(object).GetMembers(flags));
            }

            return result;
        }

        private IEnumerable<MethodInfo> GetExtensionMethods(Type type)
        {
            var names = new List<string> { type.Name };
            for (Type t = type.BaseType; t != null; t = t.BaseType)
                names.Add(t.Name);
            names.AddRange(type.GetInterfaces().Select(i => i.Name));
            return names.Distinct().SelectMany(NetTypes.GetExtensionMethods);
        }

        private static Type ElementType(Type type)
        {
            if (type == null)
                return null;
            if (type.IsArray)
                return type.GetElementType();
            if (type == typeof(string))
                return typeof(char);
            return type.GetProperty("Item", BindingFlags.Public | BindingFlags.Instance)?.PropertyType ??
                type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.Name == "IEnumerable`1")?.GetGenericArguments()[0];
        }

        /// <summary>
        /// Gives where the expression that ends at <paramref name="end"/> starts: names, dots and
        /// balanced (), [] and &lt;&gt; groups.
        /// </summary>
        private static int ExpressionStart(string text, int end)
        {
            int i = end;
            int depth = 0;
            while (i > 0)
            {
                char ch = text[i - 1];
                if (ch == ')' || ch == ']')
                    depth++;
                else if (ch == '(' || ch == '[')
                {
                    if (depth == 0)
                        break;
                    depth--;
                }
                else if (depth == 0 && !(char.IsLetterOrDigit(ch) || ch == '_' || ch == '.'))
                    break;
                i--;
            }

            return i;
        }

        /// <summary>
        /// Splits "a.b(c.d).e[0]" into "a", "b(c.d)", "e[0]".
        /// </summary>
        private static List<string> SplitMembers(string expr)
        {
            var parts = new List<string>();
            int depth = 0;
            int start = 0;
            for (int i = 0; i <= expr.Length; i++)
            {
                char ch = i < expr.Length ? expr[i] : '.';
                if (ch == '(' || ch == '[')
                    depth++;
                else if (ch == ')' || ch == ']')
                    depth--;
                else if (ch == '.' && depth == 0)
                {
                    string part = expr.Substring(start, i - start).Trim();
                    if (part.Length > 0)
                        parts.Add(part);
                    start = i + 1;
                }
            }

            return parts;
        }

        private static string StripArguments(string part, out bool call, out bool index)
        {
            call = part.EndsWith(")");
            index = part.EndsWith("]");
            int cut = part.IndexOfAny(new[] { '(', '[', '<' });
            return (cut >= 0 ? part.Substring(0, cut) : part).Trim();
        }
    }

    /// <summary>
    /// Descriptions of members from the XML documentation file beside their assembly (cached per assembly).
    /// </summary>
    public static class DescriptionHelper
    {
        private static readonly Dictionary<Assembly, Dictionary<string, string>> Docs = new Dictionary<Assembly, Dictionary<string, string>>();

        /// <summary>
        /// Gives the summary the documentation gives the member, or an empty string.
        /// </summary>
        public static string GetDescription(MemberInfo member)
        {
            Type type = member as Type ?? member.DeclaringType;
            if (type == null)
                return string.Empty;
            Dictionary<string, string> docs;
            lock (Docs)
            {
                if (!Docs.TryGetValue(type.Assembly, out docs))
                {
                    docs = Load(type.Assembly);
                    Docs[type.Assembly] = docs;
                }
            }

            string prefix = member is Type ? "T:" : member is MethodInfo ? "M:" : member is PropertyInfo ? "P:" : member is FieldInfo ? "F:" : "E:";
            string key = prefix + (member is Type ? type.FullName : type.FullName + "." + member.Name);
            string found = docs.Keys.FirstOrDefault(k => k == key || k.StartsWith(key + "(", StringComparison.Ordinal));
            return found != null ? docs[found] : string.Empty;
        }

        /// <summary>
        /// Forgets the documentation read for the assembly.
        /// </summary>
        public static void UnloadAssembly(Assembly assembly)
        {
            lock (Docs)
                Docs.Remove(assembly);
        }

        private static Dictionary<string, string> Load(Assembly assembly)
        {
            var result = new Dictionary<string, string>();
            try
            {
                string path = assembly.IsDynamic || string.IsNullOrEmpty(assembly.Location) ? null : Path.ChangeExtension(assembly.Location, ".xml");
                if (path == null || !File.Exists(path))
                    return result;
                var doc = System.Xml.Linq.XDocument.Load(path);
                foreach (var element in doc.Descendants("member"))
                {
                    string name = (string)element.Attribute("name");
                    string summary = element.Element("summary")?.Value;
                    if (name != null && summary != null)
                        result[name] = string.Join(" ", summary.Split(new[] { ' ', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries));
                }
            }
            catch (Exception)
            {
            }

            return result;
        }
    }
}

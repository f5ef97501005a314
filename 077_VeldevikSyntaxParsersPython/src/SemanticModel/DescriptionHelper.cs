/*
 * Gives the description of a reflected .NET type, member or parameter: the summary (or param)
 * text of its XML documentation file, looked up beside the assembly and in the default
 * assemblies' folders. Files are read once and cached; without a file the description is empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
    public static class DescriptionHelper
    {
        private static readonly IDictionary<Assembly, IDictionary<string, XElement>> docs =
            new Dictionary<Assembly, IDictionary<string, XElement>>();

        public static string GetDescription(Type type)
        {
            return type == null ? string.Empty : GetSummary(type.Assembly, "T:" + GetTypeName(type));
        }

        public static string GetDescription(MemberInfo member)
        {
            if (member == null)
                return string.Empty;
            if (member is Type type)
                return GetDescription(type);
            var element = FindMember(member);
            return GetText(element?.Element("summary"));
        }

        public static string GetDescription(ParameterInfo parameter)
        {
            if (parameter?.Member == null)
                return string.Empty;
            var element = FindMember(parameter.Member);
            var param = element?.Elements("param").FirstOrDefault(x => (string)x.Attribute("name") == parameter.Name);
            return GetText(param);
        }

        private static XElement FindMember(MemberInfo member)
        {
            var declaring = member.DeclaringType;
            if (declaring == null)
                return null;
            string prefix;
            string name = member.Name;
            switch (member)
            {
                case MethodBase method:
                    prefix = "M:";
                    name = method.IsConstructor ? "#ctor" : method.Name;
                    var parameters = method.GetParameters();
                    if (parameters.Length > 0)
                        name += "(" + string.Join(",", parameters.Select(p => GetTypeName(p.ParameterType))) + ")";
                    break;
                case PropertyInfo _:
                    prefix = "P:";
                    break;
                case FieldInfo _:
                    prefix = "F:";
                    break;
                case EventInfo _:
                    prefix = "E:";
                    break;
                default:
                    return null;
            }
            var members = LoadDoc(declaring.Assembly);
            XElement element;
            members.TryGetValue(prefix + GetTypeName(declaring) + "." + name, out element);
            return element;
        }

        private static string GetSummary(Assembly assembly, string key)
        {
            XElement element;
            LoadDoc(assembly).TryGetValue(key, out element);
            return GetText(element?.Element("summary"));
        }

        private static string GetText(XElement element)
        {
            if (element == null)
                return string.Empty;
            var text = string.Concat(element.Nodes().Select(n =>
                n is XElement e ? ((string)e.Attribute("cref") ?? (string)e.Attribute("name") ?? e.Value) : n.ToString()));
            text = text.Replace("T:", string.Empty).Replace("M:", string.Empty).Replace("P:", string.Empty);
            return string.Join(" ", text.Split(new[] { ' ', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries));
        }

        private static string GetTypeName(Type type)
        {
            if (type.IsByRef)
                return GetTypeName(type.GetElementType()) + "@";
            if (type.IsArray)
                return GetTypeName(type.GetElementType()) + "[]";
            return (type.FullName ?? type.Name).Replace('+', '.');
        }

        private static IDictionary<string, XElement> LoadDoc(Assembly assembly)
        {
            IDictionary<string, XElement> members;
            lock (docs)
            {
                if (docs.TryGetValue(assembly, out members))
                    return members;
                members = new Dictionary<string, XElement>();
                docs[assembly] = members;
            }
            try
            {
                var file = FindDocFile(assembly);
                if (file != null)
                {
                    foreach (var element in XDocument.Load(file).Descendants("member"))
                    {
                        var name = (string)element.Attribute("name");
                        if (name != null)
                            members[name] = element;
                    }
                }
            }
            catch
            {
                // A broken or unreadable documentation file gives no descriptions.
            }
            return members;
        }

        private static string FindDocFile(Assembly assembly)
        {
            string location = assembly.IsDynamic ? string.Empty : assembly.Location;
            if (string.IsNullOrEmpty(location))
                return null;
            var fileName = Path.GetFileNameWithoutExtension(location) + ".xml";
            var candidate = Path.ChangeExtension(location, ".xml");
            if (File.Exists(candidate))
                return candidate;
            try
            {
                foreach (var folder in DotNetCoreDescriptionHelper.GetXmlDocFolders())
                {
                    if (string.IsNullOrEmpty(folder))
                        continue;
                    candidate = Path.Combine(folder, fileName);
                    if (File.Exists(candidate))
                        return candidate;
                }
            }
            catch
            {
                // No default assemblies known: no further folders to look in.
            }
            return null;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Veldevik.TsTypedefsGenerator.Core.TsModels;

namespace Veldevik.TsTypedefsGenerator.Core.Net4
{
    /// <summary>
    /// Provides documentation from XML files.
    /// https://stackoverflow.com/questions/8058197/is-there-any-way-to-get-xml-documentation-for-a-specific-class-method
    /// Modificated to use ts doccomment format:
    /// /**
    /// * Adds two integers.
    /// * @param x 
    /// * @param y 
    /// */
    /// </summary>
    public class XmlDocumentationProvider
    {
        /// <summary>
        /// Type name
        /// { @link https://msdn.microsoft.com/zh-cn/library/kzh60b9f.aspx }
        /// </summary>
        private const string TypeExpression = "T:{0}";
        /// <summary>
        /// Method name
        /// { @link https://msdn.microsoft.com/en-US/library/f02979c7.aspx }
        /// </summary>
        private const string MethodExpression = "M:{0}";
        /// <summary>
        /// Property name
        /// { @link https://msdn.microsoft.com/en-us/library/5ast78ax.aspx }
        /// </summary>
        private const string PropertyExpression = "P:{0}";
        /// <summary>
        /// Event name
        /// { @link https://msdn.microsoft.com/en-us/library/b630c9sc.aspx }
        /// </summary>
        private const string EventExpression = "E:{0}";
        /// <summary>
        /// Field name
        /// { @link https://msdn.microsoft.com/en-US/library/ms229032(v=vs.100).aspx#Anchor_5 }
        /// </summary>
        private const string FieldExpression = "F:{0}";
        /// <summary>
        /// Constructor
        /// </summary>
        private const string ConstructorName = ".ctor";
        /// <summary>
        /// Class reference
        /// </summary>
        private const string TypeReference = "cref=\"";
        /// <summary>
        /// Parameter reference
        /// </summary>
        private const string ParamReference = "<paramref name=\"";
        /// <summary>
        /// Language keyword reference
        /// </summary>
        private const string LangwordReference = "<see langword=\"";

        /// <summary>
        /// Members' documentation
        /// Member signature (with type full name), member documentation
        /// </summary>
        private IDictionary<string, string> documentation;

        /// <summary>
        /// Creates an <see cref="XmlDocumentationProvider"/> for an XML file.
        /// </summary>
        /// <param name="documentPath">The physical path to the XML1.0 document.</param>
        public XmlDocumentationProvider(string documentPath)
        {
            // A null path throws here. A missing or malformed file throws from XmlDocument.Load
            // during construction.
            if (documentPath == null)
            {
                throw new ArgumentNullException("documentPath");
            }

            // Keys are member IDs such as "M:Ns.Type.Add(System.Int32,System.Int32)", plus derived
            // ".param:name" and ".returns" keys.
            documentation = new Dictionary<string, string>();

            LoadDocument(documentPath);
        }

        /// <summary>
        /// Retrieve documentation for member, such as type, method, property, or even parameter in method.
        /// </summary>
        /// <param name="member">member information</param>
        /// <returns>returns documentation for the member</returns>
        public string GetDocumentation(MemberInfo member)
        {
            // example: $"{type.FullName}.{method.Name}"
            string memberFullName = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", GetTypeName(member.DeclaringType), member.Name);
            // Defaults to the "P:" prefix, so member kinds not handled below are looked up as
            // properties.
            string memberExpression = PropertyExpression;

            switch (member.MemberType)
            {
                case MemberTypes.Field:
                    memberExpression = FieldExpression;
                    break;
                case MemberTypes.Property:
                    memberExpression = member is EventPropertyInfo ? EventExpression : PropertyExpression;
                    break;
                case MemberTypes.Constructor:
                case MemberTypes.Method:
                    // Methods use the escaped name: '<' and '>' become braces and ',' becomes '@'.
                    memberFullName = GetEscapedMemberName(member);
                    memberExpression = MethodExpression;

                    if (member is MethodBase)
                    {
                        if (string.Compare(member.Name, ConstructorName) == 0)
                        {
                            memberFullName = memberFullName.Replace(member.Name, member.Name.Replace(".", "#"));
                        }

                        MethodBase method = member as MethodBase;
                        ParameterInfo[] parameters = method.GetParameters();
                        // Parameterless methods get no "()" suffix, the same as member IDs, which
                        // omit empty parentheses.
                        if (parameters.Length != 0)
                        {
                            memberFullName += "(";
                            for (int i = 0; i < parameters.Length; i++)
                            {
                                string parameterType = GetParameterType(parameters[i]);
                                // Parameter types are joined by commas without spaces, e.g.
                                // "(System.Int32,System.Int32)".
                                memberFullName += i == 0 ? parameterType : "," + parameterType;
                            }

                            memberFullName += ")";
                        }

                        string signatureExpression = string.Format(CultureInfo.InvariantCulture, memberExpression, memberFullName);
                        string signatureDocumentation = GetDocumentation(signatureExpression);

                        // @param and @return lines are appended only when a summary was found and
                        // the method has parameters. Constructors pass a null return type, so they
                        // never get @return.
                        if (!string.IsNullOrEmpty(signatureDocumentation) && parameters.Length != 0)
                            signatureDocumentation = signatureDocumentation + "\r\n" + GetParametersAndReturn(signatureExpression, parameters.ToList(), (method as MethodInfo)?.ReturnType);

                        return signatureDocumentation;
                    }

                    break;
            }

            // Fields and properties become "F:" or "P:" plus "DeclaringType.Name".
            string expression = string.Format(CultureInfo.InvariantCulture, memberExpression, memberFullName);
            return GetDocumentation(expression);
        }

        /// <summary>
        /// Retrieve documentation for member by its expression.
        /// </summary>
        /// <param name="expression">Expression of member</param>
        /// <returns>returns documentation for the member</returns>
        public string GetDocumentation(string expression)
        {
            string v;
            if (documentation.TryGetValue(expression, out v))
                return v;
            // A member with no entry yields an empty string, never null.
            return string.Empty;
        }

        /// <summary>
        /// Retrieve documentation for type.
        /// </summary>
        /// <param name="type">Type of .Net</param>
        /// <returns>returns documentation for the type</returns>
        public string GetDocumentation(Type type)
        {
            string typeName = GetTypeName(type);
            string expression = string.Format(CultureInfo.InvariantCulture, TypeExpression, typeName);
            return GetDocumentation(expression);
        }

        /// <summary>
        /// Member name transformed to expression for searching documentaion
        /// </summary>
        /// <param name="method">MethodInfo</param>
        /// <returns>Memeber name transformed to expression</returns>
        private static string GetMemberName(MethodInfo method)
        {
            // example: $"{type.FullName}.{method.Name}"
            string name = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", GetTypeName(method.DeclaringType), method.Name);

            ParameterInfo[] parameters = method.GetParameters();
            if (parameters.Length != 0)
            {
                string[] parameterTypeNames = parameters.Select(param => GetTypeName(param.ParameterType)).ToArray();
                name += string.Format(CultureInfo.InvariantCulture, "({0})", string.Join(",", parameterTypeNames));
            }
            return name;
        }

        /// <summary>
        /// Parameter type name for generic type or array type.
        /// </summary>
        /// <param name="paramInfo">ParameterInfo</param>
        /// <returns>Parameter type name</returns>
        private static string GetParameterType(ParameterInfo paramInfo)
        {
            Type paramType = paramInfo.ParameterType;

            if (paramType == null)
            {
                return string.Empty;
            }

            // By-ref types print with a trailing '&'. Member IDs write this as '@'.
            string paramTypeName = paramType.ToString().Replace('&', '@');

            try
            {
                if (paramType.IsGenericType)
                {
                    string genericTypeNames = string.Empty;
                    Type[] genericArgTypes = paramType.GetGenericArguments();
                    for (int i = 0; i < genericArgTypes.Length; i++)
                    {
                        Type genericArgType = genericArgTypes[i];
                        // Arguments that are generic parameters become "`" (or "``" for method
                        // parameters) plus their position; generic arguments are written recursively.
                        string genericTypeName = GetGenericArgumentName(genericArgType);

                        genericTypeNames = genericTypeNames == string.Empty ? genericTypeName : genericTypeNames + "," + genericTypeName;
                    }

                    // Example: List<string> prints as
                    // "System.Collections.Generic.List`1[System.String]". Stripping at the
                    // backtick and appending braces gives
                    // "System.Collections.Generic.List{System.String}".
                    paramTypeName = StripGenericTypeName(paramTypeName) + "{" + genericTypeNames + "}";
                }
                else if (paramType.IsGenericParameter)
                {
                    paramTypeName = string.Format("`{0}", paramType.GenericParameterPosition);
                }
                else if (paramType.ContainsGenericParameters)
                {
                    paramTypeName = "`1";
                }
            }
            catch
            {
            }

            if (paramType.IsPointer && !paramTypeName.EndsWith("*"))
            {
                paramTypeName = paramTypeName + "*";
            }

            if (paramType.IsArray && !paramTypeName.EndsWith("]"))
            {
                paramTypeName = paramTypeName + "[]";
            }

            if (paramInfo.IsOut && !paramTypeName.EndsWith("@"))
            {
                paramTypeName = paramTypeName + "@";
            }

            return paramTypeName;
        }

        /// <summary>
        /// Get the type name with the trailing number of type arguments removed. 
        /// This would include type arguments of nested types
        /// </summary>
        /// <param name="typeName">Raw full name of type</param>
        /// <returns>Return the type name with the trailing number of type arguments removed.</returns>
        private static string StripGenericTypeName(string typeName)
        {
            // A backtick at index 0 is a positional placeholder such as "`0", so it is returned
            // intact rather than cut to an empty string.
            int index = typeName.IndexOf('`');
            if (index <= 0)
            {
                return typeName;
            }

            return typeName.Substring(0, index);
        }

        /// <summary>
        /// Member ID form of a generic argument type.
        /// </summary>
        private static string GetGenericArgumentName(Type type)
        {
            if (type.IsGenericParameter)
            {
                return (type.DeclaringMethod != null ? "``" : "`") + type.GenericParameterPosition;
            }

            if (!type.IsGenericType)
            {
                return type.ToString();
            }

            return StripGenericTypeName(GetTypeName(type)) + "{" + string.Join(",", type.GetGenericArguments().Select(t => GetGenericArgumentName(t))) + "}";
        }

        /// <summary>
        /// Escaped name of member
        /// </summary>
        /// <param name="member">MemberInfo</param>
        /// <returns>Escaped name of member</returns>
        private static string GetEscapedMemberName(MemberInfo member)
        {
            StringBuilder name = new StringBuilder();

            // example: $"{type.FullName}.{method.Name}"
            name.Append(GetTypeName(member.DeclaringType) + ".");
            // Member IDs cannot hold '<' or ','. Generic method names use braces and '@' instead.
            name.Append(member.Name.Replace(',', '@').Replace('<', '{').Replace('>', '}'));

            return name.ToString();
        }

        /// <summary>
        /// Type full name: namespace.typename
        /// </summary>
        /// <param name="type">Type</param>
        /// <returns>Type full name</returns>
        private static string GetTypeName(Type type)
        {
            // Taking the type.FullName and replacing + with . except for type arguments, following the approach of the C# <see cref="cref"/>.
            string typeName = type.FullName;

            // Generic types use the open definition's FullName, which keeps the arity suffix, e.g.
            // "System.Collections.Generic.List`1".
            if (type.IsGenericType)
            {
                typeName = type.GetGenericTypeDefinition().FullName;
            }
            else if (type.IsGenericParameter)
            {
                // Generic parameters are written positionally, e.g. the first type parameter
                // becomes "`0".
                typeName = string.Format("`{0}", type.GenericParameterPosition);
            }
            
            // Nested types are separated by '+' in FullName but by '.' in member IDs.
            if (type.IsNested && typeName != null)
            {
                typeName = typeName.Replace("+", ".");
            }

            // FullName can be null, for instance for types built from open generic parameters. In
            // that case the simple Name is used.
            if (typeName == null)
            {
                typeName = type.Name;
            }

            return typeName;
        }

        private static string GetNodeName(XmlNode node)
        {
            // get name attribute, with the name X provided by <member name="X">
            if (node.Attributes != null)
            {
                foreach (XmlAttribute attribute in node.Attributes)
                {
                    if (attribute.Name == "name")
                    {
                        // The first "name" attribute is used, and '#' is stored as '.', except in
                        // "#ctor". Nodes without a name attribute yield an empty string.
                        return attribute.InnerText.Replace("#", ".").Replace("..ctor", ".#ctor");
                    }
                }
            }

            return string.Empty;
        }

        private static string GetInnerText(XmlNode node)
        {
            string text = string.Empty;

            if (node is XmlText)
            {
                text = node.InnerText;

                // Removes a member-kind prefix such as "T:"; a colon elsewhere in the text is
                // kept.
                int n = text.IndexOf(":");
                if (n == 1 && "TMNPFE".IndexOf(text[0]) >= 0)
                {
                    text = text.Substring(n + 1);
                }

                // trim .ctor()
                n = text.IndexOf(".#ctor");
                if (n >= 0)
                {
                    text = text.Substring(0, n);
                }
            }
            else if (node.HasChildNodes)
            {
                // use recursion, enumerate every child nodes
                foreach (XmlNode child in node.ChildNodes)
                {
                    text += GetInnerText(child);

                    // Each <para> child is followed by a CRLF, so paragraphs stay on separate
                    // lines.
                    if (child.Name == "para")
                    {
                        text += "\r\n";
                    }
                }
            }
            else if (node is XmlElement)
            {
                // Empty elements are reduced to the name they reference. Empty elements of any
                // other kind add no text.
                if (node.OuterXml.Contains(TypeReference))
                {
                    // Example: <see cref="T:Ns.Foo`1" /> matches with group 2 = Ns.Foo`1".
                    // Trimming the quote and the arity gives "Ns.Foo".
                    string pattern = @"<[A-Za-z= ]+cref=""([TMNPFE]+|Overload):([^\/\>]+) />";
                    text = Regex.Replace(node.OuterXml, pattern, "$2").TrimEnd('"');
                    text = StripGenericTypeName(text);
                }
                else if (node.OuterXml.StartsWith(ParamReference))
                {
                    // Only names of letters, digits and dots match. Anything else is left as the
                    // raw element XML.
                    string pattern = @"<paramref name=""([A-Za-z0-9\.]+)"" />";
                    text = Regex.Replace(node.OuterXml, pattern, "$1");
                }
                else if (node.OuterXml.StartsWith(LangwordReference))
                {
                    string pattern = @"<see langword=""([^\/\>]+)"" />";
                    text = Regex.Replace(node.OuterXml, pattern, "$1");
                }
            }

            return text;
        }

        /// <summary>
        /// Searches direct children only and returns the first match, or null when nothing matches.
        /// </summary>
        private static XmlNode GetNodeByName(XmlNode node, string nodeName)
        {
            if (node != null && node.HasChildNodes)
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    if (child.Name == nodeName)
                    {
                        return child;
                    }
                }
            }

            return null;
        }

        private static string GetNodeSummary(XmlNode node)
        {
            XmlNode summaryNode = GetNodeByName(node, "summary");

            if (summaryNode == null)
            {
                return string.Empty;
            }

            return GetInnerText(summaryNode);
        }

        /// <summary>
        /// Loads a XML1.0 document for processing.
        /// </summary>
        /// <param name="documentPath">The path to the XML1.0 document.</param>
        private void LoadDocument(string documentPath)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.Load(documentPath);

            // A document without a root or without a <members> element leaves the dictionary empty
            // rather than throwing.
            XmlElement rootElement = xmlDocument.DocumentElement;

            if (rootElement == null)
            {
                return;
            }

            XmlNode membersNode = GetNodeByName(rootElement, "members");

            if (membersNode == null)
            {
                return;
            }

            for (XmlNode child = membersNode.FirstChild; child != null; child = child.NextSibling)
            {
                // memberName is :
                // "M:RemotePad.WorldUtilities.GetBearingTo(System.Double,System.Double,System.Double,System.Double)"
                string memberName = GetNodeName(child);

                if (!string.IsNullOrEmpty(memberName))
                {
                    // If two members share a name, the later one overwrites the earlier summary.
                    documentation[memberName] = GetNodeSummary(child);
                }

                if (child.HasChildNodes)
                {
                    LoadParametersAndReturns(memberName, child);
                }
            }
        }

        private void LoadParametersAndReturns(string name, XmlNode node)
        {
            if (node.HasChildNodes)
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    if (child.Name == "param")
                    {
                        XmlAttribute attr = child.Attributes["name"];
                        if (attr != null)
                        {
                            // Example key: "M:Ns.T.Add(System.Int32,System.Int32).param:x".
                            // Lookups must build exactly this form.
                            documentation[name + ".param:" + attr.Value] = GetInnerText(child);
                        }
                    }

                    if (child.Name == "returns")
                    {
                        // A second <returns> in the same member overwrites the first.
                        documentation[name + ".returns"] = GetInnerText(child);
                    }
                }
            }
        }

        private string GetParametersAndReturn(string method, IList<ParameterInfo> parameters, Type returnType)
        {
            string s = string.Empty;
            // An empty method key produces no tag lines.
            if (method != string.Empty)
            {
                foreach (ParameterInfo param in parameters)
                {
                    string paramDoc = GetDocumentation(string.Format("{0}.param:{1}", method, param.Name));
                    if (!string.IsNullOrEmpty(paramDoc))
                    {
                        s += string.Format("@param {0} {1}\r\n", param.Name, paramDoc);
                    }
                    else
                    {
                        // Undocumented parameters still get a bare @param line, so every parameter
                        // is listed.
                        s += string.Format("@param {0}\r\n", param.Name);
                    }
                }

                // Void is detected by its lower-cased Name. Non-void methods always get an @return
                // line, even when its text is empty.
                if (returnType != null && returnType.Name.ToLower() != "void")
                {
                    string returnDoc = GetDocumentation(string.Format("{0}.returns", method));
                    s += string.Format("@return {0}\r\n", returnDoc);
                }
            }

            return s;
        }
    }
}

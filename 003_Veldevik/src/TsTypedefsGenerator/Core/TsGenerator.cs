using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Veldevik.TsTypedefsGenerator.Core.Extensions;
using Veldevik.TsTypedefsGenerator.Core.Net4;
using Veldevik.TsTypedefsGenerator.Core.TsModels;

namespace Veldevik.TsTypedefsGenerator.Core
{
	/// <summary>
	/// Writes TypeScript declarations (.d.ts) for a model: one file per assembly, and a root file
	/// that references them and declares the host variables. A CLR type that is not declared is
	/// referred to as any.
	/// </summary>
	public class TsGenerator
	{
		private static readonly HashSet<string> ReservedWords = new HashSet<string>(new[]
		{
			"break", "case", "catch", "class", "const", "continue", "debugger", "default", "delete", "do", "else", "enum",
			"export", "extends", "false", "finally", "for", "function", "if", "import", "in", "instanceof", "new", "null",
			"return", "super", "switch", "this", "throw", "true", "try", "typeof", "var", "void", "while", "with",
			"implements", "interface", "let", "package", "private", "protected", "public", "static", "yield", "arguments", "eval",
		});

		private readonly Dictionary<Assembly, XmlDocumentationProvider> documentation = new Dictionary<Assembly, XmlDocumentationProvider>();
		private TsModel model;

		/// <summary>
		/// Lets the caller name an assembly's file; unhandled, it is "&lt;assembly name&gt;.d.ts".
		/// </summary>
		public event EventHandler<TsGeneratorAssemblyNameEventArgs> ResolveGeneratedAssemblyTypedefFileName;

		public TsGeneratorOutput Generate(TsModel model)
		{
			this.model = model;
			var files = new List<GeneratorOutputForAssembly>();
			var root = new ScriptBuilder();

			foreach (var assemblyGroup in model.Members.GroupBy(x => x.Type.Assembly))
			{
				var fileName = GetFileName(assemblyGroup.Key);
				var sb = new ScriptBuilder();
				foreach (var container in assemblyGroup.GroupBy(x => x.ContainerName ?? string.Empty))
				{
					if (container.Key.Length == 0)
					{
						foreach (var member in container)
							WriteMember(sb, member, "declare ");
						continue;
					}

					sb.AppendLineIndented("declare namespace " + container.Key + " {");
					using (sb.IncreaseIndentation())
					{
						foreach (var member in container)
							WriteMember(sb, member, string.Empty);
					}
					sb.AppendLineIndented("}");
				}

				files.Add(new GeneratorOutputForAssembly(fileName, sb.ToString()));
				root.AppendLineIndented("/// <reference path=\"" + fileName.Replace('\\', '/') + "\" />");
			}

			foreach (var variable in model.Variables)
				root.AppendLineIndented("declare var " + variable.VariableName + ": " + GetTypeName(variable.VariableType.Type, null) + ";");

			return new TsGeneratorOutput(files, root.ToString());
		}

		private string GetFileName(Assembly assembly)
		{
			var args = new TsGeneratorAssemblyNameEventArgs(assembly);
			ResolveGeneratedAssemblyTypedefFileName?.Invoke(this, args);
			return args.Handled ? args.FileNameReferencedFromRoot : assembly.GetName().Name + ".d.ts";
		}

		private void WriteMember(ScriptBuilder sb, TsModuleMember member, string declare)
		{
			if (member is TsEnum tsEnum)
			{
				WriteDocumentation(sb, member, () => GetDocumentationProvider(member)?.GetDocumentation(member.Type));
				sb.AppendLineIndented(declare + "enum " + member.Name + " {");
				using (sb.IncreaseIndentation())
				{
					foreach (var value in tsEnum.Values)
						sb.AppendLineIndented(value.Key + " = " + value.Value.ToString(CultureInfo.InvariantCulture) + ",");
				}
				sb.AppendLineIndented("}");
				return;
			}

			var tsClass = (TsClass)member;
			var typeParameters = tsClass.GenericParameterNames;
			var scope = new HashSet<string>(typeParameters);
			WriteDocumentation(sb, member, () => GetDocumentationProvider(member)?.GetDocumentation(member.Type));
			sb.AppendLineIndented(declare + "class " + member.Name + GetTypeParameters(typeParameters, true) + " {");
			using (sb.IncreaseIndentation())
			{
				foreach (var constructor in tsClass.Constructors)
					WriteMethod(sb, member, constructor, scope);

				var names = new HashSet<string>();
				foreach (var property in tsClass.Properties.Where(x => !x.IsIgnored))
				{
					var isStatic = IsStatic(property.MemberInfo);
					// A member hidden in a derived type is listed once, with the derived type's
					// declaration, which comes first.
					if (!IsValidMemberName(property.Name) || !names.Add((isStatic ? "static " : string.Empty) + property.Name))
						continue;
					WriteDocumentation(sb, member, () => property.MemberInfo is FakePropertyInfo && !(property.MemberInfo is EventPropertyInfo)
						? null : GetDocumentationProvider(member)?.GetDocumentation(property.MemberInfo));
					var readOnly = !(property.MemberInfo is PropertyInfo p ? p.CanWrite : !((FieldInfo)property.MemberInfo).IsInitOnly && !((FieldInfo)property.MemberInfo).IsLiteral);
					sb.AppendLineIndented((isStatic ? "static " : string.Empty) + (readOnly ? "readonly " : string.Empty) +
						property.Name + ": " + GetTypeName(property.PropertyType.Type, scope) + ";");
				}

				foreach (var method in tsClass.Methods)
				{
					if (!IsValidMemberName(method.Name) || names.Contains((method.IsStatic ? "static " : string.Empty) + method.Name))
						continue;
					WriteMethod(sb, member, method, scope);
				}
			}
			sb.AppendLineIndented("}");
		}

		private void WriteMethod(ScriptBuilder sb, TsModuleMember member, TsMethod method, HashSet<string> classScope)
		{
			// Scripts pass a generic method's type arguments as leading host type arguments
			// (host.cast(System.Int32, value)): that form is declared first.
			if (method.GenericParameterNames.Count != 0)
				WriteMethod(sb, member, method, classScope, true);
			WriteMethod(sb, member, method, classScope, false);
		}

		private void WriteMethod(ScriptBuilder sb, TsModuleMember member, TsMethod method, HashSet<string> classScope, bool typeArguments)
		{
			var scope = new HashSet<string>(classScope);
			if (!typeArguments)
				foreach (var name in method.GenericParameterNames)
					scope.Add(name);

			var parameters = new List<string>();
			var parameterNames = new HashSet<string>();
			if (typeArguments)
				foreach (var name in method.GenericParameterNames)
					parameters.Add(GetParameterName("type" + name, parameterNames) + ": any");
			for (int i = 0; i < method.Parameters.Count; i++)
			{
				var parameter = method.Parameters[i];
				var name = GetParameterName(parameter.Name, parameterNames);
				var type = parameter.ParameterType.Type;
				if (parameter.IsParamArray)
				{
					parameters.Add("..." + name + ": " + GetTypeName(type, scope));
					continue;
				}
				// Optional only where every later parameter is optional too.
				var optional = method.Parameters.Skip(i).All(x => x.IsOptional && !x.IsParamArray);
				parameters.Add(name + (optional ? "?: " : ": ") + GetTypeName(type, scope));
			}

			WriteDocumentation(sb, member, () => GetDocumentationProvider(member)?.GetDocumentation(method.MethodBase));
			if (method.IsConstructor)
			{
				sb.AppendLineIndented("constructor(" + string.Join(", ", parameters) + ");");
				return;
			}
			sb.AppendLineIndented((method.IsStatic ? "static " : string.Empty) + method.Name +
				(typeArguments ? string.Empty : GetTypeParameters(method.GenericParameterNames, false)) + "(" + string.Join(", ", parameters) + "): " +
				GetTypeName(method.ReturnType.Type, scope) + ";");
		}

		private static string GetParameterName(string name, HashSet<string> used)
		{
			if (string.IsNullOrEmpty(name) || ReservedWords.Contains(name) || !IsValidMemberName(name))
				name = "_" + (string.IsNullOrEmpty(name) ? "param" : name);
			while (!used.Add(name))
				name = name + "_";
			return name;
		}

		private static string GetTypeParameters(IReadOnlyList<string> names, bool withDefaults)
		{
			if (names.Count == 0)
				return string.Empty;
			return "<" + string.Join(", ", names.Select(x => withDefaults ? x + " = any" : x)) + ">";
		}

		/// <summary>
		/// The TypeScript name of a CLR type as written inside a declaration whose generic parameters
		/// are <paramref name="scope"/>.
		/// </summary>
		public string GetTypeName(Type type, ISet<string> scope)
		{
			if (type == null)
				return SystemTypeKind.Any.ToTypeScriptString();
			if (type.IsByRef || type.IsPointer)
				return SystemTypeKind.Any.ToTypeScriptString();
			if (type.IsNullable())
				type = type.GetNullableValueType();
			if (type.IsGenericParameter)
				return scope != null && scope.Contains(type.Name) ? type.Name : SystemTypeKind.Any.ToTypeScriptString();
			if (type.IsArray)
				return "Array<" + GetTypeName(type.GetElementType(), scope) + ">";

			SystemTypeKind kind;
			if (TryGetSystemTypeKind(type, out kind))
				return kind.ToTypeScriptString();

			var declaration = model.FindDeclaration(type);
			if (declaration == null)
				return SystemTypeKind.Any.ToTypeScriptString();

			var name = declaration.QualifiedName;
			if (declaration is TsClass tsClass && tsClass.GenericParameterNames.Count != 0 && type.IsGenericType && !type.IsGenericTypeDefinition)
			{
				var arguments = type.GetGenericArguments();
				if (arguments.Length <= tsClass.GenericParameterNames.Count)
					name += "<" + string.Join(", ", arguments.Select(x => GetTypeName(x, scope))) + ">";
			}
			return name;
		}

		private static bool TryGetSystemTypeKind(Type type, out SystemTypeKind kind)
		{
			kind = SystemTypeKind.Any;
			if (type == typeof(void))
				kind = SystemTypeKind.Void;
			else if (type == typeof(string) || type == typeof(char))
				kind = SystemTypeKind.String;
			else if (type == typeof(bool))
				kind = SystemTypeKind.Bool;
			else if (type == typeof(DateTime))
				kind = SystemTypeKind.Date;
			else if (type == typeof(object))
				kind = SystemTypeKind.Any;
			else if (type.IsPrimitive || type == typeof(decimal))
				kind = type == typeof(IntPtr) || type == typeof(UIntPtr) ? SystemTypeKind.Any : SystemTypeKind.Number;
			else
				return false;
			return true;
		}

		private static bool IsStatic(MemberInfo member)
		{
			if (member is FakePropertyInfo fake)
				return fake.IsStatic;
			if (member is PropertyInfo property)
				return (property.GetGetMethod() ?? property.GetSetMethod())?.IsStatic == true;
			return member is FieldInfo field && field.IsStatic;
		}

		private static bool IsValidMemberName(string name)
		{
			if (string.IsNullOrEmpty(name) || name == "constructor" || name == "prototype")
				return false;
			if (!(char.IsLetter(name[0]) || name[0] == '_' || name[0] == '$'))
				return false;
			return name.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '$');
		}

		private void WriteDocumentation(ScriptBuilder sb, TsModuleMember member, Func<string> getText)
		{
			if (member.AdditionalInfo == null || !member.AdditionalInfo.GenerateDescription)
				return;
			var text = getText();
			if (string.IsNullOrWhiteSpace(text))
				return;
			sb.AppendLineIndented("/**");
			foreach (var line in text.Replace("\r\n", "\n").Split('\n').Select(x => x.Trim()).Where(x => x.Length != 0))
				sb.AppendLineIndented(" * " + line.Replace("*/", "* /"));
			sb.AppendLineIndented(" */");
		}

		/// <summary>
		/// The XML documentation file beside the assembly (Name.xml), read once; null when there is none.
		/// </summary>
		private XmlDocumentationProvider GetDocumentationProvider(TsModuleMember member)
		{
			var assembly = member.Type.Assembly;
			XmlDocumentationProvider provider;
			if (documentation.TryGetValue(assembly, out provider))
				return provider;
			try
			{
				var location = assembly.IsDynamic ? null : assembly.Location;
				var xmlPath = string.IsNullOrEmpty(location) ? null : Path.ChangeExtension(location, ".xml");
				provider = xmlPath != null && File.Exists(xmlPath) ? new XmlDocumentationProvider(xmlPath) : null;
			}
			catch (Exception)
			{
				provider = null;
			}
			documentation[assembly] = provider;
			return provider;
		}
	}
}

using System;
using Veldevik.Syntax.Parsers.Advanced;

namespace Veldevik.Syntax.CodeCompletion
{
    /// <summary>
    /// The completion repository of Visual Basic: types read from assemblies, named with the
    /// Visual Basic type keywords.
    /// </summary>
    public class VbRepository : ReflectionRepository
    {
        public VbRepository(bool caseSensitive, ISyntaxTree syntaxTree)
            : base(caseSensitive, syntaxTree)
        {
        }

        /// <inheritdoc />
        protected override bool IsBuiltInType(string dataType)
        {
            return VbListMembers.IsVbBuiltInType(dataType);
        }

        /// <inheritdoc />
        protected override string GetTypeName(Type type)
        {
            string name = base.GetTypeName(type);
            switch (name)
            {
                case "int": return "Integer";
                case "long": return "Long";
                case "short": return "Short";
                case "bool": return "Boolean";
                case "string": return "String";
                case "object": return "Object";
                case "double": return "Double";
                case "float": return "Single";
                case "decimal": return "Decimal";
                case "char": return "Char";
                case "byte": return "Byte";
                case "void": return string.Empty;
                default: return name.Replace("<", "(Of ").Replace(">", ")");
            }
        }
    }

    /// <summary>
    /// The Visual Basic completion list (its built-in types coloured as keywords).
    /// </summary>
    public class VbListMembers : NetListMembers
    {
        internal static bool IsVbBuiltInType(string dataType)
        {
            switch (dataType.Split('(')[0])
            {
                case "Boolean":
                case "Byte":
                case "Char":
                case "Date":
                case "Decimal":
                case "Double":
                case "Integer":
                case "Long":
                case "Object":
                case "SByte":
                case "Short":
                case "Single":
                case "String":
                case "UInteger":
                case "ULong":
                case "UShort":
                    return true;
                default:
                    return false;
            }
        }

        /// <inheritdoc />
        protected override bool IsBuiltInType(string dataType)
        {
            return IsVbBuiltInType(dataType);
        }
    }

    /// <summary>
    /// The Visual Basic parameter tip.
    /// </summary>
    public class VbParameterInfo : NetParameterInfo
    {
        /// <inheritdoc />
        protected override bool IsBuiltInType(string dataType)
        {
            return VbListMembers.IsVbBuiltInType(dataType);
        }
    }
}

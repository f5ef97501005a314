/*
 * Python's built-in types as shared symbols: the primitive types (int, float, bool, str, None)
 * and the object types (object, list, dict, tuple, set, range, iterable, function), each with the
 * methods completion lists after a dot.
 */
using System.Collections.Generic;

namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
    /// <summary>
    /// The primitive built-in types.
    /// </summary>
    public class PythonPrimitiveTypeSymbol : PythonClassSymbol
    {
        private static readonly List<IPythonTypeSymbol> types = new List<IPythonTypeSymbol>();

        public static readonly IPythonTypeSymbol VoidType = Register(new PythonPrimitiveTypeSymbol("None"));
        public static readonly IPythonTypeSymbol BoolType = Register(new PythonPrimitiveTypeSymbol("bool"));
        public static readonly IPythonTypeSymbol IntType = Register(new PythonPrimitiveTypeSymbol("int"));
        public static readonly IPythonTypeSymbol FloatType = Register(new PythonPrimitiveTypeSymbol("float"));
        public static readonly IPythonTypeSymbol StringType = Register(new PythonStringTypeSymbol("str"));

        public PythonPrimitiveTypeSymbol(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Whether the symbol is one of the primitive built-in types.
        /// </summary>
        public static bool ContainsType(IPythonSymbol symbol)
        {
            return symbol is IPythonTypeSymbol type && types.Contains(type);
        }

        private static IPythonTypeSymbol Register(IPythonTypeSymbol type)
        {
            types.Add(type);
            return type;
        }

        protected override void AddTypeMembers()
        {
            switch (Name)
            {
                case "int":
                    Members.Add(new PythonMethodSymbol("bit_length", this, IntType));
                    Members.Add(new PythonMethodSymbol("conjugate", this, IntType));
                    Members.Add(new PythonMethodSymbol("to_bytes", this, PythonObjectTypeSymbol.ObjectType, new[] { "length", "byteorder" }, new[] { IntType, StringType }));
                    break;
                case "float":
                    Members.Add(new PythonMethodSymbol("as_integer_ratio", this, PythonObjectTypeSymbol.TupleType));
                    Members.Add(new PythonMethodSymbol("is_integer", this, BoolType));
                    Members.Add(new PythonMethodSymbol("hex", this, StringType));
                    break;
            }
            base.AddTypeMembers();
        }
    }

    /// <summary>
    /// The object built-in types.
    /// </summary>
    public class PythonObjectTypeSymbol : PythonClassSymbol
    {
        private static readonly List<IPythonTypeSymbol> types = new List<IPythonTypeSymbol>();

        public static readonly IPythonTypeSymbol ObjectType = Register(new PythonObjectTypeSymbol("object"));
        public static readonly IPythonTypeSymbol ListType = Register(new PythonObjectTypeSymbol("list"));
        public static readonly IPythonTypeSymbol DictType = Register(new PythonObjectTypeSymbol("dict"));
        public static readonly IPythonTypeSymbol TupleType = Register(new PythonTupleTypeSymbol("tuple"));
        public static readonly IPythonTypeSymbol SetType = Register(new PythonSetTypeSymbol("set"));
        public static readonly IPythonTypeSymbol RangeType = Register(new PythonObjectTypeSymbol("range"));
        public static readonly IPythonTypeSymbol IterableType = Register(new PythonObjectTypeSymbol("iterable"));
        public static readonly IPythonTypeSymbol FunctionType = Register(new PythonObjectTypeSymbol("function"));

        public PythonObjectTypeSymbol(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Whether the symbol is one of the object built-in types.
        /// </summary>
        public static bool ContainsType(IPythonSymbol symbol)
        {
            return symbol is IPythonTypeSymbol type && types.Contains(type);
        }

        private static IPythonTypeSymbol Register(IPythonTypeSymbol type)
        {
            types.Add(type);
            return type;
        }

        protected override void AddTypeMembers()
        {
            var obj = ObjectType;
            var none = PythonPrimitiveTypeSymbol.VoidType;
            var i = PythonPrimitiveTypeSymbol.IntType;
            switch (Name)
            {
                case "list":
                    Members.Add(new PythonMethodSymbol("append", this, none, new[] { "elmnt" }, new[] { obj }));
                    Members.Add(new PythonMethodSymbol("extend", this, none, new[] { "iterable" }, new[] { IterableType }));
                    Members.Add(new PythonMethodSymbol("insert", this, none, new[] { "pos", "elmnt" }, new[] { i, obj }));
                    Members.Add(new PythonMethodSymbol("remove", this, none, new[] { "elmnt" }, new[] { obj }));
                    Members.Add(new PythonMethodSymbol("pop", this, obj, new[] { "pos" }, new[] { i }, 0));
                    Members.Add(new PythonMethodSymbol("clear", this, none));
                    Members.Add(new PythonMethodSymbol("index", this, i, new[] { "elmnt" }, new[] { obj }));
                    Members.Add(new PythonMethodSymbol("count", this, i, new[] { "value" }, new[] { obj }));
                    Members.Add(new PythonMethodSymbol("sort", this, none, new[] { "reverse", "key" }, new[] { PythonPrimitiveTypeSymbol.BoolType, FunctionType }, 0));
                    Members.Add(new PythonMethodSymbol("reverse", this, none));
                    Members.Add(new PythonMethodSymbol("copy", this, ListType));
                    break;
                case "dict":
                    Members.Add(new PythonMethodSymbol("keys", this, ListType));
                    Members.Add(new PythonMethodSymbol("values", this, ListType));
                    Members.Add(new PythonMethodSymbol("items", this, ListType));
                    Members.Add(new PythonMethodSymbol("get", this, obj, new[] { "keyname", "value" }, new[] { obj, obj }, 1));
                    Members.Add(new PythonMethodSymbol("pop", this, obj, new[] { "keyname", "defaultvalue" }, new[] { obj, obj }, 1));
                    Members.Add(new PythonMethodSymbol("popitem", this, TupleType));
                    Members.Add(new PythonMethodSymbol("setdefault", this, obj, new[] { "keyname", "value" }, new[] { obj, obj }, 1));
                    Members.Add(new PythonMethodSymbol("update", this, none, new[] { "iterable" }, new[] { IterableType }));
                    Members.Add(new PythonMethodSymbol("fromkeys", this, DictType, new[] { "keys", "value" }, new[] { IterableType, obj }, 1));
                    Members.Add(new PythonMethodSymbol("clear", this, none));
                    Members.Add(new PythonMethodSymbol("copy", this, DictType));
                    break;
                case "range":
                    Members.Add(new PythonMethodSymbol("count", this, i, new[] { "value" }, new[] { obj }));
                    Members.Add(new PythonMethodSymbol("index", this, i, new[] { "value" }, new[] { obj }));
                    break;
            }
            base.AddTypeMembers();
        }
    }
}

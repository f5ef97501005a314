/*
 * Declares Python's str type for the semantic model by filling the member list with method symbols
 * when the base class calls the override. Each entry names this symbol as owner and a return type
 * taken from the shared primitive or object type singletons. It may also pass two parallel arrays
 * of parameter names and types whose positions correspond. Entries take three shapes: no-argument
 * calls such as lower or isupper, calls whose arrays are followed by an integer, and starred calls
 * followed by -1 and true. Only signatures are recorded; none of the string operations are carried
 * out here.
 */
namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
    public class PythonStringTypeSymbol : PythonClassSymbol
    {
        public PythonStringTypeSymbol(string name) : base(name)
        {
        }

        protected override void AddTypeMembers()
        {
            // Case conversion and trimming calls take no parameters and declare the string type as
            // their result.
            Members.Add(new PythonMethodSymbol("lower", this, PythonPrimitiveTypeSymbol.StringType));
            Members.Add(new PythonMethodSymbol("upper", this, PythonPrimitiveTypeSymbol.StringType));
            Members.Add(new PythonMethodSymbol("strip", this, PythonPrimitiveTypeSymbol.StringType));
            Members.Add(new PythonMethodSymbol("capitalize", this, PythonPrimitiveTypeSymbol.StringType));
            Members.Add(new PythonMethodSymbol("casefold", this, PythonPrimitiveTypeSymbol.StringType));
            // Every is-prefixed predicate takes no argument and is declared with the bool type as
            // its result.
            Members.Add(new PythonMethodSymbol("isalnum", this, PythonPrimitiveTypeSymbol.BoolType));
            Members.Add(new PythonMethodSymbol("isalpha", this, PythonPrimitiveTypeSymbol.BoolType));
            Members.Add(new PythonMethodSymbol("isdecimal", this, PythonPrimitiveTypeSymbol.BoolType));
            Members.Add(new PythonMethodSymbol("isdigit", this, PythonPrimitiveTypeSymbol.BoolType));
            Members.Add(new PythonMethodSymbol("isidentifier", this, PythonPrimitiveTypeSymbol.BoolType));
            Members.Add(new PythonMethodSymbol("islower", this, PythonPrimitiveTypeSymbol.BoolType));
            Members.Add(new PythonMethodSymbol("isnumeric", this, PythonPrimitiveTypeSymbol.BoolType));
            Members.Add(new PythonMethodSymbol("isprintable", this, PythonPrimitiveTypeSymbol.BoolType));
            Members.Add(new PythonMethodSymbol("isspace", this, PythonPrimitiveTypeSymbol.BoolType));
            Members.Add(new PythonMethodSymbol("istitle", this, PythonPrimitiveTypeSymbol.BoolType));
            Members.Add(new PythonMethodSymbol("isupper", this, PythonPrimitiveTypeSymbol.BoolType));
            // join accepts the general iterable type for its single parameter rather than only a
            // list.
            Members.Add(new PythonMethodSymbol("join", this, PythonPrimitiveTypeSymbol.StringType, new string[] { "iterable" }, new IPythonTypeSymbol[] { PythonObjectTypeSymbol.IterableType }));
            // partition and rpartition take one string separator and are declared to return the
            // tuple type rather than a string.
            Members.Add(new PythonMethodSymbol("partition", this, PythonObjectTypeSymbol.TupleType, new string[] { "value" }, new IPythonTypeSymbol[] { PythonPrimitiveTypeSymbol.StringType }));
            Members.Add(new PythonMethodSymbol("rpartition", this, PythonObjectTypeSymbol.TupleType, new string[] { "value" }, new IPythonTypeSymbol[] { PythonPrimitiveTypeSymbol.StringType }));
            Members.Add(new PythonMethodSymbol("swapcase", this, PythonPrimitiveTypeSymbol.StringType));
            Members.Add(new PythonMethodSymbol("title", this, PythonPrimitiveTypeSymbol.StringType));
            // translate takes a dict-typed table, the same dict type both maketrans entries below
            // declare as their result.
            Members.Add(new PythonMethodSymbol("translate", this, PythonPrimitiveTypeSymbol.StringType, new string[] { "table" }, new IPythonTypeSymbol[] { PythonObjectTypeSymbol.DictType }));
            // zfill takes a single int width.
            Members.Add(new PythonMethodSymbol("zfill", this, PythonPrimitiveTypeSymbol.StringType, new string[] { "len" }, new IPythonTypeSymbol[] { PythonPrimitiveTypeSymbol.IntType }));

            // From here each entry passes an integer after the type array that is below its
            // parameter count. For example, replace with three names passes 2, split with two
            // names passes 0, and find with three names passes 1. The names at or after that index
            // are, respectively, count, separator and maxsplit, and start and end.
            Members.Add(new PythonMethodSymbol("replace", this, PythonPrimitiveTypeSymbol.StringType   , new string[] { "oldvalue", "newvalue", "count" }, new IPythonTypeSymbol[] { PythonPrimitiveTypeSymbol.StringType, PythonPrimitiveTypeSymbol.StringType, PythonPrimitiveTypeSymbol.IntType }, 2));
            // split and rsplit declare the list type as their result instead of a string.
            Members.Add(new PythonMethodSymbol("split", this, PythonObjectTypeSymbol.ListType        , new string[] { "separator", "maxsplit" }, new IPythonTypeSymbol[] { PythonPrimitiveTypeSymbol.StringType, PythonPrimitiveTypeSymbol.IntType }, 0));
            Members.Add(new PythonMethodSymbol("center", this, PythonPrimitiveTypeSymbol.StringType   , new string[] { "length", "character" }, new IPythonTypeSymbol[] { PythonPrimitiveTypeSymbol.IntType, PythonPrimitiveTypeSymbol.StringType }, 1));
            Members.Add(new PythonMethodSymbol("count", this, PythonPrimitiveTypeSymbol.IntType      , new string[] { "value", "start", "end" }, new IPythonTypeSymbol[] { PythonPrimitiveTypeSymbol.StringType, PythonPrimitiveTypeSymbol.IntType, PythonPrimitiveTypeSymbol.IntType}, 1));
            Members.Add(new PythonMethodSymbol("encode", this, PythonPrimitiveTypeSymbol.StringType   , new string[] { "encoding", "errors" }, new IPythonTypeSymbol[] { PythonPrimitiveTypeSymbol.StringType, PythonPrimitiveTypeSymbol.StringType }, 0));
            Members.Add(new PythonMethodSymbol("endswith", this, PythonPrimitiveTypeSymbol.BoolType   , new string[] { "value", "start", "end" }, new IPythonTypeSymbol[] { PythonPrimitiveTypeSymbol.StringType, PythonPrimitiveTypeSymbol.IntType, PythonPrimitiveTypeSymbol.IntType}, 1));
            Members.Add(new PythonMethodSymbol("expandtabs", this, PythonPrimitiveTypeSymbol.StringType   , new string[] { "tabsize" }, new IPythonTypeSymbol[] { PythonPrimitiveTypeSymbol.IntType }, 0));
            Members.Add(new PythonMethodSymbol("find", this, PythonPrimitiveTypeSymbol.IntType      , new string[] { "value", "start", "end" }, new IPythonTypeSymbol[] { PythonPrimitiveTypeSymbol.StringType, PythonPrimitiveTypeSymbol.IntType, PythonPrimitiveTypeSymbol.IntType}, 1));
            Members.Add(new PythonMethodSymbol("index", this, PythonPrimitiveTypeSymbol.IntType      , new string[] { "value", "start", "end" }, new IPythonTypeSymbol[] { PythonPrimitiveTypeSymbol.StringType, PythonPrimitiveTypeSymbol.IntType, PythonPrimitiveTypeSymbol.IntType}, 1));
            Members.Add(new PythonMethodSymbol("ljust", this, PythonPrimitiveTypeSymbol.StringType   , new string[] { "length", "character" }, new IPythonTypeSymbol[] { PythonPrimitiveTypeSymbol.IntType, PythonPrimitiveTypeSymbol.StringType }, 1));
            Members.Add(new PythonMethodSymbol("lstrip", this, PythonPrimitiveTypeSymbol.StringType   , new string[] { "characters" }, new IPythonTypeSymbol [] { PythonPrimitiveTypeSymbol.StringType }, 0));
            // maketrans is registered twice under one name, once with a single dict parameter and
            // once with three string parameters, so both call shapes have a declared signature.
            Members.Add(new PythonMethodSymbol("maketrans", this, PythonObjectTypeSymbol.DictType      , new string[] { "x" }, new IPythonTypeSymbol[] { PythonObjectTypeSymbol.DictType }));
            Members.Add(new PythonMethodSymbol("maketrans", this, PythonObjectTypeSymbol.DictType      , new string[] { "x", "y", "z" }, new IPythonTypeSymbol[] { PythonPrimitiveTypeSymbol.StringType, PythonPrimitiveTypeSymbol.StringType , PythonPrimitiveTypeSymbol.StringType }));
            Members.Add(new PythonMethodSymbol("replace", this, PythonPrimitiveTypeSymbol.StringType   , new string[] { "oldvalue", "newvalue", "count" }, new IPythonTypeSymbol[] { PythonPrimitiveTypeSymbol.StringType , PythonPrimitiveTypeSymbol.StringType, PythonPrimitiveTypeSymbol.IntType }, 2));
            Members.Add(new PythonMethodSymbol("rfind", this, PythonPrimitiveTypeSymbol.IntType      , new string[] { "value", "start", "end" }, new IPythonTypeSymbol[] { PythonPrimitiveTypeSymbol.StringType, PythonPrimitiveTypeSymbol.IntType, PythonPrimitiveTypeSymbol.IntType }, 1));
            Members.Add(new PythonMethodSymbol("rindex", this, PythonPrimitiveTypeSymbol.IntType      , new string[] { "value", "start", "end" }, new IPythonTypeSymbol[] { PythonPrimitiveTypeSymbol.StringType, PythonPrimitiveTypeSymbol.IntType, PythonPrimitiveTypeSymbol.IntType }, 1));
            Members.Add(new PythonMethodSymbol("rjust", this, PythonPrimitiveTypeSymbol.StringType   , new string[] { "length", "character" }, new IPythonTypeSymbol[] { PythonPrimitiveTypeSymbol.IntType, PythonPrimitiveTypeSymbol.StringType }, 1));
            Members.Add(new PythonMethodSymbol("rsplit", this, PythonObjectTypeSymbol.ListType        , new string[] { "separator", "maxsplit" }, new IPythonTypeSymbol[] { PythonPrimitiveTypeSymbol.StringType, PythonPrimitiveTypeSymbol.IntType }, 0));
            // splitlines takes one bool flag and passes 0 after its arrays, like expandtabs and
            // lstrip.
            Members.Add(new PythonMethodSymbol("splitlines", this, PythonObjectTypeSymbol.ListType        , new string[] { "keeplinebreaks" }, new IPythonTypeSymbol[] { PythonPrimitiveTypeSymbol.BoolType }, 0));
            Members.Add(new PythonMethodSymbol("startswith", this, PythonPrimitiveTypeSymbol.BoolType     , new string[] { "value", "start", "end" }, new IPythonTypeSymbol[] { PythonPrimitiveTypeSymbol.StringType, PythonPrimitiveTypeSymbol.IntType, PythonPrimitiveTypeSymbol.IntType }, 1));

            // format and format_map each declare one starred parameter typed as object, followed
            // by -1 and true, the same pattern the set type uses for intersection and union.
            Members.Add(new PythonMethodSymbol("format", this, PythonPrimitiveTypeSymbol.StringType, new string[] { "*args" },
                new IPythonTypeSymbol[] { PythonObjectTypeSymbol.ObjectType }, -1, true));
            Members.Add(new PythonMethodSymbol("format_map", this, PythonPrimitiveTypeSymbol.StringType, new string[] { "*args" },
                new IPythonTypeSymbol[] { PythonObjectTypeSymbol.ObjectType }, -1, true));

            // The base member setup runs after all string entries are added.
            base.AddTypeMembers();
        }
    }
}

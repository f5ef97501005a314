/*
 * Declares Python's tuple type by registering count and index, each taking one object argument and
 * returning the int type, before the base class adds its own members.
 */
namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
    public class PythonTupleTypeSymbol : PythonClassSymbol
    {
        public PythonTupleTypeSymbol(string name) : base(name)
        {
        }

        protected override void AddTypeMembers()
        {
            Members.Add(new PythonMethodSymbol("count", this, PythonPrimitiveTypeSymbol.IntType,
                    new string[] { "value" }, new IPythonTypeSymbol[] { PythonObjectTypeSymbol.ObjectType }));
            Members.Add(new PythonMethodSymbol("index", this, PythonPrimitiveTypeSymbol.IntType,
                    new string[] { "value" }, new IPythonTypeSymbol[] { PythonObjectTypeSymbol.ObjectType }));

            base.AddTypeMembers();
        }
    }
}

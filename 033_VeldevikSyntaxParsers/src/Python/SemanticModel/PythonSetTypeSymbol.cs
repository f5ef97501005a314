/*
 * Declares the members of Python's set type for the semantic model. When the base class asks for
 * type members, the override registers one method symbol per set operation, with this symbol as
 * owner and a return type. Where parameters exist, it also passes parameter names paired position
 * by position with parameter types. Every return and parameter type comes from the shared
 * primitive and object type singletons.
 */
namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
    public class PythonSetTypeSymbol : PythonClassSymbol
    {
        public PythonSetTypeSymbol(string name) : base(name)
        {
        }

        protected override void AddTypeMembers()
        {
            // The mutating element operations are declared with the void type as their result, and
            // each takes one parameter typed as a general object.
            Members.Add(new PythonMethodSymbol("add", this, PythonPrimitiveTypeSymbol.VoidType, new string[] { "elmnt" }, new IPythonTypeSymbol [] { PythonObjectTypeSymbol.ObjectType }));
            Members.Add(new PythonMethodSymbol("remove", this, PythonPrimitiveTypeSymbol.VoidType, new string[] { "item" }, new IPythonTypeSymbol [] { PythonObjectTypeSymbol.ObjectType }));
            Members.Add(new PythonMethodSymbol("discard", this, PythonPrimitiveTypeSymbol.VoidType, new string[] { "value" }, new IPythonTypeSymbol[] { PythonObjectTypeSymbol.ObjectType }));
            // update takes another set rather than an arbitrary object; its single name and single
            // type sit at matching positions of the two arrays.
            Members.Add(new PythonMethodSymbol("update", this, PythonPrimitiveTypeSymbol.VoidType, new string [] { "set" }, new IPythonTypeSymbol[] { PythonObjectTypeSymbol.SetType}));
            // No name or type arrays are passed, so pop, clear and copy are registered as taking
            // no parameters.
            Members.Add(new PythonMethodSymbol("pop", this, PythonPrimitiveTypeSymbol.VoidType));
            Members.Add(new PythonMethodSymbol("clear", this, PythonPrimitiveTypeSymbol.VoidType));
            Members.Add(new PythonMethodSymbol("copy", this, PythonObjectTypeSymbol.SetType));

            // Operations that build a new set return the set type, the variants ending in _update
            // return void, and the three predicates return the bool type; each takes one set
            // parameter.
            Members.Add(new PythonMethodSymbol("difference", this, PythonObjectTypeSymbol.SetType, new string[] { "set" }, new IPythonTypeSymbol [] { PythonObjectTypeSymbol.SetType }));
            Members.Add(new PythonMethodSymbol("difference_update", this, PythonPrimitiveTypeSymbol.VoidType, new string[] { "set" }, new IPythonTypeSymbol[] { PythonObjectTypeSymbol.SetType }));
            Members.Add(new PythonMethodSymbol("isdisjoint", this, PythonPrimitiveTypeSymbol.BoolType, new string[] { "set" }, new IPythonTypeSymbol[] { PythonObjectTypeSymbol.SetType }));
            Members.Add(new PythonMethodSymbol("issubset", this, PythonPrimitiveTypeSymbol.BoolType, new string[] { "set" }, new IPythonTypeSymbol[] { PythonObjectTypeSymbol.SetType }));
            Members.Add(new PythonMethodSymbol("issuperset", this, PythonPrimitiveTypeSymbol.BoolType, new string[] { "set" }, new IPythonTypeSymbol[] { PythonObjectTypeSymbol.SetType }));
            Members.Add(new PythonMethodSymbol("symmetric_difference", this, PythonObjectTypeSymbol.SetType, new string[] { "set" }, new IPythonTypeSymbol[] { PythonObjectTypeSymbol.SetType }));
            Members.Add(new PythonMethodSymbol("symmetric_difference_update", this, PythonPrimitiveTypeSymbol.VoidType, new string[] { "set" }, new IPythonTypeSymbol[] { PythonObjectTypeSymbol.SetType }));

            // A starred parameter name is paired with -1 and true here, the same trailing
            // arguments the string type passes for format.
            Members.Add(new PythonMethodSymbol("intersection", this, PythonObjectTypeSymbol.SetType, new string[] { "*s" }, new IPythonTypeSymbol [] { PythonObjectTypeSymbol.SetType }, -1, true));
            Members.Add(new PythonMethodSymbol("intersection_update", this, PythonPrimitiveTypeSymbol.VoidType, new string [] { "*s" }, new IPythonTypeSymbol [] { PythonObjectTypeSymbol.SetType }, -1, true));
            Members.Add(new PythonMethodSymbol("union", this, PythonObjectTypeSymbol.SetType, new string[] { "*s" }, new IPythonTypeSymbol[] { PythonObjectTypeSymbol.SetType }, -1, true));

            // The base implementation runs only after all set-specific entries have been added.
            base.AddTypeMembers();
        }
    }
}

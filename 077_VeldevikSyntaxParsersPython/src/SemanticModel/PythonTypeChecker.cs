/*
 * Decides whether two type symbols are compatible. Identical types, any pairing with object, and
 * float with int in that order are compatible; every other pair, including int then float, is not.
 */
namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
    /// <summary>
    /// Checks python type compatibility.
    /// </summary>
    public class PythonTypeChecker
    {
        public static bool IsTypeCompatible(
            IPythonTypeSymbol type1, IPythonTypeSymbol type2)
        {
            if (type1 == type2)
                return true;
            if (type1 == PythonObjectTypeSymbol.ObjectType
                || type2 == PythonObjectTypeSymbol.ObjectType)
            {
                return true;
            }

            if (type1 == PythonPrimitiveTypeSymbol.FloatType
                && type2 == PythonPrimitiveTypeSymbol.IntType)
            {
                return true;
            }

            return false;
        }
    }
}

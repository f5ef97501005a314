/*
 * Exposes a reflected .NET property as a field symbol whose type is the property's type and whose
 * scope follows the staticness of its getter.
 */
namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
	/// <summary>
	/// Implements Ironpython property.
	/// </summary>
	public class IronPythonPropertySymbol : PythonFieldSymbol
	{
		System.Reflection.PropertyInfo property;

		/// <summary>
		/// Initializes a new instance of the <see cref="IronPythonPropertySymbol"/> class.
		/// </summary>
		public IronPythonPropertySymbol(string name, IPythonSymbol containingSymbol,
			System.Reflection.PropertyInfo property)
			: base(name, containingSymbol)
		{
			this.property = property;
			LoadSymbol();
		}

		/// <inheritdoc/>
		public override PythonScope Scope
		{
			get 
			{
				// A property without a getter reports Instance scope even when its setter is
				// static.
				var getter = property?.GetMethod;
				if (getter != null && getter.IsStatic)
					return PythonScope.Static;
				return PythonScope.Instance;
			}
		}

		/// <summary>
		/// Initializes this symbol.
		/// </summary>
		protected virtual void LoadSymbol()
		{
			// Runs from the constructor, so property must be non-null there, although Scope
			// tolerates null.
			FieldType = IronPythonTypeSymbol.CreateFrom(property.PropertyType);
			Description = DescriptionHelper.GetDescription(property);
		}
	}
}

using System;
using System.ComponentModel.Design;

namespace Veldevik.FormDesigner
{
	/// <summary>
	/// Resolves a type name <see cref="XmlSerialization"/> meets to a type, or returns null to let the
	/// type resolution service try.
	/// </summary>
	public delegate Type XmlSerializationResolveTypeAliasDelegate(string typeName, ITypeResolutionService typeResolutionService);

	/// <summary>
	/// Receives the errors <see cref="XmlSerialization"/> logs.
	/// </summary>
	public delegate void XmlSerializationErrorDelegate(Exception exception);
}

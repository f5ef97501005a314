/*
 * Declares the runtime-recognized, repeatable assembly attribute naming assemblies whose
 * non-public members this assembly may reach.
 */
namespace System.Runtime.CompilerServices
{
	[System.AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	internal sealed class IgnoresAccessChecksToAttribute : Attribute
	{
		public IgnoresAccessChecksToAttribute(string assemblyName)
		{
		}
	}
}

/*
 * Loads an assembly from a path. Off .NET Framework, a name whose file part is
 * System.Private.CoreLib returns the already loaded core library instead.
 */
using Veldevik.Common;
using System;
using System.Reflection;

namespace Veldevik.Common.TypeScript.HostObjects
{
	internal static class AssemblyLoader
	{
		public static Assembly Load(string name)
		{
			if (Consts.IsNetFramework == false)
			{
				if (System.IO.Path.GetFileNameWithoutExtension(name).
					Equals("System.Private.CoreLib", StringComparison.OrdinalIgnoreCase))
				{
					return typeof(int).Assembly;
				}
			}

			return Assembly.LoadFrom(name);
		}
	}
}

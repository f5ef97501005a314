/*
 * Resolves library references through the base AssemblyReferenceResolver. When that finds nothing,
 * it falls back to loading references written as strong-named display names through the runtime's
 * own loader.
 */
using Veldevik.Common;
using Veldevik.Common.DotNet.Projects;
using System;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;

using System.Collections.Generic;

namespace Veldevik.FormDesigner.WinForms
{
	public class FormDesignerAssemblyReferenceResolver : AssemblyReferenceResolver
	{

		public FormDesignerAssemblyReferenceResolver(IEnumerable<string> searchPaths, string frameworkPath, string baseDirectory)
			: base(searchPaths, frameworkPath, baseDirectory)
		{
		}

		protected override string ResolveReference(string reference, string baseFilePath, bool searchInGAC,
			TargetFramework targetFramework, out Assembly assembly)
		{
			var result = base.ResolveReference(reference, baseFilePath, searchInGAC, targetFramework, out assembly);

			if (!string.IsNullOrEmpty(result))
			{
				return result;
			}

			// Only references carrying a PublicKeyToken are tried. If loading fails, the error is
			// swallowed, an empty string is returned, and assembly keeps the value the base call
			// gave it.
			if (reference.Contains(@"PublicKeyToken"))
			{
				try
				{
					assembly = Assembly.Load(reference);
					return assembly.Location;
				}
				catch
				{
				}
			}

			return string.Empty;
		}
	}
}

/*
 * Resolves assembly references for the form designer by first using the base resolver and, only
 * when that returns nothing, trying to load a strong-named reference by its display name through
 * the runtime's own loader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Veldevik.Common;
using Veldevik.Common.Projects.DotNet;

namespace Veldevik.FormDesigner.WinForms
{
    public class FormDesignerAssemblyReferenceResolver : AssemblyReferenceResolver
    {
        public FormDesignerAssemblyReferenceResolver(IEnumerable<string> searchPaths, string frameworkPath, string baseDirectory)
            : base(searchPaths, frameworkPath, baseDirectory)
        {
        }

        protected override string ResolveReference(string reference, string baseFilePath, bool searchInGAC, TargetFramework targetFramework, out Assembly assembly)
        {
            var result = base.ResolveReference(reference, baseFilePath, searchInGAC, targetFramework, out assembly);
            if (!string.IsNullOrEmpty(result))
                return result;

            // Only names containing a PublicKeyToken are tried with Assembly.Load. A failed load
            // is swallowed, so the method falls through to the same empty-string result used to
            // signal that nothing was found.
            if (reference.Contains("PublicKeyToken"))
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

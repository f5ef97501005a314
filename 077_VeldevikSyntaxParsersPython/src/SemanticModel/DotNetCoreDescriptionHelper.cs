/*
 * Collects the distinct folders that hold the default assemblies of every technology environment,
 * comparing folder paths case-insensitively.
 */
using System;
using System.Collections.Generic;

namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
    internal static class DotNetCoreDescriptionHelper
    {
        #region Public static methods

        public static IEnumerable<string> GetXmlDocFolders()
        {
            var xmldocFolders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var tech in Enum.GetValues(
                typeof(Common.TechnologyEnvironment)))
            {
                // Each enum value gets a new provider and its own default list, and a folder
                // shared by several technologies is returned only once.
                string[] references =
                    Common.DotNet.DefaultAssemblies.DefaultAssembliesProviderFactory
                        .CreateDefaultAssembliesProvider().GetDefaultAssemblies(
                            (Common.TechnologyEnvironment)tech, null, false);

                foreach (var reference in references)
                {
                    var desktopReference =
                        System.IO.Path.GetDirectoryName(reference);

                    if (!xmldocFolders.Contains(desktopReference))
                        xmldocFolders.Add(desktopReference);
                }
            }
            return xmldocFolders;
        }
        #endregion
    }
}

/*
 * Builds one satellite assembly per culture that has a translated resource file for the designed
 * form. GenerateAssemblies tries every culture known to the system except the invariant one and
 * asks the data source for that culture's resource file path; only existing files lead to a build.
 * Each build compiles the resource file into a named embedded resource. The CodeDOM C# compiler
 * then produces a resources-only assembly marked with the culture, written into a subfolder named
 * after it. The current directory is switched to that subfolder for the build and always restored
 * afterwards.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Globalization;

using Microsoft.CSharp;
using Veldevik.Common;

namespace Veldevik.FormDesigner.WinForms.Roslyn
{
    /// <summary>
    /// Helper class used for generation of satellite assemblies during run-time
    /// </summary>
    internal static class SatelliteAssembliesGenerator
    {
        /// <summary>
        /// Generates sattelite assemblies for all cultures in given source
        /// </summary>
        /// <param name="source">Data source</param>
        /// <param name="targetDirectory">Target directory where to save generated assemblies</param>
        /// <param name="mainAssemblyName">Name of main designer assembly for which satellites are being generated</param>
        public static void GenerateAssemblies(IFormDesignerDataSource source, string targetDirectory, string mainAssemblyName)
        {
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.AllCultures))
            {
                // The invariant culture is never given a satellite here.
                if (!CultureInfo.InvariantCulture.Equals(culture))
                {                    
                    string resourcesFilePath = source.GetResourceFileName(culture);
                    if (File.Exists(resourcesFilePath))
                        GenerateAssemblyForCulture(source, targetDirectory, mainAssemblyName, culture);
                }
            }
        }

        /// <summary>
        /// Generates sattelite assembly for specified culture in given source
        /// </summary>
        /// <param name="source">Data source</param>
        /// <param name="targetDirectory">Target directory where to save generated assembly</param>
        /// <param name="mainAssemblyName">Name of main designer assembly for which satellite is being generated</param>
        /// <param name="culture">Culture for which satellite is being generated</param>
        static void GenerateAssemblyForCulture(IFormDesignerDataSource source, string targetDirectory, string mainAssemblyName, CultureInfo culture)
        {
            // The satellite name follows the main assembly: Forms.dll gives Forms.resources.dll,
            // the name the resource manager looks for in each culture folder.
            string assemblyName = Path.GetFileNameWithoutExtension(mainAssemblyName) + ".resources.dll";
            CompilerParameters compilerParameters = new CompilerParameters
            {
                GenerateExecutable = false,
                OutputAssembly = assemblyName
            };

            // The folder is named after the culture, e.g. targetDirectory\de-DE for German
            // (Germany).
            var tempDir = Path.Combine(targetDirectory, culture.Name);
            if (!Directory.Exists(tempDir))
            {
                Directory.CreateDirectory(tempDir);
            }

            // OutputAssembly is a bare file name, so the compiler writes it into the current
            // directory; that setting is process-wide and affects other threads while it is
            // switched.
            var oldDir = Environment.CurrentDirectory;
            Environment.CurrentDirectory = tempDir;

            try
            {
                // Runs while the culture folder is current.
                InitializeEmbeddedResources(source, culture, compilerParameters);

                CompilerResults results;
                using (CSharpCodeProvider compiler = new CSharpCodeProvider())
                // The only source is the culture attribute, so the assembly holds the resources
                // and no types.
                results = compiler.CompileAssemblyFromSource(compilerParameters, new[]
                {
                    String.Format("[assembly:System.Reflection.AssemblyCulture(\"{0}\")]", culture.Name)
                });

                // Problems are shown in a message box, not thrown, and GenerateAssemblies goes on
                // with the next culture.
                if (results.Errors.Count > 0)
                    MessageBoxHandler.Show(
                        "Compiler errors occured while generating sattelite assembly:\r\n" +
                        FormRunnerHelper.GetStringCollectionText(results.Output)
                    );
            }
            finally
            {
                Environment.CurrentDirectory = oldDir;
            }
        }

        /// <summary>
        /// Gets resource name for given culture
        /// </summary>
        /// <param name="baseName">Base resource name</param>
        /// <param name="cultureInfo">Culture</param>
        /// <returns>Name of embedded resource for given culture</returns>
        private static string GetEmbeddedResourceName(string baseName, CultureInfo cultureInfo)
        {
            // For MyApp.Form1 and de-DE this gives MyApp.Form1.de-DE; the invariant culture keeps
            // the base name.
            if (cultureInfo == CultureInfo.InvariantCulture)
                return baseName;
            else
                return baseName + "." + cultureInfo.Name;
        }

        /// <summary>
        /// Initializes embedded resources based on resource provided by data source.
        /// </summary>
        /// <param name="culture">Culture used in initializing resources</param>
        /// <param name="compilerParameters">Compiler parameters for which embedded resources are being initialized</param>
        static void InitializeEmbeddedResources(IFormDesignerDataSource source, CultureInfo culture, CompilerParameters compilerParameters)
        {
            // The returned path of the compiled resources is embedded as is.
            string compiledResourcesFile = FormRunnerHelper.CompileFormResources(source.GetResourceFileName(culture), GetEmbeddedResourceName(source.DesignedClassFullName, culture));

            compilerParameters.EmbeddedResources.Add(compiledResourcesFile);
        }
    }
}

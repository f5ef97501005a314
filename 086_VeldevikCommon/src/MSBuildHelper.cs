/*
 * Writes a classic (.NET Framework) MSBuild project file for a set of references and XAML pages, so that the
 * .NET Framework's MSBuild can run the WPF markup compile targets over them (009's XAMLExtensions).
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Veldevik.Common.DotNet
{
    public static class MSBuildHelper
    {
        private static readonly XNamespace MSBuildNamespace = "http://schemas.microsoft.com/developer/msbuild/2003";

        /// <summary>
        /// Writes the project file (a .vbproj imports the Visual Basic targets, any other the C# ones) and returns
        /// its path. The output type is Library, Exe (console) or WinExe; WPF adds its assemblies and the XAML
        /// files as pages, Windows Forms its assembly. A reference given by path becomes a HintPath.
        /// </summary>
        public static string BuildNETProj(bool isLibrary, bool isConsole, bool useWpf, bool useWindowsForms,
            string projectFileName, string rootNamespace, string[] references, string[] xamlFiles)
        {
            Check.NonNullOrEmpty(projectFileName, nameof(projectFileName));

            var isVisualBasic = string.Equals(Path.GetExtension(projectFileName), ".vbproj", StringComparison.OrdinalIgnoreCase);
            var outputType = isLibrary ? "Library" : isConsole ? "Exe" : "WinExe";

            var frameworkReferences = new[] { "System", "System.Core", "System.Xml" }
                .Concat(useWpf ? new[] { "System.Xaml", "WindowsBase", "PresentationCore", "PresentationFramework" } : new string[0])
                .Concat(useWindowsForms ? new[] { "System.Windows.Forms", "System.Drawing" } : new string[0])
                .Concat(isVisualBasic ? new[] { "Microsoft.VisualBasic" } : new string[0]);

            var referenceItems = frameworkReferences
                .Where(x => !(references ?? new string[0]).Any(r => string.Equals(Path.GetFileNameWithoutExtension(r), x, StringComparison.OrdinalIgnoreCase)))
                .Select(x => new XElement(MSBuildNamespace + "Reference", new XAttribute("Include", x)))
                .Concat((references ?? new string[0]).Select(x => Path.IsPathRooted(x)
                    ? new XElement(MSBuildNamespace + "Reference", new XAttribute("Include", Path.GetFileNameWithoutExtension(x)),
                        new XElement(MSBuildNamespace + "HintPath", x))
                    : new XElement(MSBuildNamespace + "Reference", new XAttribute("Include", x))));

            var pageItems = (useWpf ? xamlFiles ?? new string[0] : new string[0])
                .Select(x => new XElement(MSBuildNamespace + "Page", new XAttribute("Include", x),
                    new XElement(MSBuildNamespace + "Generator", "MSBuild:Compile")));

            var project = new XElement(MSBuildNamespace + "Project",
                new XAttribute("ToolsVersion", "4.0"),
                new XAttribute("DefaultTargets", "Build"),
                new XElement(MSBuildNamespace + "PropertyGroup",
                    new XElement(MSBuildNamespace + "OutputType", outputType),
                    new XElement(MSBuildNamespace + "RootNamespace", rootNamespace ?? string.Empty),
                    new XElement(MSBuildNamespace + "AssemblyName", Path.GetFileNameWithoutExtension(projectFileName)),
                    new XElement(MSBuildNamespace + "TargetFrameworkVersion", "v4.8")),
                new XElement(MSBuildNamespace + "ItemGroup", referenceItems),
                new XElement(MSBuildNamespace + "ItemGroup", pageItems),
                new XElement(MSBuildNamespace + "Import",
                    new XAttribute("Project", isVisualBasic ? @"$(MSBuildToolsPath)\Microsoft.VisualBasic.targets" : @"$(MSBuildToolsPath)\Microsoft.CSharp.targets")));

            new XDocument(project).Save(projectFileName);
            return projectFileName;
        }
    }
}

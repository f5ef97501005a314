/*
 * Runs the WPF markup-compile stages of MSBuild over a set of loose XAML files and gathers what
 * they produce. The public method creates a uniquely named folder under the output path and has
 * MSBuildHelper write a C# or Visual Basic project that lists the XAML files. It then passes that
 * project to a private method, which drives MSBuild's BuildManager through reflection and collects
 * the generated code, resource and BAML files from the configuration folder. On success the BAML
 * paths are added to the caller's resource list. Each generated .g.cs file is then rewritten so
 * that it declares a parameterless constructor calling InitializeComponent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Veldevik.Common;
using Veldevik.Common.DotNet;

namespace Veldevik.FormDesigner.Wpf.Roslyn
{
    public class XAMLExtensions
    {
        /// <summary>
        /// Compiles the separate XAML files using the specified outputPath and AssemblyName.
        /// </summary>
        /// <param name="xamlFiles">The XAML files.</param>
        /// <param name="outputPath">The output path.</param>
        /// <param name="assemblyName">Name of the assembly.</param>
        /// <param name="language">The language.</param>
        /// <param name="debug">if set to <c>true</c> [debug].</param>
        /// <param name="assemblyReferences">The assembly references.</param>
        /// <param name="generatedCodeFiles">The generated code files.</param>
        /// <param name="generatedResources">The generated resources.</param>
        /// <returns>Result.</returns>
        /// <exception cref="Exception">XAML compilation is not supported under .NET Core. Use Scripter instead.</exception>
        public static Result GetIntermediateFilesAndResourcesForSeparateXamlFiles(
            string[] xamlFiles,
            string outputPath,
            string assemblyName,
            string language,
            bool debug,
            string[] assemblyReferences,
            List<string> generatedCodeFiles,
            List<string> generatedResources)
        {
            // The check runs before any folder is created, so an unsupported runtime leaves no
            // files on disk.
            if (!Consts.IsNetFramework)
                throw new Exception("XAML compilation is not supported under .NET Core. Use Scripter instead");

            string GenerateRandomProjectName() => Guid.NewGuid().ToString("N");

            // The "N" format gives 32 hex digits with no hyphens, so every call builds in a fresh
            // folder that is separate from earlier runs.
            string name = Path.Combine(outputPath, GenerateRandomProjectName());

            if (!Directory.Exists(name))
                Directory.CreateDirectory(name);

            // Only the exact strings "VisualBasic" and "VisualBasicScript" select a .vbproj. Any
            // other value, including null, selects a .csproj.
            var projectFile = Path.Combine(name, ((language == "VisualBasic" || language == "VisualBasicScript") ? "wpfproject.vbproj" : "wpfproject.csproj"));

            var projectFileName = MSBuildHelper.BuildNETProj(false, false, true, false, projectFile, string.Empty, assemblyReferences, xamlFiles);

            var resources = new List<string>();
            // BAML files are gathered in their own list, so they are the only build outputs that
            // reach generatedResources.
            var bamlFiles = new List<string>();

            var result = GetIntermediateFilesAndResourcesForDotNetFramework(projectFileName, name, assemblyName, debug, generatedCodeFiles, resources, bamlFiles);

            // When the build fails, generatedResources is left unchanged and the failure Result is
            // returned further down.
            if (result.IsSuccess)
            {
                foreach (string file in bamlFiles)
                {
                    generatedResources.Add(Path.GetFullPath(file));
                }
            }

            // Generate the constructor calling InitializeComponent().
            foreach (var fileName in generatedCodeFiles.Where(x => x.EndsWith(".g.cs", StringComparison.OrdinalIgnoreCase)))
            {
                // This runs whether or not the build succeeded. It rewrites every .g.cs entry in
                // generatedCodeFiles, including any the caller added before the call. Generated
                // .g.vb files are not touched.
                InjectCSharpConstructor(fileName);
            }

            return result;
        }

        private static Result GetIntermediateFilesAndResourcesForDotNetFramework(
            string projectFileName,
            string outputPath,
            string targetAssemblyName,
            bool debug,
            IList<string> files,
            IList<string> resources,
            IList<string> bamlFiles)
        {
            var msbuild_assembly = System.Reflection.Assembly.Load("Microsoft.Build, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
            var msbuild_buildmanager_type = msbuild_assembly.GetType("Microsoft.Build.Execution.BuildManager");
            var msbuild_buildmanager_defaultBuildManager_prop = msbuild_buildmanager_type.GetProperty("DefaultBuildManager", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
            dynamic msbuild_defaultBuildManager = msbuild_buildmanager_defaultBuildManager_prop.GetValue(null);

            var globalPropertiesDictionary = new Dictionary<string, string>();
            // The trailing backslash makes the GUID folder the intermediate root, so the generated
            // files land beneath it.
            globalPropertiesDictionary.Add("BaseIntermediateOutputPath", outputPath + "\\");
            globalPropertiesDictionary.Add("Configuration", debug ? "Debug" : "Release");
            globalPropertiesDictionary.Add("AssemblyName", targetAssemblyName);

            var msbuild_buildrequestdata_type = msbuild_assembly.GetType("Microsoft.Build.Execution.BuildRequestData");

            // The arguments are the project path, the global properties, a null tools version, the
            // targets and null host services. Only reference resolution, the two markup passes and
            // resource preparation run; nothing is compiled into an assembly.
            dynamic msbuild_buildrequestdata_instance = Activator.CreateInstance(msbuild_buildrequestdata_type, new object[] {
                projectFileName,
                globalPropertiesDictionary,
                null,
                new string[] { "ResolveReferences", "MarkupCompilePass1", "MarkupCompilePass2", "PrepareResources" },
                null });

            var msbuild_buildParameter_type = msbuild_assembly.GetType("Microsoft.Build.Execution.BuildParameters");
            dynamic msbuild_buildParameters_instance = Activator.CreateInstance(msbuild_buildParameter_type);

            var build_method = msbuild_defaultBuildManager.GetType().GetMethod("Build");

            dynamic buildResult = build_method.Invoke(msbuild_defaultBuildManager, new object[] { msbuild_buildParameters_instance, msbuild_buildrequestdata_instance });

            // Generated files are read from the configuration subfolder, for example <guid
            // folder>\Release when debug is false.
            outputPath = Path.Combine(outputPath, debug ? "Debug" : "Release");

            // The outcome is compared as text, so no MSBuild enum type is needed at compile time.
            if (buildResult.OverallResult.ToString() == "Success")
            {
                DirectoryInfo outputDir = new DirectoryInfo(outputPath);
                // If the folder does not exist, the method still returns Ok without adding any
                // files.
                if (outputDir.Exists)
                {
                    foreach (FileInfo file in outputDir.GetFiles("*.g.cs"))
                        files.Add(file.FullName);
                    foreach (FileInfo file in outputDir.GetFiles("*.g.vb"))
                        files.Add(file.FullName);
                    foreach (FileInfo file in outputDir.GetFiles("*.g.resources"))
                        resources.Add(file.FullName);

                    foreach (FileInfo file in outputDir.GetFiles("*.baml"))
                        bamlFiles.Add(file.FullName);
                }
            }
            else
            {
                // If MSBuild recorded an exception, its full text becomes the failure message.
                dynamic exception = buildResult.Exception;
                if (exception != null)
                    return Result.Fail(exception.ToString());
                return Result.Fail("Build failed.");
            }

            return Result.Ok();
        }

        /// <summary>
        /// The code is injected to ensure that InitializeComponent is called.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        private static void InjectCSharpConstructor(string fileName)
        {
            var text = System.IO.File.ReadAllText(fileName);

            // The class is found by plain text search. Given "public partial class MainWindow :
            // System.Windows.Window {", the name is "MainWindow" and the constructor goes right
            // after the first "{" that follows " : ".
            var classNameStart = text.IndexOf("public partial class ");
            // If the class header, the base-type separator or the opening brace is missing, the
            // method returns and the file is left unchanged.
            if (classNameStart == -1)
                return;
            classNameStart += "public partial class ".Length;
            var classNameEnd = text.IndexOf(" : ", classNameStart);
            if (classNameEnd == -1)
                return;

            var index = text.IndexOf("{", classNameEnd);
            if (index == -1)
                return;
            index += "{".Length;

            string injectedCode = "\r\n        // The following constructor is injected by VeldeVik Studio.\r\n        public " + text.Substring(classNameStart, classNameEnd - classNameStart) + "() { InitializeComponent(); }\r\n";

            string newSource = text.Insert(index, injectedCode);
            // The rewritten text replaces the whole file in place.
            System.IO.File.WriteAllText(fileName, newSource);
        }
    }
}

/*
 * Builds the table of NuGet packages deployed for the studio. Each Package gets an id, the
 * caller's version string, a description, its dependencies and the payload files it carries.
 * GetPackages creates the packages in dependency order, so a package is only referenced after the
 * local that holds it has been assigned. Dependencies point either at other packages built here or
 * at outside ids with fixed versions, and some of them are limited to one target framework. The
 * three Roslyn packages are built first and returned alone when roslynOnly is set. Otherwise the
 * major part of the version names the payload files, and every further package is placed in front
 * of those three.
 */
namespace Veldevik.ExtensibilityStudio.Deployment.NuGet.Packages;

/// <summary>
/// Has no fields, so nothing is cached between calls: each call to GetPackages builds new Package
/// objects.
/// </summary>
public static class PackagesData
{
    /// <summary>
    /// version is passed unchanged as every package's version, and roslynOnly chooses between the
    /// three Roslyn packages alone and the full list of 77, which is 74 packages built after the
    /// check plus those three at the end. With roslynOnly true the version is never parsed, so text
    /// such as "24.1.3-beta", which Version.Parse rejects, is accepted only on that path.
    /// </summary>
    public static Package[] GetPackages(string version, bool roslynOnly)
    {
        // Outside references used by more than one package are built once here. newtonsoftJson
        // feeds seven packages: commonTypeScript, sourcemapToolkitParser, baristaDevToolsRuntime,
        // and the debuggers for TypeScript, IronPython 2, IronPython and Python. Changing its
        // version here moves all seven together.
        PackageReference newtonsoftJson = new("Newtonsoft.Json", "13.0.3");
        // clearScript is listed only by commonTypeScript. The TypeScript scripter, syntax parser,
        // editors and form designer depend on commonTypeScript in turn.
        PackageReference clearScript = new("Microsoft.ClearScript", "7.2.0");
        // textMate is listed only by editorSyntaxParsersTextMate. editorSyntaxParsersLsp depends
        // on that package, so every LSP parser package sits above it.
        PackageReference textMate = new("TextMateSharp.Grammars", "1.0.56");
        // The 16 per-framework entries are four Roslyn ids (C# and Visual Basic, each with and
        // without Workspaces), repeated for each of the four target frameworks, all at 4.11.0. No
        // constant ties them together, so a Roslyn bump means editing these 16 and the 8 Features
        // entries below. PayloadFile.Empty is the only payload entry, so this package names no
        // file of its own.
        Package veldevikStudioRoslyn = new(
            "Veldevik.Studio.Roslyn",
            version,
            "Contains base Roslyn dependencies used by VeldeVik Studio.",
            [
                new(
                    new("Microsoft.CodeAnalysis.CSharp", "4.11.0"),
                    TargetFrameworks.DotNet4_62),
                new(
                    new("Microsoft.CodeAnalysis.CSharp.Workspaces", "4.11.0"),
                    TargetFrameworks.DotNet4_62),
                new(
                    new("Microsoft.CodeAnalysis.VisualBasic", "4.11.0"),
                    TargetFrameworks.DotNet4_62),
                new(
                    new("Microsoft.CodeAnalysis.VisualBasic.Workspaces", "4.11.0"),
                    TargetFrameworks.DotNet4_62),
                new(
                    new("Microsoft.CodeAnalysis.CSharp", "4.11.0"),
                    TargetFrameworks.DotNetCore6_0),
                new(
                    new("Microsoft.CodeAnalysis.CSharp.Workspaces", "4.11.0"),
                    TargetFrameworks.DotNetCore6_0),
                new(
                    new("Microsoft.CodeAnalysis.VisualBasic", "4.11.0"),
                    TargetFrameworks.DotNetCore6_0),
                new(
                    new("Microsoft.CodeAnalysis.VisualBasic.Workspaces", "4.11.0"),
                    TargetFrameworks.DotNetCore6_0),
                new(
                    new("Microsoft.CodeAnalysis.CSharp", "4.11.0"),
                    TargetFrameworks.DotNetCore7_0),
                new(
                    new("Microsoft.CodeAnalysis.CSharp.Workspaces", "4.11.0"),
                    TargetFrameworks.DotNetCore7_0),
                new(
                    new("Microsoft.CodeAnalysis.VisualBasic", "4.11.0"),
                    TargetFrameworks.DotNetCore7_0),
                new(
                    new("Microsoft.CodeAnalysis.VisualBasic.Workspaces", "4.11.0"),
                    TargetFrameworks.DotNetCore7_0),
                new(
                    new("Microsoft.CodeAnalysis.CSharp", "4.11.0"),
                    TargetFrameworks.DotNetCore8_0),
                new(
                    new("Microsoft.CodeAnalysis.CSharp.Workspaces", "4.11.0"),
                    TargetFrameworks.DotNetCore8_0),
                new(
                    new("Microsoft.CodeAnalysis.VisualBasic", "4.11.0"),
                    TargetFrameworks.DotNetCore8_0),
                new(
                    new("Microsoft.CodeAnalysis.VisualBasic.Workspaces", "4.11.0"),
                    TargetFrameworks.DotNetCore8_0),
            ],
            [
                PayloadFile.Empty,
            ],
            TargetFrameworkSets.All);
        // The first entry wraps veldevikStudioRoslyn without naming a framework. The eight
        // Features references after it each name one framework: C# and Visual Basic for each of
        // the four. The local is read here, so this declaration has to stay below
        // veldevikStudioRoslyn.
        Package veldevikStudioRoslynFeatures = new(
            "Veldevik.Studio.Roslyn.Features",
            version,
            "Contains Roslyn dependencies (Features packages) used by VeldeVik Studio.",
            [
                new(veldevikStudioRoslyn),
                new(
                    new("Microsoft.CodeAnalysis.CSharp.Features", "4.11.0"),
                    TargetFrameworks.DotNet4_62),
                new(
                    new("Microsoft.CodeAnalysis.VisualBasic.Features", "4.11.0"),
                    TargetFrameworks.DotNet4_62),
                new(
                    new("Microsoft.CodeAnalysis.CSharp.Features", "4.11.0"),
                    TargetFrameworks.DotNetCore6_0),
                new(
                    new("Microsoft.CodeAnalysis.VisualBasic.Features", "4.11.0"),
                    TargetFrameworks.DotNetCore6_0),
                new(
                    new("Microsoft.CodeAnalysis.CSharp.Features", "4.11.0"),
                    TargetFrameworks.DotNetCore7_0),
                new(
                    new("Microsoft.CodeAnalysis.VisualBasic.Features", "4.11.0"),
                    TargetFrameworks.DotNetCore7_0),
                new(
                    new("Microsoft.CodeAnalysis.CSharp.Features", "4.11.0"),
                    TargetFrameworks.DotNetCore8_0),
                new(
                    new("Microsoft.CodeAnalysis.VisualBasic.Features", "4.11.0"),
                    TargetFrameworks.DotNetCore8_0),
            ],
            [
                PayloadFile.Empty,
            ],
            TargetFrameworkSets.All);
        // Has Features as its only dependency and no named payload file. Depending on it brings in
        // Features and, through Features, the base Roslyn package, forming a three-step chain. Its
        // dependency list holds packages directly rather than per-framework entries.
        Package veldevikStudioRoslynDependencies = new Package(
            "Veldevik.Studio.RoslynDependencies",
            version,
            "Contains Roslyn dependencies used by VeldeVik Studio.",
            [veldevikStudioRoslynFeatures],
            [
                PayloadFile.Empty,
            ],
            TargetFrameworkSets.All);
        // Collected before the roslynOnly check, so both return paths hand out the same three
        // objects in the same order: base, Features, Dependencies. On the full path they are
        // spread as the last three elements of the returned array.
        Package[] result = [veldevikStudioRoslyn, veldevikStudioRoslynFeatures, veldevikStudioRoslynDependencies];

        // Returning here skips Version.Parse and every package below, so none of the
        // versionTag-named payload entries are created on this path.
        if (roslynOnly)
            return result;

        // The payload file names embed only the major part of the version, so "24.1.3" gives "24"
        // and versionTag becomes "v24", producing names such as Veldevik.Common.v24.dll. Version.Parse
        // throws on null, on an empty string and on text that is not two to four numeric
        // components, so an unparsable version fails here, after the Roslyn packages were built
        // but before any other package exists.
        var majorVersion = Version.Parse(version).Major.ToString();
        // Every name that carries versionTag puts it just before the extension, as in
        // "Veldevik.Scripter.Python." + "v24" + ".dll". Names built without it, such as
        // SourcemapToolkit.SourcemapParser.dll or mdbgeng.dll, stay the same across major
        // versions.
        string versionTag = "v" + majorVersion;

        // Sits at the base of most of the tree and has no dependencies. Its eight payload entries
        // are the .dll, the .xml beside it, and six satellite resource assemblies in the de, en,
        // es, fr, ru and uk subfolders. The verbatim strings keep the backslash as the folder
        // separator. Adding a language means one more entry in the same pattern.
        Package common = new(
            "Veldevik.Studio.Common",
            version,
            "VeldeVik Studio common infrastructure.",
            [
            ],
            [
                new("Common", "Veldevik.Common." + versionTag + ".dll"),
                new("Common", "Veldevik.Common." + versionTag + ".xml"),
                new("Common", @"de\Veldevik.Common." + versionTag + ".resources.dll"),
                new("Common", @"en\Veldevik.Common." + versionTag + ".resources.dll"),
                new("Common", @"es\Veldevik.Common." + versionTag + ".resources.dll"),
                new("Common", @"fr\Veldevik.Common." + versionTag + ".resources.dll"),
                new("Common", @"ru\Veldevik.Common." + versionTag + ".resources.dll"),
                new("Common", @"uk\Veldevik.Common." + versionTag + ".resources.dll"),
            ],
            TargetFrameworkSets.All);

        // Depends only on common. scripterDebuggerScriptUIWpf, editorWpf and formDesignerCommonWpf
        // list it directly.
        Package commonWpf = new(
            "Veldevik.Studio.Common.Wpf",
            version,
            "VeldeVik Studio common infrastructure for WPF.",
            [common],
            [
                new("Common.Wpf", "Veldevik.Common.Wpf." + versionTag + ".dll"),
                new("Common.Wpf", "Veldevik.Common.Wpf." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // Combines common with the shared clearScript and newtonsoftJson references. This shows
        // that one dependency list can mix packages built here with outside name/version
        // references. The TypeScript scripter, syntax parser, both TypeScript editors and the
        // TypeScript form designer list it directly. The TypeScript debugger reaches it only
        // through scripterTypescript.
        Package commonTypeScript = new(
            "Veldevik.Studio.Common.TypeScript",
            version,
            "VeldeVik Studio common infrastructure for TypeScript.",
            [common, clearScript, newtonsoftJson],
            [
                new("Common.TypeScript", "Veldevik.Common.TypeScript." + versionTag + ".dll"),
                new("Common.TypeScript", "Veldevik.Common.TypeScript." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // The RuntimeInformation 4.3.0 reference appears only here. commonPython is listed
        // directly by the IronPython 2, IronPython, Python and embedded Python scripters, by the
        // Python syntax parser and form designer, and by the IronPython and Python editors in both
        // UI variants.
        Package commonPython = new(
            "Veldevik.Studio.Common.Python",
            version,
            "VeldeVik Studio common infrastructure for Python.",
            [common, new("System.Runtime.InteropServices.RuntimeInformation", "4.3.0")],
            [
                new("Common.Python", "Veldevik.Common.Python." + versionTag + ".dll"),
                new("Common.Python", "Veldevik.Common.Python." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // Depends on common and places its files under "Common.Scripter", which
        // scripterDebuggerCommon also uses. scripterCore, the four language scripters and
        // scripterDebuggerCommon list it. scripterPythonEmbedded does not.
        Package scripterCommon = new(
            "Veldevik.Studio.Scripter.Common",
            version,
            "VeldeVik Scripter common infrastructure.",
            [common],
            [
                new("Common.Scripter", "Veldevik.Scripter.Common." + versionTag + ".dll"),
                new("Common.Scripter", "Veldevik.Scripter.Common." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // Uses the overload that takes a plain dependency list followed by a per-framework list.
        // scripterCommon and the base Roslyn package are listed without a framework.
        // Microsoft.CSharp 4.7.0 and the three Microsoft.Build packages at 15.8.166 appear only
        // for DotNetCore6_0, 7_0 and 8_0, with no DotNet4_62 entry. The trailing true is also
        // passed by the four language scripters, both editors, formDesignerWinF and
        // formDesignerCommonWpf.
        Package scripterCore = new(
            "Veldevik.Studio.Scripter",
            version,
            "VeldeVik Scripter.",
            [scripterCommon, veldevikStudioRoslyn],
            [
                new PackageReferenceForFramework(new PackageReference("Microsoft.CSharp", "4.7.0"), TargetFrameworks.DotNetCore6_0),
                new PackageReferenceForFramework(new PackageReference("Microsoft.Build", "15.8.166"), TargetFrameworks.DotNetCore6_0),
                new PackageReferenceForFramework(new PackageReference("Microsoft.Build.Framework", "15.8.166"), TargetFrameworks.DotNetCore6_0),
                new PackageReferenceForFramework(new PackageReference("Microsoft.Build.Utilities.Core", "15.8.166"), TargetFrameworks.DotNetCore6_0),
                new PackageReferenceForFramework(new PackageReference("Microsoft.CSharp", "4.7.0"), TargetFrameworks.DotNetCore7_0),
                new PackageReferenceForFramework(new PackageReference("Microsoft.Build", "15.8.166"), TargetFrameworks.DotNetCore7_0),
                new PackageReferenceForFramework(new PackageReference("Microsoft.Build.Framework", "15.8.166"), TargetFrameworks.DotNetCore7_0),
                new PackageReferenceForFramework(new PackageReference("Microsoft.Build.Utilities.Core", "15.8.166"), TargetFrameworks.DotNetCore7_0),
                new PackageReferenceForFramework(new PackageReference("Microsoft.CSharp", "4.7.0"), TargetFrameworks.DotNetCore8_0),
                new PackageReferenceForFramework(new PackageReference("Microsoft.Build", "15.8.166"), TargetFrameworks.DotNetCore8_0),
                new PackageReferenceForFramework(new PackageReference("Microsoft.Build.Framework", "15.8.166"), TargetFrameworks.DotNetCore8_0),
                new PackageReferenceForFramework(new PackageReference("Microsoft.Build.Utilities.Core", "15.8.166"), TargetFrameworks.DotNetCore8_0),
            ],
            [
                new("Scripter", "Veldevik.Scripter." + versionTag + ".dll"),
                new("Scripter", "Veldevik.Scripter." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All, true);

        // Its single payload file has a fixed name with no versionTag, and its only dependency is
        // newtonsoftJson. The first PayloadFile argument "Scripter.TypeScript" is shared with
        // scripterTypescript, baristaDevToolsRuntime, scripterDebuggerTypescript and
        // editorTypeScript.
        Package sourcemapToolkitParser = new(
                "Veldevik.SourcemapToolkit.SourcemapParser",
                version,
                @"SourcemapToolkit.SourcemapParser for use in Veldevik Studio.",
                [newtonsoftJson],
                [
                new("Scripter.TypeScript", @"SourcemapToolkit.SourcemapParser.dll"),
                ],
                TargetFrameworkSets.All);

        // Reads commonTypeScript, scripterCommon and sourcemapToolkitParser, so it must be
        // declared after all three. scripterDebuggerTypescript builds on it.
        Package scripterTypescript = new(
            "Veldevik.Studio.Scripter.TypeScript",
            version,
            "VeldeVik Scripter for TypeScript.",
            [commonTypeScript, scripterCommon, sourcemapToolkitParser],
            [
                new("Scripter.TypeScript", "Veldevik.Scripter.TypeScript." + versionTag + ".dll"),
                new("Scripter.TypeScript", "Veldevik.Scripter.TypeScript." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All,
            true);

        // Pins the outside id "IronPython" at 2.7.12. scripterIronPython below pins the same id at
        // 3.4.1. Each scripter carries its own version, so a change to one does not affect the
        // other.
        Package scripterIronPython2 = new(
            "Veldevik.Studio.Scripter.IronPython2",
            version,
            "VeldeVik Scripter for IronPython 2.",
            [commonPython, scripterCommon, new("IronPython", "2.7.12")],
            [
                new("Scripter.IronPython2", "Veldevik.Scripter.IronPython2." + versionTag + ".dll"),
                new("Scripter.IronPython2", "Veldevik.Scripter.IronPython2." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All,
            true);

        // Besides IronPython 3.4.1 it adds System.Runtime.CompilerServices.Unsafe 6.0.0, which no
        // other package lists.
        Package scripterIronPython = new(
            "Veldevik.Studio.Scripter.IronPython",
            version,
            "VeldeVik Scripter for IronPython 3.",
            [commonPython, scripterCommon, new("IronPython", "3.4.1"), new("System.Runtime.CompilerServices.Unsafe", "6.0.0")],
            [
                new("Scripter.IronPython", "Veldevik.Scripter.IronPython." + versionTag + ".dll"),
                new("Scripter.IronPython", "Veldevik.Scripter.IronPython." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All,
            true);

        // pythonnet 3.0.4 is listed only here. scripterDebuggerPython and
        // debuggerDapPythonEmbedded depend on this package and so bring pythonnet along.
        Package scripterPython = new(
            "Veldevik.Studio.Scripter.Python",
            version,
            "VeldeVik Scripter for Python.",
            [commonPython, scripterCommon, new("pythonnet", "3.0.4")],
            [
                new("Scripter.Python", "Veldevik.Scripter.Python." + versionTag + ".dll"),
                new("Scripter.Python", "Veldevik.Scripter.Python." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All,
            true);

        // Depends on commonPython alone, not on scripterCommon or scripterPython. Its files go
        // under "Scripter.Python", the same first argument scripterPython uses. Unlike
        // scripterPython it passes no trailing flag.
        Package scripterPythonEmbedded = new(
            "Veldevik.Studio.Scripter.Python.Embedded",
            version,
            "VeldeVik Scripter for Python embedded Python payload.",
            [commonPython],
            [
                new("Scripter.Python", "Veldevik.Scripter.Python.Embedded." + versionTag + ".dll"),
                new("Scripter.Python", "Veldevik.Scripter.Python.Embedded." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // Depends on scripterCommon and shares its "Common.Scripter" payload argument. The
        // following packages list it: scripterDebugger for each framework, the four language
        // debuggers, and both debugger UI packages.
        Package scripterDebuggerCommon = new(
            "Veldevik.Studio.Scripter.Debugger.Common",
            version,
            "VeldeVik Scripter Debugger common infrastructure.",
            [scripterCommon],
            [
                new("Common.Scripter", "Veldevik.Scripter.Debugger.Common." + versionTag + ".dll"),
                new("Common.Scripter", "Veldevik.Scripter.Debugger.Common." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // Has only per-framework entries, 11 in all. scriptCore and scripterDebuggerCommon are
        // listed for all four frameworks, while EasyPipes 1.3.0 appears only for the three
        // DotNetCore frameworks. That gives DotNet4_62 two entries and every other framework
        // three. Its ten payload files add four fixed-name assemblies, each with an .xml, to the
        // versionTag-named pair.
        Package scripterDebugger = new(
            "Veldevik.Studio.Scripter.Debugger",
            version,
            "VeldeVik Scripter Debugger.",
            [
                new(scripterCore, TargetFrameworks.DotNet4_62),
                new(scripterDebuggerCommon, TargetFrameworks.DotNet4_62),
                new(scripterCore, TargetFrameworks.DotNetCore6_0),
                new(scripterDebuggerCommon, TargetFrameworks.DotNetCore6_0),
                new(new PackageReference("EasyPipes", "1.3.0"), TargetFrameworks.DotNetCore6_0),
                new(scripterCore, TargetFrameworks.DotNetCore7_0),
                new(scripterDebuggerCommon, TargetFrameworks.DotNetCore7_0),
                new(new PackageReference("EasyPipes", "1.3.0"), TargetFrameworks.DotNetCore7_0),
                new(scripterCore, TargetFrameworks.DotNetCore8_0),
                new(scripterDebuggerCommon, TargetFrameworks.DotNetCore8_0),
                new(new PackageReference("EasyPipes", "1.3.0"), TargetFrameworks.DotNetCore8_0),
            ],
            [
                new("Scripter", "Veldevik.Scripter.Debugger." + versionTag + ".dll"),
                new("Scripter", "Veldevik.Scripter.Debugger." + versionTag + ".xml"),
                new("Scripter", "mdbgeng.dll"),
                new("Scripter", "mdbgeng.xml"),
                new("Scripter", "corapi.dll"),
                new("Scripter", "corapi.xml"),
                new("Scripter", "NativeDebugWrappers.dll"),
                new("Scripter", "NativeDebugWrappers.xml"),
                new("Scripter", "raw.dll"),
                new("Scripter", "raw.xml"),
            ],
            TargetFrameworkSets.All);

        // Lists System.Threading.Tasks.Dataflow at 4.8.0 for every framework. The editor Roslyn
        // packages list the same id at 4.5.24, and only for DotNet4_62. WebSocket4Net 0.15.1
        // appears only here. The payload file has a fixed name.
        Package baristaDevToolsRuntime = new(
            "Veldevik.BaristaLabs.ChromeDevTools.Runtime",
            version,
            "BaristaLabs.ChromeDevTools.Runtime for use in Veldevik Studio.",
            [newtonsoftJson, new("System.Threading.Tasks.Dataflow", "4.8.0"), new("WebSocket4Net", "0.15.1")],
            [
                new("Scripter.TypeScript", @"BaristaLabs.ChromeDevTools.Runtime.dll"),
            ],
            TargetFrameworkSets.All);

        // Builds on both scripterTypescript and scripterDebuggerCommon, so the scripter and
        // debugger chains must both exist first. Its file names put Debugger after the language,
        // as in Veldevik.Scripter.TypeScript.Debugger.v24.dll, while the package id puts it
        // before.
        Package scripterDebuggerTypescript = new(
                "Veldevik.Studio.Scripter.Debugger.TypeScript",
                version,
                "VeldeVik Scripter Debugger for TypeScript.",
                [newtonsoftJson, scripterDebuggerCommon, scripterTypescript, baristaDevToolsRuntime],
                [
                new("Scripter.TypeScript", "Veldevik.Scripter.TypeScript.Debugger." + versionTag + ".dll"),
                new("Scripter.TypeScript", "Veldevik.Scripter.TypeScript.Debugger." + versionTag + ".xml"),
                ],
                TargetFrameworkSets.All);

        // Same shape as the TypeScript debugger: newtonsoftJson, scripterDebuggerCommon and the
        // matching scripter. File names follow the Language.Debugger order, for example
        // Veldevik.Scripter.IronPython2.Debugger.v24.dll.
        Package scripterDebuggerIronPython2 = new(
            "Veldevik.Studio.Scripter.Debugger.IronPython2",
            version,
            "VeldeVik Scripter Debugger for IronPython 2.",
            [newtonsoftJson, scripterDebuggerCommon, scripterIronPython2],
            [
                new("Scripter.IronPython2", "Veldevik.Scripter.IronPython2.Debugger." + versionTag + ".dll"),
                new("Scripter.IronPython2", "Veldevik.Scripter.IronPython2.Debugger." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // Builds on scripterIronPython, so it brings in IronPython 3.4.1 and the Unsafe reference
        // rather than 2.7.12.
        Package scripterDebuggerIronPython = new(
            "Veldevik.Studio.Scripter.Debugger.IronPython",
            version,
            "VeldeVik Scripter Debugger for IronPython 3.",
            [newtonsoftJson, scripterDebuggerCommon, scripterIronPython],
            [
                new("Scripter.IronPython", "Veldevik.Scripter.IronPython.Debugger." + versionTag + ".dll"),
                new("Scripter.IronPython", "Veldevik.Scripter.IronPython.Debugger." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // Builds on scripterPython, which brings in pythonnet 3.0.4.
        Package scripterDebuggerPython = new(
                "Veldevik.Studio.Scripter.Debugger.Python",
                version,
                "VeldeVik Scripter Debugger for Python.",
                [newtonsoftJson, scripterDebuggerCommon, scripterPython],
                [
                new("Scripter.Python", "Veldevik.Scripter.Python.Debugger." + versionTag + ".dll"),
                new("Scripter.Python", "Veldevik.Scripter.Python.Debugger." + versionTag + ".xml"),
                ],
                TargetFrameworkSets.All);

        // Depends only on scripterDebuggerCommon. scripterIntegrations is the one package here
        // that lists it.
        Package scripterDebuggerScriptUIWinF = new(
            "Veldevik.Studio.Scripter.Debugger.UI.WindowsForms",
            version,
            "VeldeVik Scripter UI for Windows Forms.",
            [scripterDebuggerCommon],
            [
                new("ScripterUI", "Veldevik.Scripter.Debugger.UI." + versionTag + ".dll"),
                new("ScripterUI", "Veldevik.Scripter.Debugger.UI." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // Adds commonWpf to the Windows Forms UI's dependency. scripterIntegrationsWpf is the one
        // package here that lists it.
        Package scripterDebuggerScriptUIWpf = new(
            "Veldevik.Studio.Scripter.Debugger.UI.Wpf",
            version,
            "VeldeVik Scripter UI for WPF.",
            [scripterDebuggerCommon, commonWpf],
            [
                new("ScripterUI.Wpf", "Veldevik.Scripter.Debugger.UI.Wpf." + versionTag + ".dll"),
                new("ScripterUI.Wpf", "Veldevik.Scripter.Debugger.UI.Wpf." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // Depends on common. The following packages list it directly: every syntax parser package
        // with an editorSyntax entry, both editors, debuggerDapCommon and editorSyntaxParsersLsp.
        Package editorSyntax = new(
            "Veldevik.Studio.Syntax",
            version,
            "VeldeVik Editor syntax parsing infrastructure.",
            [common],
            [
                new("Syntax", "Veldevik.Syntax." + versionTag + ".dll"),
                new("Syntax", "Veldevik.Syntax." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);
        // Depends only on editorSyntax, and no package here lists it. It reaches callers only as
        // an element of the returned array.
        Package editorSyntaxParsersAdvanced = new(
            "Veldevik.Studio.Syntax.Parsers.Advanced",
            version,
            "VeldeVik Editor advanced syntax parsers.",
            [editorSyntax],
            [
                new("Syntax", "Veldevik.Syntax.Parsers.Advanced." + versionTag + ".dll"),
                new("Syntax", "Veldevik.Syntax.Parsers.Advanced." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);
        // Like the advanced parsers, no other package here depends on it.
        Package editorSyntaxParsersGeneric = new(
            "Veldevik.Studio.Syntax.Parsers.Generic",
            version,
            "VeldeVik Editor generic syntax parsers.",
            [editorSyntax],
            [
                new("Syntax", "Veldevik.Syntax.Parsers.Generic." + versionTag + ".dll"),
                new("Syntax", "Veldevik.Syntax.Parsers.Generic." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);
        // The only package with two trailing arguments (false, true). System.Text.Json 8.0.5
        // appears only here. editorSyntaxParsersLsp depends on this package, so every LSP parser
        // also depends on TextMateSharp.Grammars.
        Package editorSyntaxParsersTextMate = new(
            "Veldevik.Studio.Syntax.Parsers.TextMate",
            version,
            "VeldeVik Editor generic TextMate syntax parsers.",
            [editorSyntax, textMate, new("System.Text.Json", "8.0.5")],
            [
                new("Syntax.TextMate", "Veldevik.Syntax.Parsers.TextMate." + versionTag + ".dll"),
                new("Syntax.TextMate", "Veldevik.Syntax.Parsers.TextMate." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All, false, true);
        // Depends on the Roslyn Features package, and reaches the base Roslyn package only through
        // it. editorRoslyn and editorRoslynWpf list this package, which ties them to the Roslyn
        // packages placed at the end of the returned array.
        Package editorSyntaxParsersRoslyn = new(
            "Veldevik.Studio.Syntax.Parsers.Roslyn",
            version,
            "VeldeVik Editor Roslyn syntax parsers.",
            [editorSyntax, veldevikStudioRoslynFeatures],
            [
                new("Syntax", "Veldevik.Syntax.Parsers.Roslyn." + versionTag + ".dll"),
                new("Syntax", "Veldevik.Syntax.Parsers.Roslyn." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // Only editorRoslyn and editorRoslynWpf list it, once per framework in each.
        Package editorSyntaxParsersXaml = new(
            "Veldevik.Studio.Syntax.Parsers.XAML",
            version,
            "VeldeVik Editor XAML syntax parsers.",
            [editorSyntax],
            [
                new("Syntax", "Veldevik.Syntax.Parsers.XAML." + versionTag + ".dll"),
                new("Syntax", "Veldevik.Syntax.Parsers.XAML." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // Combines editorSyntax with commonTypeScript. editorTypeScript and editorTypeScriptWpf
        // list it.
        Package editorSyntaxParsersTypeScript = new(
            "Veldevik.Studio.Syntax.Parsers.TypeScript",
            version,
            "VeldeVik Editor TypeScript syntax parsers.",
            [editorSyntax, commonTypeScript],
            [
                new("Syntax.TypeScript", "Veldevik.Syntax.Parsers.TypeScript." + versionTag + ".dll"),
                new("Syntax.TypeScript", "Veldevik.Syntax.Parsers.TypeScript." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // The id contains "Advanced", but the package depends on editorSyntax and commonPython,
        // not on editorSyntaxParsersAdvanced. Its files go under "Syntax.Python". All four
        // IronPython and Python editors list it.
        Package editorSyntaxParsersPython = new(
            "Veldevik.Studio.Syntax.Parsers.Advanced.Python",
            version,
            "VeldeVik Editor Python syntax parsers.",
            [editorSyntax, commonPython],
            [
                new("Syntax.Python", "Veldevik.Syntax.Parsers.Advanced.Python." + versionTag + ".dll"),
                new("Syntax.Python", "Veldevik.Syntax.Parsers.Advanced.Python." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // Depends only on editorSyntax and passes the trailing true. editorCommon builds on it,
        // and every Windows Forms editor and integration package reaches it through editorCommon.
        Package editorWinF = new(
            "Veldevik.Studio.Editor.WindowsForms",
            version,
            "VeldeVik Editor for Windows Forms.",
            [editorSyntax],
            [
                new("Editor", "Veldevik.Editor." + versionTag + ".dll"),
                new("Editor", "Veldevik.Editor." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All, true);

        // Same as editorWinF plus commonWpf. editorCommonWpf builds on it.
        Package editorWpf = new(
            "Veldevik.Studio.Editor.Wpf",
            version,
            "VeldeVik Editor for WPF.",
            [editorSyntax, commonWpf],
            [
                new("Editor.Wpf", "Veldevik.Editor.Wpf." + versionTag + ".dll"),
                new("Editor.Wpf", "Veldevik.Editor.Wpf." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All, true);

        // Has no dependencies and is declared with TargetFrameworkSets.AllDotNetCore, the only
        // package here not using All.
        Package formDesignerDesigners = new(
            "Veldevik.Studio.FormDesigner.Designers.WindowsForms",
            version,
            "VeldeVik Form Designer for Windows Forms common infrastructure.",
            [],
            [
                new("FormDesigner", "Veldevik.FormDesigner.Designers." + versionTag + ".dll"),
                new("FormDesigner", "Veldevik.FormDesigner.Designers." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.AllDotNetCore);

        // The per-framework references to formDesignerDesigners cover only DotNetCore6_0, 7_0 and
        // 8_0. This matches that package's AllDotNetCore set, while this package itself uses All.
        // common is listed without a framework.
        Package formDesignerWinF = new(
            "Veldevik.Studio.FormDesigner.Common.WindowsForms",
            version,
            "VeldeVik Form Designer for Windows Forms common infrastructure.",
            [common],
            [
                new(formDesignerDesigners, TargetFrameworks.DotNetCore6_0),
                new(formDesignerDesigners, TargetFrameworks.DotNetCore7_0),
                new(formDesignerDesigners, TargetFrameworks.DotNetCore8_0),
            ],
            [
                new("FormDesigner", "Veldevik.FormDesigner." + versionTag + ".dll"),
                new("FormDesigner", "Veldevik.FormDesigner." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All, true);

        // Lists both common and commonWpf, although commonWpf already depends on common. It passes
        // the trailing true.
        Package formDesignerCommonWpf = new(
            "Veldevik.Studio.FormDesigner.Common.Wpf",
            version,
            "VeldeVik Form Designer for WPF common infrastructure.",
            [common, commonWpf],
            [
                new("FormDesigner.Wpf", "Veldevik.FormDesigner.Wpf." + versionTag + ".dll"),
                new("FormDesigner.Wpf", "Veldevik.FormDesigner.Wpf." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All, true);

        // Adds the base Roslyn package directly to formDesignerWinF and places its files under
        // "FormDesigner.Roslyn". formDesignerIntegrations builds on it.
        Package formDesignerWinFForms = new(
            "Veldevik.Studio.FormDesigner.WindowsForms",
            version,
            "VeldeVik Form Designer for Windows Forms.",
            [formDesignerWinF, veldevikStudioRoslyn],
            [
                new("FormDesigner.Roslyn", "Veldevik.FormDesigner.Roslyn." + versionTag + ".dll"),
                new("FormDesigner.Roslyn", "Veldevik.FormDesigner.Roslyn." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // Combines commonTypeScript with formDesignerWinF. No other package here lists it.
        Package formDesignerTypeScriptWinF = new(
            "Veldevik.Studio.FormDesigner.TypeScript.WindowsForms",
            version,
            "VeldeVik Form Designer for TypeScript/Windows Forms.",
            [commonTypeScript, formDesignerWinF],
            [
                new("FormDesigner.TypeScript", "Veldevik.FormDesigner.TypeScript." + versionTag + ".dll"),
                new("FormDesigner.TypeScript", "Veldevik.FormDesigner.TypeScript." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // Python counterpart of the TypeScript form designer, built on commonPython and
        // formDesignerWinF.
        Package formDesignerPythonWinF = new(
            "Veldevik.Studio.FormDesigner.Python.WindowsForms",
            version,
            "VeldeVik Form Designer for Python/Windows Forms.",
            [commonPython, formDesignerWinF],
            [
                new("FormDesigner.Python", "Veldevik.FormDesigner.Python." + versionTag + ".dll"),
                new("FormDesigner.Python", "Veldevik.FormDesigner.Python." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // WPF counterpart of formDesignerWinFForms: formDesignerCommonWpf plus the base Roslyn
        // package. formDesignerIntegrationsWpf builds on it.
        Package formDesignerWpf = new(
            "Veldevik.Studio.FormDesigner.Wpf",
            version,
            "VeldeVik Form Designer for WPF.",
            [formDesignerCommonWpf, veldevikStudioRoslyn],
            [
                new("FormDesigner.Roslyn.Wpf", "Veldevik.FormDesigner.Roslyn.Wpf." + versionTag + ".dll"),
                new("FormDesigner.Roslyn.Wpf", "Veldevik.FormDesigner.Roslyn.Wpf." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // The description repeats the id here and in every package through
        // scripterIntegrationsWpf. Its files go under "Studio.Libraries", which the Windows Forms
        // integration packages and editorRoslyn also use.
        Package editorCommon = new Package(
            "Veldevik.Studio.Editor.Common",
            version,
            "Veldevik.Studio.Editor.Common",
            [editorWinF],
            [
                new("Studio.Libraries", "Veldevik.Editor.Common." + versionTag + ".dll"),
                new("Studio.Libraries", "Veldevik.Editor.Common." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // WPF counterpart of editorCommon, built on editorWpf. Its files go under
        // "Studio.Libraries.Wpf".
        Package editorCommonWpf = new Package(
            "Veldevik.Studio.Editor.Common.Wpf",
            version,
            "Veldevik.Studio.Editor.Common.Wpf",
            [editorWpf],
            [
                new("Studio.Libraries.Wpf", "Veldevik.Editor.Common.Wpf." + versionTag + ".dll"),
                new("Studio.Libraries.Wpf", "Veldevik.Editor.Common.Wpf." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // All 21 dependencies are per-framework, including the packages built here. DotNet4_62
        // gets six entries: Microsoft.Build and Utilities.Core at 14.3.0, Dataflow 4.5.24,
        // editorCommonWpf, and the Roslyn and XAML parsers. Each DotNetCore framework gets five,
        // without Dataflow. Adding a framework means adding a full block.
        Package editorRoslynWpf = new Package(
            "Veldevik.Studio.Editor.Roslyn.Wpf",
            version,
            "Veldevik.Studio.Editor.Roslyn.Wpf",
            [
                new(new PackageReference("Microsoft.Build", "14.3.0"), TargetFrameworks.DotNet4_62),
                new(new PackageReference("Microsoft.Build.Utilities.Core", "14.3.0"), TargetFrameworks.DotNet4_62),
                new(new PackageReference("System.Threading.Tasks.Dataflow", "4.5.24"), TargetFrameworks.DotNet4_62),
                new(editorCommonWpf, TargetFrameworks.DotNet4_62),
                new(editorSyntaxParsersRoslyn, TargetFrameworks.DotNet4_62),
                new(editorSyntaxParsersXaml, TargetFrameworks.DotNet4_62),
                new(new PackageReference("Microsoft.Build", "14.3.0"), TargetFrameworks.DotNetCore6_0),
                new(new PackageReference("Microsoft.Build.Utilities.Core", "14.3.0"), TargetFrameworks.DotNetCore6_0),
                new(editorCommonWpf, TargetFrameworks.DotNetCore6_0),
                new(editorSyntaxParsersRoslyn, TargetFrameworks.DotNetCore6_0),
                new(editorSyntaxParsersXaml, TargetFrameworks.DotNetCore6_0),
                new(new PackageReference("Microsoft.Build", "14.3.0"), TargetFrameworks.DotNetCore7_0),
                new(new PackageReference("Microsoft.Build.Utilities.Core", "14.3.0"), TargetFrameworks.DotNetCore7_0),
                new(editorCommonWpf, TargetFrameworks.DotNetCore7_0),
                new(editorSyntaxParsersRoslyn, TargetFrameworks.DotNetCore7_0),
                new(editorSyntaxParsersXaml, TargetFrameworks.DotNetCore7_0),
                new(new PackageReference("Microsoft.Build", "14.3.0"), TargetFrameworks.DotNetCore8_0),
                new(new PackageReference("Microsoft.Build.Utilities.Core", "14.3.0"), TargetFrameworks.DotNetCore8_0),
                new(editorCommonWpf, TargetFrameworks.DotNetCore8_0),
                new(editorSyntaxParsersRoslyn, TargetFrameworks.DotNetCore8_0),
                new(editorSyntaxParsersXaml, TargetFrameworks.DotNetCore8_0),
            ],
            [
                new("Studio.Libraries.Wpf", "Veldevik.Editor.Roslyn.Wpf." + versionTag + ".dll"),
                new("Studio.Libraries.Wpf", "Veldevik.Editor.Roslyn.Wpf." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // Line for line the same shape as editorRoslynWpf. It differs only by using editorCommon
        // in place of editorCommonWpf and by its id, description and payload names. A change to
        // one list usually has to be made in the other as well.
        Package editorRoslyn = new Package(
            "Veldevik.Studio.Editor.Roslyn",
            version,
            "Veldevik.Studio.Editor.Roslyn",
            [
                new(new PackageReference("Microsoft.Build", "14.3.0"), TargetFrameworks.DotNet4_62),
                new(new PackageReference("Microsoft.Build.Utilities.Core", "14.3.0"), TargetFrameworks.DotNet4_62),
                new(new PackageReference("System.Threading.Tasks.Dataflow", "4.5.24"), TargetFrameworks.DotNet4_62),
                new(editorCommon, TargetFrameworks.DotNet4_62),
                new(editorSyntaxParsersRoslyn, TargetFrameworks.DotNet4_62),
                new(editorSyntaxParsersXaml, TargetFrameworks.DotNet4_62),
                new(new PackageReference("Microsoft.Build", "14.3.0"), TargetFrameworks.DotNetCore6_0),
                new(new PackageReference("Microsoft.Build.Utilities.Core", "14.3.0"), TargetFrameworks.DotNetCore6_0),
                new(editorCommon, TargetFrameworks.DotNetCore6_0),
                new(editorSyntaxParsersRoslyn, TargetFrameworks.DotNetCore6_0),
                new(editorSyntaxParsersXaml, TargetFrameworks.DotNetCore6_0),
                new(new PackageReference("Microsoft.Build", "14.3.0"), TargetFrameworks.DotNetCore7_0),
                new(new PackageReference("Microsoft.Build.Utilities.Core", "14.3.0"), TargetFrameworks.DotNetCore7_0),
                new(editorCommon, TargetFrameworks.DotNetCore7_0),
                new(editorSyntaxParsersRoslyn, TargetFrameworks.DotNetCore7_0),
                new(editorSyntaxParsersXaml, TargetFrameworks.DotNetCore7_0),
                new(new PackageReference("Microsoft.Build", "14.3.0"), TargetFrameworks.DotNetCore8_0),
                new(new PackageReference("Microsoft.Build.Utilities.Core", "14.3.0"), TargetFrameworks.DotNetCore8_0),
                new(editorCommon, TargetFrameworks.DotNetCore8_0),
                new(editorSyntaxParsersRoslyn, TargetFrameworks.DotNetCore8_0),
                new(editorSyntaxParsersXaml, TargetFrameworks.DotNetCore8_0),
            ],
            [
                new("Studio.Libraries", "Veldevik.Editor.Roslyn." + versionTag + ".dll"),
                new("Studio.Libraries", "Veldevik.Editor.Roslyn." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // An editor package whose files go under "Scripter.TypeScript". It lists commonTypeScript
        // directly, although editorSyntaxParsersTypeScript also depends on it.
        Package editorTypeScript = new Package(
            "Veldevik.Studio.Editor.TypeScript",
            version,
            "Veldevik.Studio.Editor.TypeScript",
            [editorCommon, editorSyntaxParsersTypeScript, commonTypeScript],
            [
                new("Scripter.TypeScript", "Veldevik.Editor.TypeScript." + versionTag + ".dll"),
                new("Scripter.TypeScript", "Veldevik.Editor.TypeScript." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // Same dependencies as editorPython: editorCommon, the Python syntax parser and
        // commonPython. Neither editor depends on a scripter package.
        Package editorIronPython = new Package(
            "Veldevik.Studio.Editor.IronPython",
            version,
            "Veldevik.Studio.Editor.IronPython",
            [editorCommon, editorSyntaxParsersPython, commonPython],
            [
                new("Scripter.IronPython", "Veldevik.Editor.IronPython." + versionTag + ".dll"),
                new("Scripter.IronPython", "Veldevik.Editor.IronPython." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // Differs from editorIronPython only in its id and its "Scripter.Python" file names.
        Package editorPython = new Package(
            "Veldevik.Studio.Editor.Python",
            version,
            "Veldevik.Studio.Editor.Python",
            [editorCommon, editorSyntaxParsersPython, commonPython],
            [
                new("Scripter.Python", "Veldevik.Editor.Python." + versionTag + ".dll"),
                new("Scripter.Python", "Veldevik.Editor.Python." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // WPF variant of editorTypeScript, using editorCommonWpf and the "Scripter.TypeScript.Wpf"
        // payload argument.
        Package editorTypeScriptWpf = new Package(
            "Veldevik.Studio.Editor.TypeScript.Wpf",
            version,
            "Veldevik.Studio.Editor.TypeScript.Wpf",
            [editorCommonWpf, editorSyntaxParsersTypeScript, commonTypeScript],
            [
                new("Scripter.TypeScript.Wpf", "Veldevik.Editor.TypeScript.Wpf." + versionTag + ".dll"),
                new("Scripter.TypeScript.Wpf", "Veldevik.Editor.TypeScript.Wpf." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // WPF variant of editorIronPython.
        Package editorIronPythonWpf = new Package(
            "Veldevik.Studio.Editor.IronPython.Wpf",
            version,
            "Veldevik.Studio.Editor.IronPython.Wpf",
            [editorCommonWpf, editorSyntaxParsersPython, commonPython],
            [
                new("Scripter.IronPython.Wpf", "Veldevik.Editor.IronPython.Wpf." + versionTag + ".dll"),
                new("Scripter.IronPython.Wpf", "Veldevik.Editor.IronPython.Wpf." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // WPF variant of editorPython.
        Package editorPythonWpf = new Package(
            "Veldevik.Studio.Editor.Python.Wpf",
            version,
            "Veldevik.Studio.Editor.Python.Wpf",
            [editorCommonWpf, editorSyntaxParsersPython, commonPython],
            [
                new("Scripter.Python.Wpf", "Veldevik.Editor.Python.Wpf." + versionTag + ".dll"),
                new("Scripter.Python.Wpf", "Veldevik.Editor.Python.Wpf." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // Joins editorCommon with the Roslyn-based Windows Forms form designer.
        Package formDesignerIntegrations = new Package(
            "Veldevik.Studio.FormDesigner.Integration",
            version,
            "Veldevik.Studio.FormDesigner.Integration",
            [editorCommon, formDesignerWinFForms],
            [
                new("Studio.Libraries", "Veldevik.FormDesigner.Integration." + versionTag + ".dll"),
                new("Studio.Libraries", "Veldevik.FormDesigner.Integration." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // WPF counterpart, built on editorCommonWpf and formDesignerWpf.
        Package formDesignerIntegrationsWpf = new Package(
            "Veldevik.Studio.FormDesigner.Integration.Wpf",
            version,
            "Veldevik.Studio.FormDesigner.Integration.Wpf",
            [editorCommonWpf, formDesignerWpf],
            [
                new("Studio.Libraries.Wpf", "Veldevik.FormDesigner.Integration.Wpf." + versionTag + ".dll"),
                new("Studio.Libraries.Wpf", "Veldevik.FormDesigner.Integration.Wpf." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // Joins editorCommon with the Windows Forms debugger UI.
        Package scripterIntegrations = new Package(
            "Veldevik.Studio.Scripter.Integration",
            version,
            "Veldevik.Studio.Scripter.Integration",
            [editorCommon, scripterDebuggerScriptUIWinF],
            [
                new("Studio.Libraries", "Veldevik.Scripter.Integration." + versionTag + ".dll"),
                new("Studio.Libraries", "Veldevik.Scripter.Integration." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // WPF counterpart, built on editorCommonWpf and the WPF debugger UI.
        Package scripterIntegrationsWpf = new Package(
            "Veldevik.Studio.Scripter.Integration.Wpf",
            version,
            "Veldevik.Studio.Scripter.Integration.Wpf",
            [editorCommonWpf, scripterDebuggerScriptUIWpf],
            [
                new("Studio.Libraries.Wpf", "Veldevik.Scripter.Integration.Wpf." + versionTag + ".dll"),
                new("Studio.Libraries.Wpf", "Veldevik.Scripter.Integration.Wpf." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // Depends on editorSyntax and on OmniSharp.Extensions.DebugAdapter.Client. That version is
        // a literal here, not the constant declared below.
        Package debuggerDapCommon = new Package(
            "Veldevik.Studio.Scripter.Debugger.Dap",
            version,
            "VeldeVik Studio Debugger for DAP base library.",
            [editorSyntax, new("OmniSharp.Extensions.DebugAdapter.Client", "0.19.9")],
            [
                new("Scripter.Dap", "Veldevik.Scripter.Debugger.Dap." + versionTag + ".dll"),
                new("Scripter.Dap", "Veldevik.Scripter.Debugger.Dap." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // Used only by the OmniSharp.Extensions.LanguageClient reference in
        // editorSyntaxParsersLsp. Changing it leaves the DebugAdapter.Client literal above
        // untouched.
        const string debugAdapterProtocolClientNuGetPackageVersion = "0.19.9";

        // Only adds its own payload files on top of debuggerDapCommon.
        Package debuggerDapCpp = new Package(
            "Veldevik.Studio.Scripter.Debugger.Dap.Cpp.Lldb",
            version,
            "VeldeVik Studio DAP Debugger for C++.",
            [debuggerDapCommon],
            [
                new("Scripter.Dap", "Veldevik.Scripter.Debugger.Dap.Cpp.Lldb." + versionTag + ".dll"),
                new("Scripter.Dap", "Veldevik.Scripter.Debugger.Dap.Cpp.Lldb." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // Adds the Lldb bundle as an outside reference at 1.7.0, written as a literal, unlike the
        // LSP bundle versions below.
        Package debuggerDapCppEmbedded = new Package(
            "Veldevik.Studio.Scripter.Debugger.Dap.Cpp.Lldb.Embedded",
            version,
            "VeldeVik Studio DAP Debugger for C++ with embedded DAP server payload.",
            [debuggerDapCpp, new("Veldevik.Scripter.Debugger.Dap.Cpp.Lldb.Bundle", "1.7.0")],
            [
                new("Scripter.Dap", "Veldevik.Scripter.Debugger.Dap.Cpp.Lldb.Embedded." + versionTag + ".dll"),
                new("Scripter.Dap", "Veldevik.Scripter.Debugger.Dap.Cpp.Lldb.Embedded." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // Like the C++ DAP package, it adds only its own files to debuggerDapCommon.
        Package debuggerDapPython = new Package(
            "Veldevik.Studio.Scripter.Debugger.Dap.Python",
            version,
            "VeldeVik Studio DAP Debugger for Python.",
            [debuggerDapCommon],
            [
                new("Scripter.Dap", "Veldevik.Scripter.Debugger.Dap.Python." + versionTag + ".dll"),
                new("Scripter.Dap", "Veldevik.Scripter.Debugger.Dap.Python." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // Also depends on scripterPython, so it brings in pythonnet, scripterCommon and
        // commonPython on top of the DAP chain.
        Package debuggerDapPythonEmbedded = new Package(
            "Veldevik.Studio.Scripter.Debugger.Dap.Python.Embedded",
            version,
            "VeldeVik Studio DAP Debugger for Python embedded in application process.",
            [debuggerDapPython, scripterPython],
            [
                new("Scripter.Dap", "Veldevik.Scripter.Debugger.Dap.Python.Embedded." + versionTag + ".dll"),
                new("Scripter.Dap", "Veldevik.Scripter.Debugger.Dap.Python.Embedded." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        const string veldevikLspServersSumnekoLuaBundleVersion = "3.7.0";
        const string veldevikLspServersMicrosoftPowershellBundleVersion = "2.0.0.1";
        const string veldevikLspServersPalantirPylsBundleVersion = "0.36.2.1";
        const string veldevikLspServersFabiospyPylspBundleVersion = "1.8.0.0";
        const string veldevikLspServersMicrosoftPyrightBundleVersion = "1.1.327.0";
        const string veldevikLspServersLlvmClangdBundleVersion = "20.1.0";
        const string veldevikLspServersEclipseJdtBundleVersion = "1.0.0";
        const string veldevikLspServersEclipseLemminxBundleVersion = "0.26.1";
        const string veldevikLspServersRLanguageClientBundleVersion = "0.3.16";

        // Base for every LSP parser. It combines editorSyntax, the TextMate parser, Markdig.Signed
        // 0.31.0 and the LanguageClient reference at the shared 0.19.9 constant.
        Package editorSyntaxParsersLsp = new(
            "Veldevik.Studio.Syntax.Parsers.Lsp",
            version,
            "VeldeVik Editor LSP syntax parsers.",
            [editorSyntax, editorSyntaxParsersTextMate, new("Markdig.Signed", "0.31.0"), new("OmniSharp.Extensions.LanguageClient", debugAdapterProtocolClientNuGetPackageVersion)],
            [
                new("Syntax.Lsp", "Veldevik.Syntax.Parsers.Lsp." + versionTag + ".dll"),
                new("Syntax.Lsp", "Veldevik.Syntax.Parsers.Lsp." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);
        // Language packages follow one pattern. Each depends only on editorSyntaxParsersLsp, and
        // an Embedded twin then adds one server bundle reference and its own files.
        Package editorSyntaxParsersLspLua = new(
            "Veldevik.Studio.Syntax.Parsers.Lua",
            version,
            "VeldeVik Editor LSP parser for Lua.",
            [editorSyntaxParsersLsp],
            [
                new("Syntax.Lsp", "Veldevik.Syntax.Parsers.Lua." + versionTag + ".dll"),
                new("Syntax.Lsp", "Veldevik.Syntax.Parsers.Lua." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);
        // Embedded twin of the Lua parser, adding the Sumneko Lua bundle.
        Package editorSyntaxParsersLspLuaEmbedded = new(
            "Veldevik.Studio.Syntax.Parsers.Lua.Embedded",
            version,
            "VeldeVik Editor LSP parser for Lua with server bundle embedded.",
            [editorSyntaxParsersLspLua, new("Veldevik.Lsp.Servers.Sumneko.Lua.Bundle", veldevikLspServersSumnekoLuaBundleVersion)],
            [
                new("Syntax.Lsp", "Veldevik.Syntax.Parsers.Lua.Embedded." + versionTag + ".dll"),
                new("Syntax.Lsp", "Veldevik.Syntax.Parsers.Lua.Embedded." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);
        // Unlike the other language parsers, it adds per-framework references.
        // System.Management.Automation.dll 10.0.10586.0 is listed for DotNet4_62,
        // System.Management.Automation 7.2.11 for DotNetCore6_0, and 7.3.4 for 7_0 and 8_0.
        Package editorSyntaxParsersLspPowerShell = new(
            "Veldevik.Studio.Syntax.Parsers.PowerShell",
            version,
            "VeldeVik Editor LSP parser for PowerShell.",
            [editorSyntaxParsersLsp],
            [
                new PackageReferenceForFramework(new PackageReference("System.Management.Automation.dll", "10.0.10586.0"), TargetFrameworks.DotNet4_62),
                new PackageReferenceForFramework(new PackageReference("System.Management.Automation", "7.2.11"), TargetFrameworks.DotNetCore6_0),
                new PackageReferenceForFramework(new PackageReference("System.Management.Automation", "7.3.4"), TargetFrameworks.DotNetCore7_0),
                new PackageReferenceForFramework(new PackageReference("System.Management.Automation", "7.3.4"), TargetFrameworks.DotNetCore8_0),
            ],
            [
                new("Syntax.Lsp", "Veldevik.Syntax.Parsers.PowerShell." + versionTag + ".dll"),
                new("Syntax.Lsp", "Veldevik.Syntax.Parsers.PowerShell." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);
        // Embedded twin of the PowerShell parser. It inherits the per-framework Automation
        // references through it and adds the PowerShell server reference.
        Package editorSyntaxParsersLspPowerShellEmbedded = new(
            "Veldevik.Studio.Syntax.Parsers.PowerShell.Embedded",
            version,
            "VeldeVik Editor LSP parser for PowerShell with server bundle embedded.",
            [editorSyntaxParsersLspPowerShell, new("Veldevik.Lsp.Servers.Microsoft.PowerShell", veldevikLspServersMicrosoftPowershellBundleVersion)],
            [
                new("Syntax.Lsp", "Veldevik.Syntax.Parsers.PowerShell.Embedded." + versionTag + ".dll"),
                new("Syntax.Lsp", "Veldevik.Syntax.Parsers.PowerShell.Embedded." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);
        // Shared base for three embedded variants, each pairing it with a different server bundle.
        Package editorSyntaxParsersLspPython = new(
            "Veldevik.Studio.Syntax.Parsers.Python",
            version,
            "VeldeVik Editor LSP parser for Python.",
            [editorSyntaxParsersLsp],
            [
                new("Syntax.Lsp", "Veldevik.Syntax.Parsers.Python." + versionTag + ".dll"),
                new("Syntax.Lsp", "Veldevik.Syntax.Parsers.Python." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);
        // Adds the Pyls bundle.
        Package editorSyntaxParsersLspPythonEmbedded = new(
            "Veldevik.Studio.Syntax.Parsers.Python.Embedded",
            version,
            "VeldeVik Editor Pyls LSP parser for Python with server bundle embedded.",
            [editorSyntaxParsersLspPython, new("Veldevik.Lsp.Servers.Palantir.Pyls.Bundle", veldevikLspServersPalantirPylsBundleVersion)],
            [
                new("Syntax.Lsp", "Veldevik.Syntax.Parsers.Python.Embedded." + versionTag + ".dll"),
                new("Syntax.Lsp", "Veldevik.Syntax.Parsers.Python.Embedded." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);
        // Adds the Pylsp bundle.
        Package editorSyntaxParsersLspPythonEmbeddedPylsp = new(
            "Veldevik.Studio.Syntax.Parsers.Python.Embedded.Pylsp",
            version,
            "VeldeVik Editor Pylsp LSP parser for Python with server bundle embedded.",
            [editorSyntaxParsersLspPython, new("Veldevik.Lsp.Servers.Pylsp.Bundle", veldevikLspServersFabiospyPylspBundleVersion)],
            [
                new("Syntax.Lsp", "Veldevik.Syntax.Parsers.Python.Embedded.Pylsp." + versionTag + ".dll"),
                new("Syntax.Lsp", "Veldevik.Syntax.Parsers.Python.Embedded.Pylsp." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);
        // Adds the Pyright bundle.
        Package editorSyntaxParsersLspPythonEmbeddedPyright = new(
            "Veldevik.Studio.Syntax.Parsers.Python.Embedded.Pyright",
            version,
            "VeldeVik Editor Pyright LSP parser for Python with server bundle embedded.",
            [editorSyntaxParsersLspPython, new("Veldevik.Lsp.Servers.Pyright.Bundle", veldevikLspServersMicrosoftPyrightBundleVersion)],
            [
                new("Syntax.Lsp", "Veldevik.Syntax.Parsers.Python.Embedded.Pyright." + versionTag + ".dll"),
                new("Syntax.Lsp", "Veldevik.Syntax.Parsers.Python.Embedded.Pyright." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);
        // Clangd parser, following the same single-dependency pattern.
        Package editorSyntaxParsersLspClangd = new(
            "Veldevik.Studio.Syntax.Parsers.Clangd",
            version,
            "VeldeVik Editor LSP parser for C++ via LLVM Clangd.",
            [editorSyntaxParsersLsp],
            [
                new("Syntax.Lsp", "Veldevik.Syntax.Parsers.Clangd." + versionTag + ".dll"),
                new("Syntax.Lsp", "Veldevik.Syntax.Parsers.Clangd." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);
        // Adds the Clangd bundle.
        Package editorSyntaxParsersLspClangdEmbedded = new(
            "Veldevik.Studio.Syntax.Parsers.Clangd.Embedded",
            version,
            "VeldeVik Editor LSP parser for C++ via LLVM Clangd with server bundle embedded.",
            [editorSyntaxParsersLspClangd, new("Veldevik.Lsp.Servers.Llvm.Clangd.Bundle", veldevikLspServersLlvmClangdBundleVersion)],
            [
                new("Syntax.Lsp", "Veldevik.Syntax.Parsers.Clangd.Embedded." + versionTag + ".dll"),
                new("Syntax.Lsp", "Veldevik.Syntax.Parsers.Clangd.Embedded." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);
        // Java parser.
        Package editorSyntaxParsersLspJava = new(
            "Veldevik.Studio.Syntax.Parsers.Java",
            version,
            "VeldeVik Editor LSP parser for Java.",
            [editorSyntaxParsersLsp],
            [
                new("Syntax.Lsp", "Veldevik.Syntax.Parsers.Java." + versionTag + ".dll"),
                new("Syntax.Lsp", "Veldevik.Syntax.Parsers.Java." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);
        // Adds the Eclipse JDT bundle.
        Package editorSyntaxParsersLspJavaEmbedded = new(
            "Veldevik.Studio.Syntax.Parsers.Java.Embedded",
            version,
            "VeldeVik Editor LSP parser for Java with server bundle embedded.",
            [editorSyntaxParsersLspJava,
            new("Veldevik.Lsp.Servers.Eclipse.Jdt.Bundle", veldevikLspServersEclipseJdtBundleVersion)],
            [
                new("Syntax.Lsp", "Veldevik.Syntax.Parsers.Java.Embedded." + versionTag + ".dll"),
                new("Syntax.Lsp", "Veldevik.Syntax.Parsers.Java.Embedded." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);
        // Xml parser.
        Package editorSyntaxParsersLspXml = new(
            "Veldevik.Studio.Syntax.Parsers.Xml",
            version,
            "VeldeVik Editor LSP parser for Xml.",
            [editorSyntaxParsersLsp],
            [
                new("Syntax.Lsp", "Veldevik.Syntax.Parsers.Xml." + versionTag + ".dll"),
                new("Syntax.Lsp", "Veldevik.Syntax.Parsers.Xml." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);
        // Adds the Lemminx bundle.
        Package editorSyntaxParsersLspXmlEmbedded = new(
            "Veldevik.Studio.Syntax.Parsers.Xml.Embedded",
            version,
            "VeldeVik Editor LSP parser for XML with server bundle embedded.",
            [editorSyntaxParsersLspXml,
            new("Veldevik.Lsp.Servers.Eclipse.Lemminx.Bundle", veldevikLspServersEclipseLemminxBundleVersion)],
            [
                new("Syntax.Lsp", "Veldevik.Syntax.Parsers.Xml.Embedded." + versionTag + ".dll"),
                new("Syntax.Lsp", "Veldevik.Syntax.Parsers.Xml.Embedded." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);
        // R parser.
        Package editorSyntaxParsersLspR = new(
            "Veldevik.Studio.Syntax.Parsers.R",
            version,
            "VeldeVik Editor LSP parser for R.",
            [editorSyntaxParsersLsp],
            [
                new("Syntax.Lsp", "Veldevik.Syntax.Parsers.R." + versionTag + ".dll"),
                new("Syntax.Lsp", "Veldevik.Syntax.Parsers.R." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);
        // Adds the R bundle.
        Package editorSyntaxParsersLspREmbedded = new(
            "Veldevik.Studio.Syntax.Parsers.R.Embedded",
            version,
            "VeldeVik Editor LSP parser for R with server bundle embedded.",
            [editorSyntaxParsersLspR,
            new("Veldevik.Lsp.Servers.R.Bundle", veldevikLspServersRLanguageClientBundleVersion)],
            [
                new("Syntax.Lsp", "Veldevik.Syntax.Parsers.R.Embedded." + versionTag + ".dll"),
                new("Syntax.Lsp", "Veldevik.Syntax.Parsers.R.Embedded." + versionTag + ".xml"),
            ],
            TargetFrameworkSets.All);

        // Every package built after the roslynOnly check appears here exactly once, grouped
        // roughly by language and area rather than in declaration order. A newly declared package
        // is built but not returned unless it is added to this list. The spread puts the three
        // Roslyn packages last, in the same order as result.
        return
        [
            common,
            commonWpf,
            commonTypeScript,
            formDesignerTypeScriptWinF,
            formDesignerPythonWinF,
            editorSyntaxParsersTypeScript,
            scripterTypescript,
            scripterDebuggerTypescript,
            editorTypeScript,
            editorTypeScriptWpf,
            commonPython,
            scripterIronPython2,
            scripterIronPython,
            scripterDebuggerIronPython2,
            scripterDebuggerIronPython,
            editorSyntaxParsersPython,
            editorIronPython,
            editorIronPythonWpf,
            editorPython,
            editorPythonWpf,
            sourcemapToolkitParser,
            baristaDevToolsRuntime,
            scripterCommon,
            scripterCore,
            scripterDebuggerCommon,
            scripterDebugger,
            scripterPython,
            scripterPythonEmbedded,
            scripterDebuggerPython,
            scripterDebuggerScriptUIWinF,
            scripterDebuggerScriptUIWpf,
            editorSyntax,
            editorSyntaxParsersAdvanced,
            editorSyntaxParsersGeneric,
            editorSyntaxParsersTextMate,
            editorSyntaxParsersRoslyn,
            editorSyntaxParsersXaml,
            editorWinF,
            editorWpf,
            formDesignerWinF,
            formDesignerDesigners,
            formDesignerCommonWpf,
            formDesignerWinFForms,
            formDesignerWpf,
            editorCommon,
            editorRoslyn,
            formDesignerIntegrations,
            scripterIntegrations,
            editorCommonWpf,
            editorRoslynWpf,
            formDesignerIntegrationsWpf,
            scripterIntegrationsWpf,
            editorSyntaxParsersLsp,
            editorSyntaxParsersLspPython,
            editorSyntaxParsersLspPythonEmbedded,
            editorSyntaxParsersLspPythonEmbeddedPylsp,
            editorSyntaxParsersLspPythonEmbeddedPyright,
            editorSyntaxParsersLspClangd,
            editorSyntaxParsersLspClangdEmbedded,
            editorSyntaxParsersLspLua,
            editorSyntaxParsersLspLuaEmbedded,
            editorSyntaxParsersLspPowerShell,
            editorSyntaxParsersLspPowerShellEmbedded,
            editorSyntaxParsersLspJava,
            editorSyntaxParsersLspJavaEmbedded,
            editorSyntaxParsersLspXml,
            editorSyntaxParsersLspXmlEmbedded,
            editorSyntaxParsersLspR,
            editorSyntaxParsersLspREmbedded,
            debuggerDapCommon,
            debuggerDapCpp,
            debuggerDapCppEmbedded,
            debuggerDapPython,
            debuggerDapPythonEmbedded,
            .. result,
        ];
    }
}

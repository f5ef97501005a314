/*
 * Compiles a set of source files into an assembly with Roslyn and keeps the result either as a
 * file on disk or as bytes in memory. Compile resets the per-run state and builds a Compilation in
 * two layers. The steps here resolve references, parse each file through the abstract ParseCode
 * and collect manifest resources; a subclass's CreateCompilation does the language-specific part.
 * It emits only if no error diagnostic was found. The Assembly property loads the result lazily
 * from wherever Compile stored it, so it is read after a successful Compile. CompileResult carries
 * either the diagnostics or the exception of one run.
 */
using System;
using System.Reflection;
using Microsoft.CodeAnalysis;
using System.Collections.Generic;
using System.IO;
using System.Collections.Immutable;
using System.Linq;
using Veldevik.Common;

namespace Veldevik.FormDesigner.WinForms.Roslyn
{
    /// <summary>
    /// Stores the results of the file compilation process, such as power of success, 
    /// Compilation diagnostics and an possible exception. 
    /// </summary>
    public struct CompileResult
    {
        /// <summary>
        /// Gets the compilation diagnostics. This could be errors, warnings and normal diagnostics. 
        /// </summary>
        public ImmutableArray<Diagnostic> Diagnostics;
        /// <summary>
        /// Gets the exception that might have occurred during compilation
        /// </summary>
        public Exception Exception;
        /// <summary>
        /// Gets if the compilation was successful.
        /// </summary>
        public bool Success;
 
        /// <summary>
        /// Constructor to set things up. 
        /// </summary>
        /// <param name="success"></param>
        /// <param name="diagnostics"></param>
        public CompileResult(bool success,
                             ImmutableArray<Diagnostic> diagnostics)
        {
            Success = success;
            Diagnostics = diagnostics;
            Exception = null;
        }

        /// <summary>
        /// Alternate constructor that takes a failure Exception instance
        /// </summary>
        /// <param name="exception"></param>
        public CompileResult(Exception exception)
        {
            // The array is left in its default state, so enumerating Diagnostics of an exception
            // result throws; callers check Exception or Diagnostics.IsDefault first.
            Diagnostics = new ImmutableArray<Diagnostic>();
            Success = false;
            Exception = exception;
        }
    }

    /// <summary>
    /// Script provider base class that is used as a base for other providers like C#, VB.NET.
    /// 
    /// The compiled assembly is either written to disk or kept in memory, depending on the
    /// generateOnDisk argument of Compile.<seealso cref="RoslynScriptProvider"/> 
    /// </summary>
    public abstract class RoslynScriptProvider : IDisposable
    {
        /// <summary>
        /// Cached assembly bytes optionally stored. 
        /// </summary>
        byte[] assemblyBytes;

        /// <summary>
        /// The basic code reference resolver
        /// </summary>
        SourceFileResolver sourceResolver;

        /// <summary>
        /// Assembly object created
        /// </summary>
        Assembly assembly;
        /// <summary>
        /// Set only after a successful Emit; it gates the lazy load in the Assembly property.
        /// </summary>
        bool compiled;
        /// <summary>
        /// Refilled on every compile; Emit opens each entry's stream only while it writes the
        /// assembly.
        /// </summary>
        private readonly List<ResourceDescription> embeddedResources = new List<ResourceDescription>();

        /// <summary>
        /// Assembly target type. Assigned in <see cref="Compile(string, string, string, bool, IList{string}, string[], string[], string)"/>
        /// </summary>
        private string assemblyTarget;

        /// <summary>
        /// Provides an instance of the Roslyn parser options
        /// </summary>
        /// <returns></returns>
        protected abstract ParseOptions GetParserOptions();

        /// <summary>
        /// Creates a Roslyn Compilation instance for this code based on our code settings on this instance
        /// </summary>
        /// <param name="trees"></param>
        /// <param name="references"></param>
        /// <returns></returns>
        protected abstract Compilation CreateCompilation(IList<SyntaxTree> trees, IList<MetadataReference> references);

        /// <summary>
        /// Parses the code using the language specific code parser
        /// </summary>
        /// <param name="trees"></param>
        /// <param name="code"></param>
        /// <param name="codePath"></param>
        protected abstract void ParseCode(IList<SyntaxTree> trees, string code, string codePath);
        

        /// <summary>
        /// Provides the compilation options for the code compilation process (Dll vs Exe etc.)
        /// </summary>
        /// <returns></returns>
        protected abstract CompilationOptions GetCompilationOptions();

        /// <summary>
        /// Roslyn compiler instance used during the compilation iteration
        /// </summary>
        public Compilation Compilation { get; private set; }

        #region Configuration Options

        /// <summary>
        /// Full path and file to the assembly. Should end with `.exe` or .dll` 
        /// </summary>
        public string AssemblyFileName { get; set; }
        
        /// <summary>
        /// Uses to place the output assembly in this folder
        /// </summary>
        public string AssemblyPath { get; set; }

        /// <summary>
        /// The complete assembly file path and file name that gets generated with the compilation 
        /// </summary>
        public string AssemblyTargetPath
        {
            // Both parts must be set, which Compile does; if AssemblyFileName is a rooted path,
            // Path.Combine returns it unchanged.
            get { return Path.Combine(AssemblyPath, AssemblyFileName); }
        }

        /// <summary>
        /// Manifest resources to be embedded into the Compile
        /// </summary>
        public IList<ResourceDescription> EmbeddedResources
        {
            get { return embeddedResources; }
        }

        /// <summary>
        /// This should be pointed to the .NET framework folder for this assembly
        /// </summary>
        public string FrameworkPath { get; set; }

        /// <summary>
        /// Collection of references to be passed along for compilation
        /// </summary>
        public IList<string> References { get; set; }
        #endregion 

        /// <summary>
        /// The loaded Assembly resulting from a successful Compile
        /// </summary>
        public Assembly Assembly
        {
            get
            {
                // Returns null until a Compile has succeeded. After that, the first read loads the
                // assembly from disk or from the in-memory bytes, and later reads reuse the cached
                // object.
                if (this.assembly == null && compiled)
                {
                        this.assembly = LoadAssemblyFromCache();
                }

                return this.assembly;
            }
        }

        /// <summary>
        /// Source Code resolver
        /// </summary>
        protected SourceFileResolver SourceResolver
        {
            get
            {
                return  this.sourceResolver;
            }
        }

        /// <summary>
        /// Disposes the instance and releases the in-memory assembly, its bytes and the compilation
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Compile an assembly or executable from code found in a file name
        /// passed in.
        /// </summary>
        /// <param name="assemblyPath"></param>
        /// <param name="assemblyFileName"></param>
        /// <param name="assemblyTarget"></param>
        /// <param name="generateOnDisk"></param>
        /// <param name="references"></param>
        /// <param name="fileNames"></param>
        /// <param name="resourceFiles"></param>
        /// <param name="win32ManifestContents"></param>
        /// <returns></returns>
        public CompileResult Compile(string assemblyPath, string assemblyFileName,
            string assemblyTarget, bool generateOnDisk,
            IList<string> references, string[] fileNames, string[] resourceFiles,
            string win32ManifestContents)
        {
            // Reset before compiling, so LoadAssemblyFromCache falls back to the disk path unless
            // this run stores new bytes.
            assemblyBytes = null;
            this.assemblyTarget = assemblyTarget;

            this.AssemblyPath = assemblyPath;

            this.AssemblyFileName = assemblyFileName;

            // ResolveReferences iterates this list, so it must not be null.
            this.References = references;

            this.compiled = false;
            this.assembly = null;

            try
            {
                // Resolves references, parses the files and collects resources; a reference file
                // that can't be read throws here and comes back as an exception result from the
                // catch.
                var compilation = CreateCompilation(fileNames, resourceFiles);
                Compilation = compilation;
                var diagnositics = compilation.GetDiagnostics();
                // Only errors stop the run before emitting; a compilation with warnings alone
                // still emits, and its warnings come back in the diagnostics returned by Emit.
                if (diagnositics.Any(n => n.Severity == DiagnosticSeverity.Error))
                    return
                        new CompileResult(false, diagnositics);

                using (var ms = new MemoryStream())
                using (var pdbms = new MemoryStream())
                {
                    // Assembly and symbols are emitted into memory first, so nothing is written to
                    // disk unless Emit succeeds.
                    var result = compilation.Emit(ms,
                        pdbStream: pdbms,
                        win32Resources: CreateWin32Resources(compilation, win32ManifestContents),
                        manifestResources: embeddedResources);

                    if (result.Success)
                    {
                        this.compiled = true;
                        // On disk the bytes are not kept, and Assembly later loads the file at
                        // AssemblyTargetPath; in memory the bytes are kept and loaded with
                        // Assembly.Load.
                        if (generateOnDisk)
                            SaveAssembly(ms.ToArray(), pdbms.ToArray());
                        else
                            assemblyBytes = ms.ToArray();
                    }

                    return new CompileResult(result.Success, result.Diagnostics);
                }
            }
            catch (Exception ex)
            {
                // Every exception, from file access, reference loading or saving, is returned, not
                // thrown; compiled is already true if the failure came after a successful Emit,
                // for example in SaveAssembly.
                return new CompileResult(ex);
            }
        }
        
        /// <summary>
        /// Embeds the file under path as a public manifest resource named by the relative name;
        /// empty names and missing files are skipped without notice. For path C:\out and name
        /// Form1.resources, the file C:\out\Form1.resources is embedded as Form1.resources.
        /// </summary>
        protected void AddResource(string path, string resourceFile)
        {
            if(string.IsNullOrEmpty(resourceFile))
                return;

            string fileName = Path.Combine(path, resourceFile);
            var file = new FileInfo(fileName);
            if (file.Exists)
                AddManifestResource(fileName, resourceFile); 
        }

        protected void AddManifestResource(string fileName, string resName)
        {
            // The file is not opened here; Emit calls this delegate when it writes the resource,
            // so the file must still exist at that time.
            Func<Stream> getStream = () => File.OpenRead(fileName);

            embeddedResources.Add(
            new ResourceDescription(resName,
            getStream,
            isPublic: true));
        }

        /// <summary>
        /// Takes the resolver's base directory from the first source file: for C:\src\Form1.vb it
        /// is C:\src, and with no files or an empty first name the base is null.
        /// </summary>
        protected Compilation CreateCompilation(string[] fileNames, string[] resourceFiles)
        {
            string code = fileNames.Length > 0 ? fileNames[0] : string.Empty;

            var path = !String.IsNullOrEmpty(code) ? Path.GetDirectoryName(code) : null;
            sourceResolver = new SourceFileResolver(new List<string>(), 
                path);

            // Without this, resources from an earlier Compile on the same instance would be
            // embedded again.
            embeddedResources.Clear();

            return CreateFilesCompilation(fileNames, resourceFiles);
        }

        /// <summary>
        /// Creates compilation from input files, need to be specific to the language
        /// </summary>
        /// <param name="fileNames"></param>
        /// <param name="resourceFiles"></param>
        /// <returns></returns>
        protected Compilation CreateFilesCompilation(string[] fileNames, string[] resourceFiles)
        {
            IList<MetadataReference> references = ResolveReferences();

            var trees = new List<SyntaxTree>();
            // Each file becomes its own tree appended in file order; a missing file parses as
            // empty text.
            foreach (string file in fileNames)
                ParseCode(trees, LoadScript(file), file);
                        
            // Resource files are resolved against AssemblyPath, the output folder, not the folder
            // of the sources.
            foreach (string resourceFile in resourceFiles)
                AddResource(AssemblyPath, resourceFile);

            return CreateCompilation(trees, references);
        }

        /// <summary>
        /// Loads a script based on a file name
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        protected virtual string LoadScript(string fileName)
        {
            // Missing or empty names give empty text instead of an exception.
            if (!String.IsNullOrEmpty(fileName))
            {
                var file = new FileInfo(fileName);
                if (file.Exists)
                    return File.ReadAllText(fileName);
            }

            return String.Empty;
        }

        protected virtual Assembly LoadAssemblyFromCache()
        {
            // The bytes are null when the last successful Compile wrote to disk, so the file at
            // AssemblyTargetPath is loaded instead.
            if (assemblyBytes == null)
                return Assembly.LoadFrom(AssemblyTargetPath);
            return Assembly.Load(assemblyBytes);
        }

        protected virtual void SaveAssembly(byte[] exeBytes, byte[] pdbBytes)
        {
            if (!Directory.Exists(AssemblyPath))
                Directory.CreateDirectory(AssemblyPath);

            File.WriteAllBytes(AssemblyTargetPath, exeBytes);
            // The symbols go next to the assembly under the same name, e.g. C:\out\App.exe gives
            // C:\out\App.pdb.
            File.WriteAllBytes(Path.ChangeExtension(AssemblyTargetPath, "pdb"), pdbBytes);
        }

        /// <summary>
        /// Returns the assembly output kind to use
        /// </summary>
        /// <returns></returns>
        protected virtual OutputKind GetOutputKind()
        {
            // Matching is exact and case-sensitive; anything else, including null or "library",
            // builds a DLL.
            switch (this.assemblyTarget)
            {
                case "winexe":
                    return OutputKind.WindowsApplication;
                case "exe":
                    return OutputKind.ConsoleApplication;
                case "module":
                    return OutputKind.NetModule;
                default:
                    return OutputKind.DynamicallyLinkedLibrary;
            }
        }

       
        /// <summary>
        /// Resolves the a set of references into Metareferences. Used to convert assembly name references into
        /// compiler references
        /// </summary>
        /// <returns></returns>
        protected virtual IList<MetadataReference> ResolveReferences()
        { 
            var mscorLibreferences = new List<MetadataReference>();

            // Each entry is a path to an assembly file, not an assembly name; a missing file makes
            // CreateFromFile throw.
            foreach (var reference in References)
            {
                PortableExecutableReference metaReference = MetadataReference.CreateFromFile(reference);
                mscorLibreferences.Add(metaReference);
            }
            return mscorLibreferences;
        }

      
        /// <summary>
        /// Only drops references, so the bytes and the compilation can be collected; an assembly
        /// already loaded stays in the application domain, since .NET Framework can't unload it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                assemblyBytes = null;
                this.assembly = null;
                this.Compilation = null;
            }
        }

        private Stream CreateWin32Resources(Compilation compilation, string win32ManifestContents)
        {
            // Without manifest contents no Win32 resource stream is passed, and Emit uses its
            // defaults.
            if (win32ManifestContents == null)
                return null;

            using (Stream manifestStream = win32ManifestContents.CreateStreamFromString())
            {
                // The arguments ask for a version resource and include the given manifest, with no
                // icon.
                return compilation.CreateDefaultWin32Resources(true, false, manifestStream, null);
            }
        }

    }
}

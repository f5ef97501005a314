/*
 * Compiles a set of source files with Roslyn into an assembly held in memory or written to disk,
 * and loads that assembly on demand. Compile first resets state and then calls CreateCompilation,
 * which sets up the source resolver, clears the embedded resources and hands off to
 * CreateFilesCompilation. That method resolves references, parses each file and registers resource
 * files. Compile then emits only if no error diagnostics were found. Derived classes supply the
 * language through the abstract parse, options and compilation methods. Whether the emitted bytes
 * are kept in memory or saved to AssemblyTargetPath decides how the Assembly getter later loads
 * them.
 */
namespace Veldevik.FormDesigner.Wpf.Roslyn
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using Microsoft.CodeAnalysis;
    using Microsoft.CodeAnalysis.Emit;

    /// <summary>
    /// Carries either compiler diagnostics with a success flag or an exception raised while
    /// compiling, and each constructor fills one of these two cases.
    /// </summary>
    public struct CompileResult
    {
        public System.Collections.Immutable.ImmutableArray<Microsoft.CodeAnalysis.Diagnostic> Diagnostics;
        public Exception Exception;
        public bool Success;

        public CompileResult(bool success, System.Collections.Immutable.ImmutableArray<Diagnostic> diagnostics)
        {
            Success = success;
            Diagnostics = diagnostics;
            Exception = null;
        }

        public CompileResult(Exception exception)
        {
            // The exception case has no diagnostics, so this array is default and its IsDefault is
            // true. Callers need to check that before enumerating it.
            Diagnostics = default(System.Collections.Immutable.ImmutableArray<Diagnostic>);
            Success = false;
            Exception = exception;
        }
    }

    public abstract class RoslynScriptProvider : IDisposable
    {
        /// <summary>
        /// Manifest resources passed to Emit. The list is filled by AddManifestResource and cleared
        /// at the start of each compilation, so resources from an earlier Compile do not carry
        /// over.
        /// </summary>
        private IList<ResourceDescription> embeddedResources = new List<ResourceDescription>();
        /// <summary>
        /// Holds the emitted image only when the assembly is kept in memory. It is null after an
        /// on-disk compile, and LoadAssemblyFromCache uses that to choose between loading bytes and
        /// loading the file.
        /// </summary>
        private byte[] assemblyBytes;
        private SourceFileResolver sourceResolver;
        private Assembly assembly;

        /// <summary>
        /// Set only after a successful emit. While it is false the Assembly getter loads nothing.
        /// </summary>
        private bool compiled;
        /// <summary>
        /// Target kind string read by GetOutputKind, such as "exe" or "winexe".
        /// </summary>
        private string assemblyTarget;

        public Compilation Compilation
        {
            get;
            private set;
        }

        public string AssemblyFileName
        {
            get;
            set;
        }

        public string AssemblyPath
        {
            get;
            set;
        }

        public string AssemblyTargetPath
        {
            get
            {
                // For example, AssemblyPath "out" and AssemblyFileName "Form1.dll" give
                // "out\Form1.dll". Compile sets both parts.
                return Path.Combine(AssemblyPath, AssemblyFileName);
            }
        }

        public IList<ResourceDescription> EmbeddedResources
        {
            get
            {
                return embeddedResources;
            }
        }

        public string FrameworkPath
        {
            get;
            set;
        }

        public IList<string> References
        {
            get;
            set;
        }

        /// <summary>
        /// Loaded lazily, and only after a successful emit. The first read fixes the instance until
        /// the next Compile or Dispose.
        /// </summary>
        public Assembly Assembly
        {
            get
            {
                if (assembly == null && compiled)
                {
                    assembly = LoadAssemblyFromCache();
                }

                return assembly;
            }
        }

        protected SourceFileResolver SourceResolver
        {
            get
            {
                return sourceResolver;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Resets state first so a failed compile leaves compiled false and the Assembly getter
        /// returns null. Any exception, including missing
        /// reference files, is returned in the result instead of being thrown.
        /// </summary>
        public CompileResult Compile(
            string assemblyPath,
            string assemblyFileName,
            string assemblyTarget,
            bool generateOnDisk,
            IList<string> references,
            string[] fileNames,
            string[] resourceFiles)
        {
            assemblyBytes = null;
            this.assemblyTarget = assemblyTarget;
            AssemblyPath = assemblyPath;
            AssemblyFileName = assemblyFileName;
            References = references;
            compiled = false;
            assembly = null;

            try
            {
                // Compilation is stored before the error check so callers can inspect it even when
                // the result reports failure.
                Compilation compilation = CreateCompilation(fileNames, resourceFiles);
                Compilation = compilation;
                var diagnostics = compilation.GetDiagnostics();
                // Emit is skipped when any error is already reported, while warnings alone let it
                // go ahead.
                if (diagnostics.Any(x => x.Severity == DiagnosticSeverity.Error))
                {
                    return new CompileResult(false, diagnostics); 
                }

                using (var outputStream = new MemoryStream())
                {
                    // Resource streams are opened here, when Emit calls their providers, so the
                    // resource files must still exist at this point.
                    EmitResult emitResult = compilation.Emit(outputStream, manifestResources: embeddedResources);
                    if (emitResult.Success)
                    {
                        compiled = true;

                        if (generateOnDisk)
                        {
                            // The on-disk path leaves assemblyBytes null, so the assembly is later
                            // loaded from AssemblyTargetPath.
                            SaveAssembly(outputStream.ToArray());
                        }
                        else
                        {
                            assemblyBytes = outputStream.ToArray();
                        }
                    }

                    // On a failed emit, compiled stays false and nothing is stored or written.
                    return new CompileResult(emitResult.Success, emitResult.Diagnostics);
                }
            }
            catch (Exception ex)
            {
                return new CompileResult(ex);
            }
        }

        protected void AddResource(string path, string resourceFile)
        {
            if (string.IsNullOrEmpty(resourceFile))
            {
                return;
            }

            // Resource files are found relative to AssemblyPath, not the source directory, and are
            // named by file name alone. For example, "img\logo.png" under "out" is read from
            // "out\img\logo.png" and embedded as "logo.png". A missing file is skipped without any
            // diagnostic.
            string fileName = Path.Combine(path, resourceFile);
            FileInfo info = new FileInfo(fileName);
            if (info.Exists)
            {
                AddManifestResource(fileName, Path.GetFileName(resourceFile));
            }
        }

        protected void AddManifestResource(string fileName, string resName)
        {
            // The file is not opened here. The lambda defers opening until the stream is requested
            // during emit, and the true argument makes the resource public.
            Func<Stream> streamProvider = () => File.OpenRead(fileName);

            ResourceDescription resourceDescription = new ResourceDescription(resName, streamProvider, true);
            embeddedResources.Add(resourceDescription);
        }

        protected Compilation CreateCompilation(string[] fileNames, string[] resourceFiles)
        {
            // The resolver's base directory is the folder of the first source file, and it is null
            // when no files are given.
            string mainFileName = fileNames.Length > 0 ? fileNames[0] : string.Empty;
            string path = !string.IsNullOrEmpty(mainFileName) ? Path.GetDirectoryName(mainFileName) : null;
            sourceResolver = new SourceFileResolver(new List<string>(), path);
            
            embeddedResources.Clear(); 

            return CreateFilesCompilation(fileNames, resourceFiles);
        }

        protected Compilation CreateFilesCompilation(string[] fileNames, string[] resourceFiles)
        {
            IList<MetadataReference> metadataReferences = ResolveReferences();

            List<SyntaxTree> trees = new List<SyntaxTree>();

            foreach (string fileName in fileNames)
            {
                ParseCode(trees, LoadScript(fileName), fileName);
            }

            foreach (string resourceFile in resourceFiles)
            {
                AddResource(AssemblyPath, resourceFile);
            }

            return CreateCompilation(trees, metadataReferences);
        }

        protected abstract ParseOptions GetParserOptions();

        protected abstract Compilation CreateCompilation(IList<SyntaxTree> trees, IList<MetadataReference> references);

        protected abstract void ParseCode(IList<SyntaxTree> trees, string code, string codePath);

        protected abstract CompilationOptions GetCompilationOptions();

        /// <summary>
        /// A null, empty or missing file name yields empty text, which is still parsed into an
        /// empty tree instead of being reported.
        /// </summary>
        protected virtual string LoadScript(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName) && new FileInfo(fileName).Exists)
            {
                return File.ReadAllText(fileName);
            }

            return string.Empty;
        }

        protected virtual Assembly LoadAssemblyFromCache()
        {
            if (assemblyBytes == null)
            {
                return Assembly.LoadFrom(AssemblyTargetPath);
            }
            else
            {
                return Assembly.Load(assemblyBytes);
            }
        }

        protected virtual void SaveAssembly(byte[] exeBytes)
        {
            if (!Directory.Exists(AssemblyPath))
            {
                Directory.CreateDirectory(AssemblyPath);
            }

            File.WriteAllBytes(AssemblyTargetPath, exeBytes);
        }

        protected virtual OutputKind GetOutputKind()
        {
            // Any other value, including null and "library", produces a DLL.
            switch (assemblyTarget)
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

        protected virtual IList<MetadataReference> ResolveReferences()
        {
            var metadataReferences = new List<MetadataReference>();

            // Each entry is a file path to an assembly. References comes straight from the
            // argument passed to Compile.
            foreach (string reference in this.References)
            {
                var PE = MetadataReference.CreateFromFile(
                    reference,
                    MetadataReferenceProperties.Assembly);
                metadataReferences.Add(PE);
            }

            return metadataReferences;
        }

        /// <summary>
        /// Only drops references to the image, the loaded assembly and the compilation. Clearing
        /// the field does not unload an assembly that is already loaded.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                assemblyBytes = null;
                assembly = null;
                Compilation = null;
            }
        }
    }
}

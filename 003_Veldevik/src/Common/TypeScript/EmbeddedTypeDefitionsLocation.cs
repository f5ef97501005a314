namespace Veldevik.Common.TypeScript;

using System.Collections.Generic;
using System.Linq;
using System.Reflection;

/// <summary>
/// Represents a location of embedded files
/// with TypeScript type definitions (d.ts files).
/// </summary>
public class EmbeddedTypeDefitionsLocation
{
    /// <summary>
    /// Initializes a new instance of the
    /// <see cref="EmbeddedTypeDefitionsLocation"/> class.
    /// </summary>
    public EmbeddedTypeDefitionsLocation(AssemblyName assemblyName, IEnumerable<string> fileNames)
    {
        // Stored as given, without validation.
        AssemblyName = assemblyName;
        // ToArray copies the sequence, so later changes to the caller's collection do not show
        // here. A null fileNames throws ArgumentNullException.
        FileNames = fileNames.ToArray();
    }

    /// <summary>
    /// Gets an <see cref="AssemblyName"/> that contains methods used to
    /// retrieve embedded type definition files.
    /// </summary>
    public AssemblyName AssemblyName { get; private set; }

    /// <summary>
    /// Gets a retrieve paths for embedded type definition files.
    /// </summary>
    public IReadOnlyCollection<string> FileNames { get; private set; }
}

/*
 * Pairs an assembly name with the names of the type definition files that belong to it; both are
 * fixed at construction.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Veldevik.Common.TypeScript {
    /// <summary>
    /// Specifies typedef locations for a specific package references.
    /// </summary>
    public class EmbeddedTypeDefitionsLocation
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EmbeddedTypeDefitionsLocation"/> class
        /// with specified assemblu name and file names.
        /// </summary>
        /// <param name="assemblyName">Assembly name.</param>
        /// <param name="fileNames">File names.</param>
        public EmbeddedTypeDefitionsLocation(AssemblyName assemblyName, IEnumerable<string> fileNames)
        {
            AssemblyName = assemblyName;
            // ToArray copies the sequence, so later changes to the caller's collection are not
            // seen, and a null sequence throws ArgumentNullException.
            FileNames = fileNames.ToArray();
        }

        /// <summary>
        /// Gets assemly name.
        /// </summary>
        public AssemblyName AssemblyName { get; private set; }

        /// <summary>
        /// Gets file names.
        /// </summary>
        public IReadOnlyCollection<string> FileNames { get; private set; }
    }
}

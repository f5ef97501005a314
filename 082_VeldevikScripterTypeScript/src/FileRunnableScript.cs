/*
 * Runnable script made of compiled files, kept in the given order.
 */
using System.Collections.Generic;
using System.Linq;

namespace Veldevik.Scripter.TypeScript
{
    public class FileRunnableScript:RunnableScript
    {
        public FileRunnableScript(IEnumerable<CompiledFile> files)
        {
            // ToArray takes a snapshot, so later changes to the passed sequence do not reach
            // Files.
            this.Files = files.ToArray();
        }

        public IReadOnlyCollection<CompiledFile> Files { get; private set; }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace Veldevik.FormDesigner.Python.Classes
{
    /// <summary>
    /// Text diff over the DiffMatchPatch package, giving this assembly's <see cref="Diff" /> items.
    /// </summary>
    internal class diff_match_patch
    {
        private readonly DiffMatchPatch.diff_match_patch engine = new DiffMatchPatch.diff_match_patch();

        /// <summary>
        /// Finds the differences between two texts.
        /// </summary>
        public List<Diff> diff_main(string text1, string text2)
        {
            return engine.diff_main(text1, text2).Select(ToDiff).ToList();
        }

        /// <summary>
        /// Reduces the number of edits by eliminating semantically trivial equalities; changes the list in place.
        /// </summary>
        public void diff_cleanupSemantic(List<Diff> diffs)
        {
            var engineDiffs = diffs.Select(x => new DiffMatchPatch.Diff(
                (DiffMatchPatch.Operation)Enum.Parse(typeof(DiffMatchPatch.Operation), x.operation.ToString()), x.text)).ToList();
            engine.diff_cleanupSemantic(engineDiffs);
            diffs.Clear();
            diffs.AddRange(engineDiffs.Select(ToDiff));
        }

        private static Diff ToDiff(DiffMatchPatch.Diff diff)
        {
            return new Diff((Operation)Enum.Parse(typeof(Operation), diff.operation.ToString()), diff.text);
        }
    }
}

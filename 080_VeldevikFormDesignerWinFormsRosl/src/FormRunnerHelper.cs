/*
 * Turns a designer .resx file into a binary .resources file and joins compiler messages into one
 * text for display; FormRunner calls both while compiling.
 */
namespace Veldevik.FormDesigner.WinForms.Roslyn
{
    using System.Collections.Specialized;
    using System.Resources;
    using System.Text;

    /// <summary>
    /// Helper class for the FormRunner. Designed for internal use only.
    /// </summary>
    internal static class FormRunnerHelper
    {
        public static string CompileFormResources(string resxFileName, string resourceName)
        {
            // The name is relative, so the file is written to the current directory; "MyApp.Form1"
            // gives "MyApp.Form1.resources".
            string outputFileName = resourceName + ".resources";

            using (ResXResourceReader reader = new ResXResourceReader(resxFileName))
            using (ResourceWriter writer = new ResourceWriter(outputFileName))
            {
                foreach (System.Collections.DictionaryEntry resource in reader)
                {
                    writer.AddResource((string)resource.Key, resource.Value);
                }

                // Generate writes all added entries; disposing the writer afterwards closes the
                // file.
                writer.Generate();
            }

            return outputFileName;
        }

        public static string GetStringCollectionText(StringCollection sc)
        {
            var sb = new StringBuilder();
            foreach (string s in sc)
            {
                // Puts each message on its own line, with a trailing line break after the last.
                sb.AppendLine(s);
            }

            return sb.ToString();
        }
    }
}

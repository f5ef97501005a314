/*
 * Reads and writes ProjectData as JSON with DataContractJsonSerializer. LoadProject returns null
 * instead of throwing when no file exists, and SaveProject screens out an empty name before
 * delegating to Keep, which does the writing and discards every exception. Settings are used only
 * when writing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;

namespace Veldevik.Common.TypeScript {
    /// <summary>
    /// Allows save and load project to a file.
    /// </summary>
    public static class ProjectSerializer
    {
        /// <summary>
        /// Loads a project from file.
        /// </summary>
        /// <param name="projectFileName">File name of the project.</param>
        /// <returns></returns>
        public static ProjectData LoadProject(string projectFileName)
        {
            // A null or empty name, or a path that does not exist, yields null, so callers must
            // check the result.
            if (string.IsNullOrEmpty(projectFileName) || !File.Exists(projectFileName))
                return null;

            var serializer = new DataContractJsonSerializer(typeof(ProjectData));
            using (var stream = File.OpenRead(projectFileName))
            {
                // Malformed JSON or a read error is not caught here and propagates to the caller.
                return (ProjectData)serializer.ReadObject(stream);
            }
        }

        /// <summary>
        /// Gets serialization settings.
        /// </summary>
        public static readonly DataContractJsonSerializerSettings Settings = new DataContractJsonSerializerSettings()
        {
            UseSimpleDictionaryFormat = true
        };

        /// <summary>
        /// Saves project to a file.
        /// </summary>
        /// <param name="projectFileName">File name.</param>
        /// <param name="project">Project to save.</param>
        public static void SaveProject(string projectFileName, ProjectData project)
        {
            // Keep performs no such check itself.
            if (string.IsNullOrEmpty(projectFileName))
                return;

            Keep(projectFileName, project);
        }

        /// <summary>
        /// Saves a project to a file forcefully, and silences exceptions.
        /// </summary>
        public static void Keep(string projectFileName, ProjectData project)
        {
            // Errors from opening, serializing or writing are caught and dropped, so the method
            // returns normally whether or not the file was written.
            try
            {
                // The JSON is built in memory and written to a temporary file, which replaces any
                // existing file only once it has been written completely.
                using (var stream = new MemoryStream())
                {
                    var oldCulture = Thread.CurrentThread.CurrentCulture;
                    // The thread culture is switched to invariant for the duration of
                    // serialization and restored in the finally block even if writing throws.
                    Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                    try
                    {
                        using (var writer = JsonReaderWriterFactory.CreateJsonWriter(
                            stream,
                            Encoding.UTF8,
                            true, // Close stream.
                            /*indent*/ true,
                            "  ")) // Indent chars.
                        {
                            var serializer = new DataContractJsonSerializer(typeof(ProjectData), Settings);
                            serializer.WriteObject(writer, project);
                            writer.Flush();
                        }
                        var tempFileName = projectFileName + ".tmp";
                        File.WriteAllBytes(tempFileName, stream.ToArray());
                        if (File.Exists(projectFileName))
                            File.Replace(tempFileName, projectFileName, null);
                        else
                            File.Move(tempFileName, projectFileName);
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        Thread.CurrentThread.CurrentCulture = oldCulture;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}

namespace Veldevik.Common.TypeScript;

using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;

/// <summary>
/// Provides methods for save and load <see cref="ProjectData"/>.
/// </summary>
public static class ProjectSerializer
{
    /// <summary>
    /// Json serializer settings.
    /// </summary>
    public static readonly DataContractJsonSerializerSettings Settings = new()
    {
        UseSimpleDictionaryFormat = true, // 1 line for one key/value in serialization to json, not 3.
    };

    /// <summary>
    /// Loads the project data from the specified file in json format.
    /// </summary>
    /// <param name="projectFileName">The file name of project file.
    /// No exception raised if project file is absent. null if no file or
    /// error occur while reading project.</param>
    /// <returns><see cref="ProjectData"/> or <see langword="null"/> if no file
    /// or error occurs.</returns>
    public static ProjectData? LoadProject(string projectFileName)
    {
        // A null or empty name, or a file that does not exist, returns null without touching the
        // disk. A file that exists but cannot be read is not caught here.
        if (string.IsNullOrEmpty(projectFileName) || !File.Exists(projectFileName))
        {
            return null;
        }
        var serializer = new DataContractJsonSerializer(typeof(ProjectData));
        using var fs = File.OpenRead(projectFileName);
        return (ProjectData?)serializer.ReadObject(fs);
    }

    /// <summary>
    /// Saves the project data to the specified file in json format.
    /// </summary>
    /// <param name="projectFileName">The file name to save.</param>
    /// <param name="project">The project data.</param>
    public static void SaveProject(string projectFileName, ProjectData project)
    {
        // A null or empty name skips saving without any signal to the caller.
        if (string.IsNullOrEmpty(projectFileName))
        {
            return;
        }
        Keep(projectFileName, project);
    }

    /// <summary>
    /// Keeps the project data to the specified file in json format.
    /// </summary>
    /// <param name="projectFileName">The file name to save.</param>
    /// <param name="project">The project data.</param>
    public static void Keep(string projectFileName, ProjectData project)
    {
        // Every exception, including failing to open the file, is swallowed, so the caller cannot
        // tell whether the save happened.
        try
        {
#pragma warning disable CA2000 // Dispose objects before losing scope. No, it do dispose.
            // The JSON is built in memory and written to a temporary file, which replaces an
            // existing file only once it has been written completely.
            using var fs = new MemoryStream();
#pragma warning restore CA2000 // Dispose objects before losing scope

            var oldCulture = Thread.CurrentThread.CurrentCulture;
            // The JSON is written under the invariant culture. The caller's culture is put back in
            // the finally block, even when writing throws.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
#pragma warning disable CA2000 // Dispose objects before losing scope. No, it do dispose.
                // With ownsStream set to true, disposing the writer also closes fs. The outer
                // using then disposes an already closed stream.
                using var writer = JsonReaderWriterFactory.CreateJsonWriter(
                    fs,
                    Encoding.UTF8,
                    ownsStream: true,
                    indent: true,
                    indentChars: "  ");
#pragma warning restore CA2000 // Dispose objects before losing scope

                var serializer = new DataContractJsonSerializer(typeof(ProjectData), Settings);
                serializer.WriteObject(writer, project);
                // Flush pushes the buffered JSON to the memory stream before it is copied out, and
                // before the writer and the stream are disposed.
                writer.Flush();

                var tempFileName = projectFileName + ".tmp";
                File.WriteAllBytes(tempFileName, fs.ToArray());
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
        catch (Exception)
        {
        }
    }
}

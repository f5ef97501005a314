/*
 * Unpacks a zip archive stream into a folder once, treating a marker file that is written only
 * after every entry has been extracted as proof that an earlier run finished. Deploy checks for
 * the marker, wipes and recreates the folder, extracts the archive, then writes the marker, and
 * IsDeployed checks the same marker. During extraction each output file stream is wrapped in a
 * stream that counts the bytes written. The running total is turned into a fraction of the
 * archive's uncompressed size and passed to the caller's progress object.
 */
using System;
using System.IO;
using System.Linq;
using System.IO.Compression;

#nullable enable

namespace Veldevik.Lsp.Servers.Bundles.Common
{
    internal static class BundleDeploymentService
    {
        /// <summary>
        /// The target folder counts as deployed only when a file with this name exists in it.
        /// </summary>
        private const string TransactionCompleteFileName = "Veldevik.Lsp.Bundle.DeploymentTransactionComplete";

        public static void Deploy(Stream archiveStream, string targetDirectory, IProgress<double>? progress = null)
        {
            // When the marker exists the archive stream is never read. The marker is written last,
            // so an interrupted extraction leaves no marker and the next call starts over.
            if (!TransactionCompleteFileExists(targetDirectory))
            {
                // Clearing the folder first removes files left behind by an interrupted run before
                // extraction starts again.
                RecreateDirectory(targetDirectory);
                ZipFileWithProgress.ExtractToDirectory(archiveStream, targetDirectory, progress);
                WriteTransactionCompleteFile(targetDirectory);
            }
        }

        public static bool IsDeployed(string targetDirectory) =>
            TransactionCompleteFileExists(targetDirectory);

        private static void WriteTransactionCompleteFile(string targetDirectory) =>
            File.WriteAllText(GetTransactionCompleteFilePath(targetDirectory), "");

        private static string GetTransactionCompleteFilePath(string targetDirectory) =>
            Path.Combine(targetDirectory, TransactionCompleteFileName);

        private static void RecreateDirectory(string targetDirectory)
        {
            if (Directory.Exists(targetDirectory))
                Directory.Delete(targetDirectory, true);

            Directory.CreateDirectory(targetDirectory);
        }

        private static bool TransactionCompleteFileExists(string targetDirectory) =>
            File.Exists(GetTransactionCompleteFilePath(targetDirectory));

        private static class ZipFileWithProgress
        {
            public static void ExtractToDirectory(Stream archiveStream, string destinationDirectoryName, IProgress<double>? progress)
            {
                using var zip = new ZipArchive(archiveStream, ZipArchiveMode.Read);
                // Total uncompressed size of all entries, held as a double so the ratio on the
                // report line is a fraction: with 1000 bytes in all, 250 bytes written reports
                // 0.25.
                double totalBytes = zip.Entries.Sum(e => e.Length);
                // One counter is shared by every entry's callback, so progress accumulates across
                // the whole archive rather than restarting per file.
                long currentBytes = 0;

                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    var fileName = Path.Combine(destinationDirectoryName, entry.FullName);
                    // An entry whose name ends in a path separator is a directory entry, so only
                    // the folder is created for it.
                    if (fileName.EndsWith("\\") || fileName.EndsWith("/"))
                    {
                        Directory.CreateDirectory(fileName);
                    }
                    else
                    {
                        // Parent folders are created here because an archive may list a file
                        // without, or before, its directory entry.
                        Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                        using (Stream stream = entry.Open())
                        {
                            using (var fileStream = File.OpenWrite(fileName))
                            {
                                StreamWithProgress streamWithProgress = new StreamWithProgress(fileStream, new BasicProgress<int>(i =>
                                {
                                    // Each Write adds its byte count. With a 10000-byte archive,
                                    // writes of 4096 and then 904 bytes report 0.4096 and then
                                    // 0.5.
                                    currentBytes += i;
                                    progress?.Report(currentBytes / totalBytes);
                                }));
                                stream.CopyTo(streamWithProgress);
                            }
                        }
                        // Set after the file stream is disposed, so that no later write or flush
                        // overwrites the timestamp.
                        File.SetLastWriteTime(fileName, entry.LastWriteTime.LocalDateTime);
                    }
                }

                // A final 1 is always reported, even for an archive that holds only directories or
                // empty files.
                progress?.Report(1);
            }

            /// <summary>
            /// Calls the handler synchronously on the writing thread, unlike Progress&lt;T&gt;,
            /// which posts to a captured synchronization context, so counter updates run in write
            /// order.
            /// </summary>
            private class BasicProgress<T> : IProgress<T>
            {
                private readonly Action<T> handler;

                public BasicProgress(Action<T> handler)
                {
                    this.handler = handler;
                }

                void IProgress<T>.Report(T value)
                {
                    handler.Invoke(value);
                }
            }

            /// <summary>
            /// Pass-through wrapper in which only Write adds behaviour.
            /// </summary>
            private class StreamWithProgress : Stream
            {
                private readonly Stream stream;
                private readonly IProgress<int>? writeProgress;

                public StreamWithProgress(Stream stream, IProgress<int>? writeProgress)
                {
                    this.stream = stream;
                    this.writeProgress = writeProgress;
                }

                public override bool CanRead => stream.CanRead;

                public override bool CanSeek => stream.CanSeek;

                public override bool CanWrite => stream.CanWrite;

                public override long Length => stream.Length;

                public override long Position { get => stream.Position; set => stream.Position = value; }

                public override void Flush() => stream.Flush();

                public override long Seek(long offset, SeekOrigin origin) => stream.Seek(offset, origin);

                public override void SetLength(long value) => stream.SetLength(value);

                public override int Read(byte[] buffer, int offset, int count) => stream.Read(buffer, offset, count);

                public override void Write(byte[] buffer, int offset, int count)
                {
                    stream.Write(buffer, offset, count);
                    // Reported after the inner write returns, so progress never counts bytes that
                    // have not been written.
                    writeProgress?.Report(count);
                }
            }
        }
    }
}

/*
 * Extracts a zip archive stream into a target folder once, and treats an empty marker file,
 * written only after extraction, as proof that a run finished. Deploy checks for the marker, wipes
 * and recreates the folder, extracts every entry through the nested helper, then writes the
 * marker. IsDeployed checks only for the marker and never inspects the extracted files. Each
 * output file is wrapped in a stream that reports how many bytes were written, and a closure turns
 * those counts into a ratio from 0 to 1 for the caller's progress sink.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Veldevik.Lsp.Servers.Bundles.Common
{
    internal static class BundleDeploymentService
    {
        /// <summary>
        /// Name of the empty marker file placed inside the target folder; its presence alone
        /// decides whether extraction is skipped.
        /// </summary>
        private const string TransactionCompleteFileName =
            "Veldevik.Lsp.Bundle.DeploymentTransactionComplete";

        public static void Deploy(
            Stream archiveStream,
            string targetDirectory,
            IProgress<double> progress = null)
        {
            // The marker is written only after extraction returns, so a run that threw or was
            // interrupted leaves no marker, and the next call deletes the partial folder and
            // starts over.
            if (!TransactionCompleteFileExists(targetDirectory))
            {
                RecreateDirectory(targetDirectory);
                ZipFileWithProgress.ExtractToDirectory(
                    archiveStream, targetDirectory, progress);
                WriteTransactionCompleteFile(targetDirectory);
            }
        }

        public static bool IsDeployed(string targetDirectory)
        {
            return TransactionCompleteFileExists(targetDirectory);
        }

        private static void WriteTransactionCompleteFile(string targetDirectory)
        {
            File.WriteAllText(
                GetTransactionCompleteFilePath(targetDirectory),
                string.Empty);
        }

        private static string GetTransactionCompleteFilePath(string targetDirectory)
        {
            return Path.Combine(targetDirectory, TransactionCompleteFileName);
        }

        private static void RecreateDirectory(string targetDirectory)
        {
            if (Directory.Exists(targetDirectory))
                Directory.Delete(targetDirectory, true);

            Directory.CreateDirectory(targetDirectory);
        }

        private static bool TransactionCompleteFileExists(string targetDirectory)
        {
            return File.Exists(GetTransactionCompleteFilePath(targetDirectory));
        }

        // We use this class instead of ZipFile in order to report
        // extraction progress. We need to access the underlying ZipArchiveEntry
        // stream to track extraction progress, that's why we don't use ZipFile.
        private static class ZipFileWithProgress
        {
            /// <summary>
            /// Sums the uncompressed size of all entries first, so that every write can be reported
            /// as a fraction of the total; with entries of 300 and 100 bytes, writing the first 100
            /// bytes reports 0.25 and finishing the first file reports 0.75.
            /// </summary>
            public static void ExtractToDirectory(
                Stream archiveStream,
                string destinationDirectoryName,
                IProgress<double> progress)
            {
                using (var archive = new ZipArchive(archiveStream, ZipArchiveMode.Read))
                {
                    double totalBytes = archive.Entries.Sum(e => e.Length);
                    long currentBytes = 0;

                    foreach (var entry in archive.Entries)
                    {
                        var filePath = Path.Combine(destinationDirectoryName, entry.FullName);
                        // Entry names ending in a slash or backslash stand for folders and only
                        // create the directory; every other entry is a file, and its parent
                        // directories are created first because the archive may not list them as
                        // separate entries.
                        if (filePath.EndsWith("\\") || filePath.EndsWith("/"))
                        {
                            Directory.CreateDirectory(filePath);
                        }
                        else
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(filePath));

                            using (var sourceStream = entry.Open())
                            {
                                using (var fileStream = File.OpenWrite(filePath))
                                {
                                    var progressStream = new StreamWithProgress(
                                        fileStream,
                                        new BasicProgress<int>(i =>
                                        {
                                            // Runs once for each write on the wrapped stream and
                                            // adds the count to a running total shared across all
                                            // entries, so the ratio keeps rising over the whole
                                            // archive rather than resetting for each file.
                                            currentBytes += i;
                                            progress?.Report(currentBytes / totalBytes);
                                        }));
                                    sourceStream.CopyTo(progressStream);
                                }
                            }

                            // Set after both streams are disposed, so the final writes and the
                            // close do not overwrite the timestamp taken from the archive entry.
                            File.SetLastWriteTime(filePath, entry.LastWriteTime.LocalDateTime);
                        }
                    }

                    // Completion is always reported at the end; for an archive with no file data
                    // the callback never runs, so this is the only value the caller sees.
                    progress?.Report(1);
                }
            }

            private class BasicProgress<T> : IProgress<T>
            {
                private readonly Action<T> handler;

                public BasicProgress(Action<T> handler)
                {
                    this.handler = handler;
                }

                void IProgress<T>.Report(T value)
                {
                    handler(value);
                }
            }

            /// <summary>
            /// Pass-through stream that forwards every member to the wrapped stream and reports the
            /// byte count of each Write after it completes; reads are not counted.
            /// </summary>
            private class StreamWithProgress : Stream
            {
                private readonly IProgress<int> writeProgress;
                private readonly Stream stream;

                public StreamWithProgress(
                    Stream stream,
                    IProgress<int> writeProgress)
                {
                    this.stream = stream;
                    this.writeProgress = writeProgress;
                }

                public override bool CanRead => stream.CanRead;

                public override bool CanSeek => stream.CanSeek;

                public override bool CanWrite => stream.CanWrite;

                public override long Length => stream.Length;

                public override long Position
                {
                    get => stream.Position;
                    set => stream.Position = value;
                }

                public override void Flush()
                {
                    stream.Flush();
                }

                public override long Seek(long offset, SeekOrigin origin)
                {
                    return stream.Seek(offset, origin);
                }

                public override void SetLength(long value)
                {
                    stream.SetLength(value);
                }

                public override int Read(byte[] buffer, int offset, int count)
                {
                    return stream.Read(buffer, offset, count);
                }

                public override void Write(byte[] buffer, int offset, int count)
                {
                    stream.Write(buffer, offset, count);
                    writeProgress?.Report(count);
                }
            }
        }
    }
}

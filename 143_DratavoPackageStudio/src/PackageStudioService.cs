/*
 * Builds packages from a PackageProject and reads them back. Extract rewinds a stream and hands it
 * to Package. PackAsync and Pack check names and scripts, split every source file into encoded
 * chunks of at most 64000 input bytes, and add a generated main.cmd that holds the auto-execute
 * lines. They then write a header that describes every chunk, followed by the chunk bytes.
 * PackAsync writes each file's chunks through a background consumer into its own temporary part
 * and copies the parts out in file order, while Pack writes all chunks one after another into a
 * single temporary file; in both, chunk lengths and offsets must be set before the header is
 * built. CreatePackage adapts PackAsync to a caller that supplies the output stream through a
 * callback.
 */
using System.Buffers;
using System.Collections.Concurrent;
using System.IO.Pipelines;
using System.Text;
using Microsoft.Extensions.FileProviders;
using Dratavo.Comm.Protocol;
using Dratavo.Diagnostics;
using Dratavo.PackageStudio.Abstractions;
using Dratavo.PackageStudio.Model;
using Dratavo.PackageStudio.Utils;

namespace Dratavo.PackageStudio
{
    /// <summary>
    /// Provides utils for creating and extracting MDM packets.
    /// </summary>
    public sealed class PackageStudioService : IPackageStudioService
    {
        private const string UninstallScript = "unins.cmd";
        private const string MainScript = "main.cmd";

        /// <summary>
        /// Progress milestones in percent, reported in this order: 70 after validation, 77 after
        /// chunking (the int cast truncates 77.5), 79 and 82 around the header, then the remaining
        /// 18 spread over copying chunk data, and finally 100.
        /// </summary>
        private const int PercentageUpload = 70;
        private const double PercentageChunkingFiles = 77.5;
        private const double PercentageWritingHeaders = 7900.0 / 100;
        private const double PercentageCompressingHeaders = 82;

        /// <summary>
        /// The share of the progress bar left for copying file contents: 100 - 82 = 18.
        /// </summary>
        private const double PercentageWritingFileContents = 100 - PercentageCompressingHeaders;

        /// <summary>
        /// Size of each read from a source file. It keeps a chunk's uncompressed length below
        /// 65535, so the value fits the ushort fields it is cast into.
        /// </summary>
        private const int ReadBufferLength = 64000;
        /// <summary>
        /// Separator placed before each auto-execute line appended to main.cmd.
        /// </summary>
        private const string LineEnd = "\r\n";

        private readonly IFileProvider _sourceFileProvider;
        private readonly IProgramTrace _logger;

        /// <summary>
        /// Enables the Unicode encoding for command files.
        /// </summary>
        public bool IsUnicode { get; set; }

        /// <summary>
        /// Used only for generated command files: UTF-8 by default, UTF-16 little-endian when
        /// IsUnicode is set. GetBytes emits no byte order mark.
        /// </summary>
        private Encoding DefaultEncoding => IsUnicode == false ? Encoding.UTF8 : Encoding.Unicode;

        /// <summary>
        /// Gets or sets a value indicating whether declares if package version is increment atomically on package creation
        /// </summary>
        public bool WrapIncrementEnabled { get; set; }

        /// <summary>
        /// Extracts a package from the input stream.
        /// </summary>
        /// <param name="inputStream">The input stream to read package data from.</param>
        public Package Extract(Stream inputStream)
        {
            if (inputStream is null)
            {
                throw new ArgumentNullException(nameof(inputStream));
            }

            //Put the stream on its beginning
            if (inputStream.CanSeek)
            {
                // A non-seekable stream is passed on as is, so Package reads it from its current
                // position.
                inputStream.Seek(0, SeekOrigin.Begin);
            }

            return new Package(inputStream);
        }

        /// <summary>
        /// Creates an MDM packet of a PackageProject.
        /// </summary>
        /// <param name="project">A PackageProject with all parameters that are provided by a user.</param>
        /// <param name="outStream">Output stream for package writing.</param>
        /// <param name="sourceFileProvider">
        /// Source file provider with source path resolving.
        /// </param>
        /// <param name="progress">Progress for creating operation.</param>
        /// <param name="cancellationToken">The token that can be used to notify the operation is cancelling.</param>
        public async Task PackAsync(
            PackageProject project,
            Stream outStream,
            IFileProvider? sourceFileProvider,
            IProgress<int>? progress,
            CancellationToken cancellationToken)
        {
            if (project is null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            if (outStream is null)
            {
                throw new ArgumentNullException(nameof(outStream));
            }

            // A missing provider becomes an empty one so the composite can always be built.
            // CompositeFileProvider returns the first provider's file that exists, so files from
            // _sourceFileProvider win over the caller's.
            sourceFileProvider ??= new NullFileProvider();
            sourceFileProvider = new CompositeFileProvider(_sourceFileProvider, sourceFileProvider);

            // Progress<int> posts each report to the captured synchronization context or the
            // thread pool, so reports may arrive after this method returns.
            progress ??= new Progress<int>();

            void updateProgress(int value)
            {
                progress.Report(value);
            }

            // Both checks run before any source file is read, so a bad project fails before
            // anything is written to outStream.
            CheckFileNamesValidity(project);
            CheckAndModifyPackageScripts(project);
            updateProgress(PercentageUpload);

            // Temporary parts stay alive until the method ends, after they have been copied into
            // outStream.
            using var tempPartProvider = new TempPackagePartProvider(_logger);
            // Awaiting this also awaits every background part writer. Those writers set each
            // chunk's compressed and uncompressed lengths, and the offsets and sums below depend
            // on those values.
            var chunksTable = await CreateChunksTableAsync(project, sourceFileProvider, tempPartProvider, cancellationToken)
                .ConfigureAwait(false);

            // Chunks are flattened in the table's enumeration order, the same order used when the
            // parts are copied below.
            var chunks = chunksTable
                .SelectMany(x => x.Value)
                .ToList()
                .AsReadOnly();

            //We rely on the fact that chunks passed to 'WriteHeaderToOutput'
            //ordered in the same order they were created.
            var offset = PackageFileChunk.EmptyFileChunk;
            foreach (var chunk in chunks)
            {
                // Each chunk's offset is derived from its predecessor, starting from the empty
                // chunk. Reordering chunks after this point would break the offsets recorded in
                // the header.
                chunk.FileOffset = offset.GetNextOffset();
                offset = chunk;
            }

            updateProgress((int) PercentageChunkingFiles);

            // The project's metadata is changed in place here and then serialized into the header.
            project.Metadata.NumberOfFileChunks = chunks.Count + 1;
            project.Metadata.TotalFilesSize = chunks.Sum(chunk => chunk.UncompressedLength);

            if (WrapIncrementEnabled)
            {
                // The version is raised before the header is built, so the written metadata
                // carries the new value. Packing the same project twice raises it twice.
                project.Metadata.WrapVersion = project.Metadata.WrapVersion + 1;
            }

            try
            {
                // The header lists every chunk, so the chunk bytes that follow must be in the same
                // order.
                WriteHeaderToOutput(project, outStream, chunks, updateProgress);

                var counter = 0;
                foreach (var (key, fileChunks) in chunksTable
                             .Select(x => (x.Key, x.Value)))
                {
                    var tempPartReader = tempPartProvider.GetReader(key);
                    // Once the header is written, copying cannot be cancelled; the token is only
                    // honoured while chunks are produced.
                    await tempPartReader.AsStream().CopyToAsync(outStream, CancellationToken.None)
                        .ConfigureAwait(false);

                    counter += fileChunks.Count;
                    // Progress moves only when the running chunk total lands on a multiple of 20.
                    // Example: with 40 chunks, once the parts copied so far total 20 chunks, it
                    // reports 20 / 40 * 18 + 82 = 91.
                    if (counter % 20 == 0)
                    {
                        var progressCounter = counter / (double) chunks.Count * PercentageWritingFileContents +
                                              PercentageCompressingHeaders;
                        updateProgress((int) progressCounter);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Error occurred while creating a package", ex);
                throw;
            }
            finally
            {
                // This runs on failure too, so listeners see 100 even when the exception is
                // rethrown.
                updateProgress(100);
            }
        }

        /// <summary>
        /// Synchronous counterpart of PackAsync with no cancellation. All chunk bytes go into one
        /// temporary file in creation order and are appended after the header.
        /// </summary>
        public void Pack(PackageProject project, Stream outStream, IFileProvider? sourceFileProvider, IProgress<int>? progress)
        {
            if (project is null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            if (outStream is null)
            {
                throw new ArgumentNullException(nameof(outStream));
            }

            sourceFileProvider ??= new NullFileProvider();
            sourceFileProvider = new CompositeFileProvider(_sourceFileProvider, sourceFileProvider);

            progress ??= new Progress<int>();

            void updateProgress(int value)
            {
                progress.Report(value);
            }

            CheckFileNamesValidity(project);
            CheckAndModifyPackageScripts(project);
            updateProgress(PercentageUpload);

            //Create temporary file to avoid memory overloading
            using (var tempPartsStream = TempPackagePartProvider.CreateTempFileStream("pcg_" + Path.GetRandomFileName() + ".tmp"))
            {
                // CreateChunks sets lengths and offsets as it writes each chunk, so the list is
                // complete once it returns.
                var chunks = CreateChunks(project, sourceFileProvider, tempPartsStream);
                updateProgress((int) PercentageChunkingFiles);

                project.Metadata.NumberOfFileChunks = chunks.Count + 1;
                project.Metadata.TotalFilesSize = chunks.Sum(chunk => chunk.UncompressedLength);

                if (WrapIncrementEnabled)
                {
                    project.Metadata.WrapVersion += 1;
                }

                try
                {
                    WriteHeaderToOutput(project, outStream, chunks, updateProgress);
                    // The temporary file is left at its end after chunk writing, so it is rewound
                    // here to copy the whole of it after the header.
                    tempPartsStream.Seek(0, SeekOrigin.Begin);
                    tempPartsStream.CopyTo(outStream);
                }

                catch (Exception ex)
                {
                    _logger.LogError("Error occurred while creating a package", ex);
                    throw;
                }

                finally
                {
                    updateProgress(100);
                }
            }
        }

        /// <summary>
        /// The returned task completes with the stream once PackAsync succeeds, or faults with its
        /// exception. If packageOutputStream never invokes the callback it receives, the task never
        /// completes.
        /// </summary>
        internal Task CreatePackage(PackageProject project, PackageCreationState state,
            Action<Action<Stream>> packageOutputStream)
        {
            void reportProgressChanged(int value)
            {
                // Each report is forwarded with the correlation token. A value of 100 or more
                // marks completion, and PackAsync's finally block always sends 100.
                state.ProgressChangedCallback(new PackageCreationProgress(state.CorrelationToken, (ulong) value,
                    isCompleted: value >= 100));
            }

            var progress = new Progress<int>(reportProgressChanged);
            var tcs = new TaskCompletionSource<Stream>();

            // The lambda is async but is passed as Action<Stream>, so it runs fire-and-forget. Its
            // exceptions are caught here and moved into the task instead of escaping.
            packageOutputStream(async stream =>
            {
                try
                {
                    await PackAsync(project, stream, null, progress, state.CancellationToken).ConfigureAwait(false);
                    tcs.SetResult(stream);
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });

            return tcs.Task;
        }

        private void WriteHeaderToOutput(
            PackageProject project,
            Stream outStream,
            IReadOnlyCollection<PackageFileChunk> chunks,
            Action<int> updateProgress)
        {
            using var dratavoWriter = new DratavoStreamWriter(outStream);
            // The header data embeds every chunk's descriptor, so chunk offsets and lengths must
            // already be set.
            var (header, headerBuffer) = CreatePackageHeader(project, chunks);
            updateProgress(Convert.ToInt32(PercentageWritingHeaders));

            project.Header = header;
            // Size of the whole package as written: the header's total length plus every chunk's
            // stored length.
            project.Metadata.CompressedSize = chunks.Sum(chunk => chunk.CompressedLength) + project.Header.TotalLength;

            _logger.LogDebug("Writing package header version and length");
            // The fixed header, which carries the version and length, goes before the header data
            // so a reader learns that length before reading the data.
            header.WriteToStream(dratavoWriter);

            _logger.LogDebug("Writing package header");
            dratavoWriter.Write(headerBuffer);

            updateProgress(Convert.ToInt32(PercentageCompressingHeaders));
            _logger.LogDebug("Writing compress data to output stream");
        }

        private (PackageHeader, byte[]) CreatePackageHeader(PackageProject project,
            IReadOnlyCollection<PackageFileChunk> chunks)
        {
            var packageInfo = project.Metadata;
            var format = project.Header.TypeFlags;

            var packageHeaderBuffer = CreatePackageHeaderData(packageInfo, chunks);
            // The header data is compressed only when the project's type flags include Compressed.
            // Otherwise the null buffer makes the header record no compressed length, and the raw
            // bytes are returned.
            var compressedHeaderBuffer = format.HasFlag(PackageTypeFlags.Compressed)
                ? PackageCompressionHelper.Compress(packageHeaderBuffer)
                : default;

            var packageHeader = new PackageHeader(format);
            packageHeader.Initialize(packageHeaderBuffer.Length, compressedHeaderBuffer?.Length);

            return (packageHeader, compressedHeaderBuffer ?? packageHeaderBuffer);
        }

        private byte[] CreatePackageHeaderData(PackageMetadata packageInfo, IReadOnlyCollection<PackageFileChunk> chunks)
        {
            using var bytesStream = new MemoryStream();
            using var writer = new DratavoStreamWriter(bytesStream);
            try
            {
                var metadataString = new DratavoKeyString(packageInfo.ToDictionary()).Serialize();
                // The metadata key string comes first and the chunk descriptors follow it
                // directly.
                writer.Write(metadataString[..^1]); // Trim last ';'

                foreach (var chunk in chunks)
                {
                    // Descriptors are written in the same order as the chunk bytes.
                    chunk.WriteToStream(writer);
                }

                return bytesStream.ToArray();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// A new set is built for each pack. main.cmd starts with the installpackage command and
        /// collects the auto-execute lines. Nothing in this class appends to unins.cmd, so it stays
        /// empty and GetCommandFileChunk drops it.
        /// </summary>
        private static IDictionary<string, StringBuilder> CreateCommandFiles()
        {
            return new Dictionary<string, StringBuilder>
            {
                [MainScript] = new("installpackage"),
                [UninstallScript] = new()
            };
        }

        /// <summary>
        /// Yields successive reads of up to 64000 bytes. ReadBytes returns a new array each time,
        /// so yielded buffers can be queued without being overwritten. The last buffer may be
        /// shorter, an empty file yields nothing and so gets no chunks, and disposing the reader at
        /// the end closes the source stream.
        /// </summary>
        private static IEnumerable<byte[]> ReadBuffers(Stream stream)
        {
            using var br = new BinaryReader(stream);
            byte[] buffer;
            while ((buffer = br.ReadBytes(ReadBufferLength)).Length != 0)
            {
                yield return buffer;
            }
        }

        /// <summary>
        /// Both names are required and must differ. The comparison is ordinal and case-sensitive,
        /// so "A" and "a" pass.
        /// </summary>
        private static void CheckFileNamesValidity(PackageProject project)
        {
            if (string.IsNullOrEmpty(project.Metadata.FileName))
            {
                throw new ArgumentNullException(nameof(PackageMetadata.FileName));
            }

            if (string.IsNullOrEmpty(project.Metadata.PackageName))
            {
                throw new ArgumentNullException(nameof(PackageMetadata.PackageName));
            }

            if (project.Metadata.PackageName == project.Metadata.FileName)
            {
                throw PackageStudioException.SameNameException(project.Metadata.PackageName);
            }
        }

        private static void CheckAndModifyPackageScripts(PackageProject project)
        {
            var files = project.FileList;

            // A project with no script-flagged file is left untouched.
            if (!files.Any(file => file.Flags.IsScriptFile()))
            {
                return;
            }

            var scripts = files
                .Where(x => x.Type.IsPrePostScript())
                .ToLookup(k => k.Type);

            // Pre/post scripts are grouped by type, and a second file of any one type is rejected.
            if (scripts.Select(x => x.Count()).Any(x => x > 1))
            {
                throw new PackageStudioException("Package Studio only supports one of each script types: PreInstall, PostInstall, PreUninstall and PostUninstall.");
            }
            foreach (var file in scripts.SelectMany(x => x))
            {
                // Each pre/post script is placed at the same root path that the generated command
                // files use.
                file.Path = @"|\";
            }
        }

        /// <summary>
        /// Returns the line main.cmd should run for an auto-execute file. It returns null when the
        /// file is not auto-execute and an empty string for types other than Exe and Xml; the
        /// caller skips both.
        /// </summary>
        private static string? SetupAutoExecuteScripts(PackageFileMetadata file)
        {
            if (!file.Flags.HasFlag(PackageFileFlags.AutoExecute))
            {
                return null;
            }

            string? content;
            Func<string, string> formatString = fileName =>
            {
                // Quotes the path unless the template already does: "\"%file%\" /S" keeps its
                // quotes, while "%file% /S" becomes "\"%s\" /S". Only the first %file% is checked,
                // and a match at index 0 counts as unquoted.
                var indexOf = fileName.IndexOf("%file%", StringComparison.Ordinal);
                return indexOf > 0 && fileName[indexOf - 1] == '"'
                    ? fileName.Replace("%file%", "%s")
                    : fileName.Replace("%file%", "\"%s\"");
            };

            var customizedExecuteScript = file.InstallScript;
            switch (file.Type)
            {
                case PackageFileTypes.Exe:
                    // With no custom script, the path alone is run, quoted if it contains a space
                    // after its first character; for example, C:\My Apps\setup.exe becomes "C:\My
                    // Apps\setup.exe". Any %s already in a custom script is also replaced by the
                    // path.
                    content = (
                        string.IsNullOrEmpty(customizedExecuteScript)
                            ? file.FullPath.IndexOf(" ", StringComparison.InvariantCultureIgnoreCase) > 0
                                ? "\"%s\""
                                : "%s"
                            : formatString(customizedExecuteScript)
                    ).Replace("%s", file.FullPath);
                    break;
                case PackageFileTypes.Xml:
                    // Xml files default to an xmlconfig call. In a custom script, every %file%
                    // becomes the quoted path, without the quote check used for Exe.
                    content = string.IsNullOrEmpty(customizedExecuteScript) == true
                        ? "xmlconfig \"" + file.FullPath + "\""
                        : customizedExecuteScript.Replace("%file%", "\"" + file.FullPath + "\"");
                    break;
                default:
                    content = string.Empty;
                    break;
            }

            return content;
        }

        /// <summary>
        /// The sequence is lazy: the source stream opens only when enumeration starts, and each
        /// step reads, encodes and describes one buffer. Only a file's first chunk carries
        /// FullPath, and all of its chunks share FullPath as Id. Lengths are left for the caller to
        /// set from the encoded buffer.
        /// </summary>
        private IEnumerable<(PackageFileChunk, EncodedBuffer)> FileToChunks(PackageFileMetadata file,
            PackageTypeFlags format, IFileProvider fileProvider, CancellationToken cancellationToken)
        {
            var isFirstChunk = true;
            // SourcePath is used when set; otherwise the file's Name is resolved through the
            // provider.
            var inFileStream = fileProvider.GetFileInfo(file.SourcePath ?? file.Name).CreateReadStream();
            foreach (var buffer in ReadBuffers(inFileStream))
            {
                cancellationToken.ThrowIfCancellationRequested();
                var encodedBuffer = CreateEncodedBuffer(buffer, format);
                var chunk = CreateFileChunk(ref encodedBuffer, isFirstChunk, file);

                isFirstChunk = false;
                yield return (chunk, encodedBuffer);
            }
        }

        private static EncodedBuffer CreateEncodedBuffer(byte[] buffer, PackageTypeFlags format)
        {
            return new EncodedBuffer(buffer, format);
        }

        private static PackageFileChunk CreateFileChunk(ref EncodedBuffer buffer, bool isFirstChunk,
            PackageFileMetadata file)
        {
            return new PackageFileChunk
            {
                Id = file.FullPath,
                IsFirstChunk = isFirstChunk,
                Flags = file.Flags,
                FullPath = isFirstChunk ? file.FullPath : null
            };
        }

        /// <summary>
        /// Builds one temporary part per file, keyed by file index, with the command scripts under
        /// the last key. Files are read one after another on the calling thread, while each file's
        /// writes to its part run on a background task, so writes for several files can overlap.
        /// </summary>
        private async Task<IReadOnlyDictionary<int, IReadOnlyCollection<PackageFileChunk>>> CreateChunksTableAsync(
            PackageProject project,
            IFileProvider fileProvider,
            TempPackagePartProvider tempPartProvider,
            CancellationToken cancellationToken)
        {
            (IReadOnlyCollection<PackageFileChunk>, Task) WriterFileChunksToPartFile(
                IEnumerable<(PackageFileChunk, EncodedBuffer)> buffers,
                PipeWriter partWriter)
            {
                var fileChunks = new List<PackageFileChunk>();
                // Passes buffers from this thread, which reads and encodes them, to the writer
                // task. The writer also fills in the chunk lengths, so those are valid only after
                // its task finishes.
                var channel = new BlockingCollection<(PackageFileChunk, EncodedBuffer)>();

                var writeTask = Task.Run(async () =>
                {
                    foreach (var (chunk, buffer) in channel.GetConsumingEnumerable(cancellationToken))
                    {
                        chunk.CompressedLength = (ushort) buffer.Length;
                        chunk.UncompressedLength = (ushort) buffer.OriginalLength;
                        await partWriter.WriteAsync((ReadOnlyMemory<byte>) buffer, cancellationToken);
                    }
                }, cancellationToken);

                // The whole file is read here before the next file starts. fileChunks is complete
                // when returned and keeps read order.
                foreach (var (chunk, buffer) in buffers)
                {
                    fileChunks.Add(chunk);
                    while (!channel.TryAdd((chunk, buffer)))
                    {
                    }
                }

                // Lets the writer's loop end once it has drained the queue.
                channel.CompleteAdding();

                return (fileChunks, writeTask);
            }

            var commandFiles = CreateCommandFiles();
            var tasks = new List<Task>();

            var chunksTable = new Dictionary<int, IReadOnlyCollection<PackageFileChunk>>();

            foreach (var (i, file, pvtuples) in GetFileChunks(project, fileProvider, commandFiles, cancellationToken)
                         .Select((xs, i) => (i, xs.Item1, xs.Item2)))
            {
                // The index matches the key PackAsync later passes to GetReader when copying parts
                // out.
                var writer = tempPartProvider.GetWriter(i, file.Size);

                (var chunks, var task) = WriterFileChunksToPartFile(pvtuples, writer);
                chunksTable.Add(i, chunks);

                tasks.Add(task);
            }

            //Looks like there are no chunks that are backward dependent so it's ok to use this approach
            await Task.WhenAll(tasks);

            return chunksTable;
        }

        /// <summary>
        /// Synchronous counterpart of CreateChunksTableAsync. Chunk bytes go straight into the
        /// shared temporary file, and lengths and offsets are set immediately, in the order the
        /// bytes are written.
        /// </summary>
        private IReadOnlyCollection<PackageFileChunk> CreateChunks(
            PackageProject project,
            IFileProvider fileProvider,
            FileStream tempPartsStream)
        {
            var commandFiles = CreateCommandFiles();
            var chunks = new List<PackageFileChunk>();
            var offset = PackageFileChunk.EmptyFileChunk;
            // leaveOpen keeps the temporary file usable after this writer is disposed, so Pack can
            // rewind and copy it.
            using (var tempPartWriter = new BinaryWriter(tempPartsStream, Encoding.UTF8, leaveOpen: true))
            {
                foreach (var (chunk, buffer) in GetFileChunks(project, fileProvider, commandFiles)
                             .SelectMany(xs => xs.Item2))
                {
                    chunk.CompressedLength = (ushort)buffer.Length;
                    chunk.UncompressedLength = (ushort)buffer.OriginalLength;
                    chunk.FileOffset = offset.GetNextOffset();
                    offset = chunk;

                    tempPartWriter.Write(buffer.Bytes);
                    chunks.Add(chunk);
                }
                return chunks;
            }
        }

        /// <summary>
        /// Yields each project file with its lazy chunk sequence, then one entry holding the
        /// command script chunks. That entry comes after the loop, so main.cmd already holds a line
        /// for every auto-execute file.
        /// </summary>
        private IEnumerable<(PackageFileMetadata, IEnumerable<(PackageFileChunk, EncodedBuffer)>)> GetFileChunks(
            PackageProject project,
            IFileProvider fileProvider,
            IDictionary<string, StringBuilder> commandFiles,
            CancellationToken cancellationToken = default)
        {
            var packageFormat = project.Header.TypeFlags;
            foreach (var file in project.FileList)
            {
                // Cancellation is checked between files here, and FileToChunks checks it again for
                // each buffer.
                cancellationToken.ThrowIfCancellationRequested();

                var autoExecuteScripts = SetupAutoExecuteScripts(file);
                if (autoExecuteScripts?.Length > 0)
                {
                    commandFiles[MainScript].Append(LineEnd + autoExecuteScripts);
                }

                yield return (file, FileToChunks(file, packageFormat, fileProvider, cancellationToken));
            }

            var commandChunks = new[] { MainScript, UninstallScript }
                .Select(script => GetCommandFileChunk(script, commandFiles, packageFormat))
                .Where(chunk => chunk.Item1 is not null);

            // The command scripts are grouped under a new, empty PackageFileMetadata, so PackAsync
            // gives them a part of their own.
            yield return (new PackageFileMetadata(), commandChunks);
        }

        private (PackageFileChunk, EncodedBuffer) GetCommandFileChunk(string scriptName,
            IDictionary<string, StringBuilder> commandFiles, PackageTypeFlags format)
        {
            // Empty text returns the default tuple, which GetFileChunks filters out.
            var text = commandFiles[scriptName].ToString();
            if (string.IsNullOrEmpty(text))
            {
                return default;
            }

            // The whole script is encoded as one buffer, so each script becomes a single first
            // chunk at the root path with the ScriptFile flag.
            var buffer = CreateEncodedBuffer(DefaultEncoding.GetBytes(text), format);
            var file = new PackageFileMetadata
            {
                Path = "|\\",
                Name = scriptName,
                Flags = PackageFileFlags.ScriptFile,
            };

            var chunk = CreateFileChunk(ref buffer, true, file);
            return (chunk, buffer);
        }
    }
}

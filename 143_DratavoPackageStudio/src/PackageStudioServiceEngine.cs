/*
 * Builds a binary package from a PackageProject. Names and script entries are checked first. File
 * content is then split into chunks of up to 64,000 bytes, and each chunk is optionally compressed
 * and encoded; a generated command script for the auto-execute files is added as a last chunk.
 * CreatePackage writes a version byte, the type flags, two header lengths, the header (package
 * info plus one record per chunk, compressed under the Compressed flag) and then all chunk data in
 * offset order. _version, _mainCommandFile and _numberOfFileChunks are set early in each call and
 * read by later steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Dratavo.Comm.Protocol;
using Dratavo.PackageStudio.Model;
using Dratavo.PackageStudio.Utils;

namespace Dratavo.PackageStudio
{
    // ReSharper disable once InconsistentNaming
    public class PackageStudioServiceEngine : IPackageStudioService
    {
        /// <summary>
        /// Text of the generated main command script. ChunkFiles resets it to this first line, and
        /// SetupAutoExecuteScripts adds one line per auto-execute file.
        /// </summary>
        private string _mainCommandFile = "installpackage";
        /// <summary>
        /// Source text for the uninstall script chunk; GetUninstallCommandFileChunk adds no chunk
        /// while this is empty.
        /// </summary>
        private readonly string _uninstallCommandFile = string.Empty;
        /// <summary>
        /// Created in each CreatePackage call from the project's type flags. ToFileChunk reads its
        /// flags, so it must exist before ChunkFiles runs.
        /// </summary>
        private PackageVersion _version;
        /// <summary>
        /// Set by ChunkFiles and copied into PackageInfo.NumberOfFileChunks before the header is
        /// serialized.
        /// </summary>
        private int _numberOfFileChunks;
        private Action<int> _progressCallback;

        /// <summary>
        /// Progress milestones in percent, reported in this order: 70, 77 (77.5 cast to int), 79,
        /// 82, then 82 plus up to 18 during the content loop, then 100.
        /// </summary>
        private const double PercentageUpload = 70;
        private const double PercentageChunkingFiles = 77.5;
        private const double PercentageWritingHeaders = 79;
        private const double PercentageCompressingHeaders = 82;
        private const double PercentageWritingFileContents = 18;

        /// <summary>
        /// 64,000 bytes per read, which keeps each chunk's uncompressed length below
        /// ushort.MaxValue (65,535).
        /// </summary>
        private const int ReadBufferLength = 64*1000;
        /// <summary>
        /// Size of the array that holds uncompressed chunk data; only its first UncompressedLength
        /// bytes are written to the package.
        /// </summary>
        private const int CompressedBufferLength = ushort.MaxValue;

        /// <summary>
        /// Path given to the four renamed install and uninstall scripts and to the generated
        /// command script chunks.
        /// </summary>
        private const string ScriptRoot = @"|\";
        private const string PreInstallScript = @"prei.cmd";
        private const string MainScript = @"main.cmd";
        private const string PostInstallScript = @"posti.cmd";
        private const string PreUninstallScript = @"preu.cmd";
        private const string UninstallScript = @"unins.cmd";
        private const string PostUninstallScript = @"postu.cmd";

        /// <summary>
        /// Separates lines in the generated command script.
        /// </summary>
        private const string LineEnd = "\r\n";




        /// <summary>
        ///     Gets or sets the IsUnicode flag, this is to notify Package Studio Engine whether the scripts, taken
        ///     from the project are to be encoded using Unicode or not. Unicode encoding is generally needed if this service is
        ///     being used within a Multi-Lingual deployment
        /// </summary>
        public bool IsUnicode { get; set; }

        /// <summary>
        ///     Sets the progress callback delegate.
        ///     The callback will supply an integer value which will represent the percentage completion
        ///     starting at 0 until it reaches 100 upon completion
        /// </summary>
        /// <param name="progressCallback">
        ///     The call back action: Takes an integer argument
        ///     returns void: The method is purely called internally
        /// </param>
        public void SetProgressCallback(Action<int> progressCallback)
        {
            // Replaces any earlier callback; null turns reporting off, since
            // UpdateConversionProgress checks for null.
            _progressCallback = progressCallback;
        }

        /// <summary>
        ///     Creates the package from the project data supplied.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <returns>the project data serialized as a byte array</returns>
        public byte[] CreatePackage(PackageProject project)
        {
            // Runs before any state changes and throws on missing or identical package names.
            CheckFileNamesValidity(project);

            // Renames script files in place and may throw on duplicate script types.
            project = CheckPackageScripts(project);

            // Only the flags are taken from the project; the header lengths are filled in below
            // once the header is built.
            _version = new PackageVersion(project.PackageInfo.PackageVersion.TypeFlags);

            UpdateConversionProgress((int) PercentageUpload);

            // Also builds the main command script and sets _numberOfFileChunks.
            var fileChunks = ChunkFiles(project);

            UpdateConversionProgress((int) PercentageChunkingFiles);

            // Receives the header, which is copied out and possibly compressed before it is
            // written after the fixed prefix in packageStream.
            var buffer = new MemoryStream();
            // Stream for storing the binary stream of data
            using (var packageStream = new MemoryStream())
            {
                // uses a binary writer wrapper to the packageStream
                using (var binaryPackageData = new DratavoStreamWriter(packageStream))
                {
                    //bring the file data into the buffer
                    using (var headerData = new DratavoStreamWriter(buffer))
                    {
                        // These three writes change the caller's PackageInfo, so the serialized
                        // header carries the chunk count, the summed uncompressed size of every
                        // chunk including the command script, and the incremented WrapVersion.
                        project.PackageInfo.NumberOfFileChunks = _numberOfFileChunks;
                        project.PackageInfo.TotalFileSize = (uint) fileChunks.Sum(chunk => chunk.UncompressedLength);
                        project.PackageInfo.WrapVersion += 1;

                        var packageInfo = new DratavoKeyString(project.PackageInfo.ToDictionary()).Serialize();
                        // The last character of the serialized key string is dropped before
                        // writing.
                        headerData.Write(packageInfo.Substring(0, packageInfo.Length - 1));

                        // One header record per chunk, in offset order. Continuation chunks carry
                        // the path "*\" from ToFileChunk and get no flags field.
                        foreach (var fileChunk in fileChunks)
                        {
                            headerData.Write(fileChunk.FileOffset);
                            headerData.Write(fileChunk.CompressedLength);
                            headerData.Write(fileChunk.UncompressedLength);
                            headerData.Write(fileChunk.FullPath);

                            if (fileChunk.IsFirstChunk)
                            {
                                headerData.Write((ushort) fileChunk.Flags);
                            }
                        }

                        UpdateConversionProgress((int) PercentageWritingHeaders);

                        // The header length is the writer's current position in buffer, that is,
                        // the number of bytes written so far.
                        _version.UncompressedHeaderLength = (uint) headerData.BaseStream.Position;
                        byte[] compressedHeader = null;

                        // When compressing, the whole header is compressed as one block. Otherwise
                        // both lengths are equal, so the version check sees the same value twice.
                        if (_version.TypeFlags.HasFlag(PackageTypeFlags.Compressed))
                        {
                            var byteArray = new byte[headerData.BaseStream.Position];
                            Array.Copy(buffer.ToArray(), byteArray, byteArray.Length);

                            compressedHeader = PackageCompressionHelper.Compress(byteArray, 6);
                            _version.CompressedHeaderLength = (uint) compressedHeader.Length;
                        }
                        else
                        {
                            _version.CompressedHeaderLength = _version.UncompressedHeaderLength;
                        }

                        // Fixed prefix: version byte, flags byte, then the two header lengths.
                        binaryPackageData.Write(_version.Version);
                        binaryPackageData.Write((byte) _version.TypeFlags);

                        // Version 1 writes the lengths as ushort and version 2 as int. For
                        // example, a 1,200-byte header uses the ushort form and a 70,000-byte
                        // header the int form.
                        if (_version.Version == 1)
                        {
                            binaryPackageData.Write((ushort) _version.UncompressedHeaderLength);
                            binaryPackageData.Write((ushort) _version.CompressedHeaderLength);
                        }
                        else
                        {
                            binaryPackageData.Write((int) _version.UncompressedHeaderLength);
                            binaryPackageData.Write((int) _version.CompressedHeaderLength);
                        }

                        // Copies exactly the header bytes out of buffer, for the uncompressed
                        // case.
                        var uncompressedHeader = new byte[_version.UncompressedHeaderLength];
                        Array.Copy(buffer.ToArray(), uncompressedHeader, _version.UncompressedHeaderLength);
                        // Writes the compressed header if one was produced, otherwise the raw
                        // header; the prefix lengths already describe whichever one is written.
                        binaryPackageData.Write(_version.TypeFlags.HasFlag(PackageTypeFlags.Compressed) && compressedHeader != null
                                                    ? compressedHeader
                                                    : uncompressedHeader);

                        UpdateConversionProgress((int) PercentageCompressingHeaders);

                        // Chunk data follows the header back to back. Each chunk's FileOffset, a
                        // running sum of stored lengths, is therefore its position after the
                        // header.
                        for (var i = 0; i < fileChunks.Count; i++)
                        {
                            // The stored length is the compressed size when compressing, otherwise
                            // the raw size. In the raw case ToFileChunk made both equal, so the
                            // padding in the Data array is not written.
                            var contentLength = _version.TypeFlags.HasFlag(PackageTypeFlags.Compressed)
                                                    ? fileChunks[i].CompressedLength
                                                    : fileChunks[i].UncompressedLength;

                            var fileContents = new byte[contentLength];
                            Array.Copy(fileChunks[i].Data, fileContents, contentLength);
                            binaryPackageData.Write(fileContents);

                            // Reports progress every 20 chunks, starting with chunk 0. For
                            // example, i = 20 of 40 chunks gives 20/40*18 + 82 = 91.
                            if (i%20 == 0)
                            {
                                var progress = (double) i/fileChunks.Count*PercentageWritingFileContents + PercentageCompressingHeaders;
                                UpdateConversionProgress((int) progress);
                            }
                        }

                        UpdateConversionProgress(100);
                        // Returned before the using blocks dispose the streams; ToArray yields the
                        // whole package.
                        return packageStream.ToArray();
                    }
                }
            }
        }

        private void UpdateConversionProgress(int conversionProgress)
        {
            if (_progressCallback != null)
                _progressCallback(conversionProgress);
        }

        /// <summary>
        /// Both names must be non-empty and must differ. The comparison is case-sensitive because
        /// string.Equals is ordinal by default.
        /// </summary>
        private void CheckFileNamesValidity(PackageProject project)
        {
            if (string.IsNullOrEmpty(project.PackageInfo.PackageFileName))
                throw new ArgumentNullException(@"PackageFileName");

            if (string.IsNullOrEmpty(project.PackageInfo.PackageName))
                throw new ArgumentNullException(@"PackageName");

            if (project.PackageInfo.PackageName.Equals(project.PackageInfo.PackageFileName))
                throw PackageStudioException.SameNameException(project.PackageInfo.PackageName);
        }

        /// <summary>
        /// Acts only when at least one file is flagged as a script file. In that case each of the
        /// four script types may appear at most once, and each such file is renamed to its fixed
        /// script name and moved to ScriptRoot.
        /// </summary>
        public PackageProject CheckPackageScripts(PackageProject project)
        {
            // Takes a snapshot as an array. The file objects themselves are changed in place, and
            // the array is written back to FileList.
            var files = project.FileList.ToArray();

            var isScriptFile = project.FileList.Any(@file => @file.Flags.HasFlag(PackageFileFlags.ScriptFile));

            if (!isScriptFile)
                return project;

            if (files.Count(@file => @file.Type.Equals(PackageFileTypes.PreInstallScript)) > 1)
                throw new PackageStudioException("Package Studio only supports one of each script types: PreInstall, PostInstall, PreUninstall and PostUninstall.");

            if (files.Count(@file => @file.Type.Equals(PackageFileTypes.PostInstallScript)) > 1)
                throw new PackageStudioException("Package Studio only supports one of each script types: PreInstall, PostInstall, PreUninstall and PostUninstall.");

            if (files.Count(@file => @file.Type.Equals(PackageFileTypes.PreUninstallScript)) > 1)
                throw new PackageStudioException("Package Studio only supports one of each script types: PreInstall, PostInstall, PreUninstall and PostUninstall.");

            if (files.Count(@file => @file.Type.Equals(PackageFileTypes.PostUninstallScript)) > 1)
                throw new PackageStudioException("Package Studio only supports one of each script types: PreInstall, PostInstall, PreUninstall and PostUninstall.");

            foreach (var file in files)
            {
                switch (file.Type)
                {
                    case PackageFileTypes.PreInstallScript:
                        file.FileName = PreInstallScript;
                        break;
                    case PackageFileTypes.PostInstallScript:
                        file.FileName = PostInstallScript;
                        break;
                    case PackageFileTypes.PreUninstallScript:
                        file.FileName = PreUninstallScript;
                        break;
                    case PackageFileTypes.PostUninstallScript:
                        file.FileName = PostUninstallScript;
                        break;
                    default:
                        // Non-script types keep their name and path; continue skips the Path
                        // assignment below.
                        continue;
                }

                file.Path = ScriptRoot;
            }
            project.FileList = files;

            return project;
        }

        /// <summary>
        /// Builds the chunk list in package order: project files in FileList order, then the main
        /// command script, then the uninstall script if there is one.
        /// </summary>
        private List<PackageFileChunk> ChunkFiles(PackageProject project)
        {
            var fileChunks = new List<PackageFileChunk>();

            // Resets the script so that repeated CreatePackage calls on one instance do not keep
            // earlier lines.
            _mainCommandFile = "installpackage";

            // Running byte offset of the next chunk within the content area, advanced by each
            // chunk's stored length.
            var offset = 0;

            foreach (var file in project.FileList)
            {
                // Script lines are added before chunking, so the main command chunk built after
                // the loop contains them.
                if (file.Flags.HasFlag(PackageFileFlags.AutoExecute))
                    SetupAutoExecuteScripts(file);

                // The lambda starts from the offset at this iteration and writes the new total
                // back into offset. If the supplier never invokes the callback, offset stays
                // unchanged.
                var chunkOffest = offset;
                file.FileContentsSupplier(stream =>
                                              {
                                                  offset = AddFileChunks(stream, file, fileChunks, chunkOffest);
                                              });
            }

            _numberOfFileChunks = fileChunks.Count + 2;

            var mainCommandFileChunk = GetMainCommandFileChunk(offset);
            fileChunks.Add(mainCommandFileChunk);
            // Advances past the main script so that the uninstall chunk, if created, follows it.
            offset += mainCommandFileChunk.CompressedLength;

            var uninstallCommandFileChunk = GetUninstallCommandFileChunk(offset);
            if (uninstallCommandFileChunk != null)
                fileChunks.Add(uninstallCommandFileChunk);

            return fileChunks;
        }

        /// <summary>
        /// Reads the stream in pieces of up to 64,000 bytes, adds one chunk per piece and returns
        /// the offset after the last one. For example, a 150,000-byte file yields chunks of 64,000,
        /// 64,000 and 22,000 bytes. The stream must report Length, and it is disposed together with
        /// the reader.
        /// </summary>
        private int AddFileChunks(
            Stream stream, PackageFileMetadata file, ICollection<PackageFileChunk> fileChunks, int offset)
        {
            using (var binaryReader = new BinaryReader(stream))
            {
                var isFirstChunk = true;
                // isFirstChunk forces one pass, so an empty file still gets one zero-length chunk
                // that carries its path and flags.
                while (isFirstChunk || binaryReader.BaseStream.Length != binaryReader.BaseStream.Position)
                {
                    var chunkBuffer = binaryReader.ReadBytes(ReadBufferLength);
                    // Stops if a later read returns no bytes even though Position has not reached
                    // Length.
                    if (chunkBuffer.Length == 0
                        && !isFirstChunk)
                        break;

                    fileChunks.Add(ToFileChunk(chunkBuffer, offset, isFirstChunk, file));
                    // Offsets advance by the stored (possibly compressed) length, which matches
                    // the bytes CreatePackage writes for each chunk.
                    offset += fileChunks.Last().CompressedLength;
                    isFirstChunk = false;
                }
            }

            return offset;
        }

        // When a single file's uncompressed data is larger than @ushort, it will
        // be broken down into multiple file chunks. The header info will be only
        // stored in the first file chunk.
        private PackageFileChunk ToFileChunk(byte[] buffer, int offset, bool isFirstChunk, PackageFileMetadata file)
        {
            // When compressing, this array is replaced by the compressor's output. Otherwise it
            // holds a copy of the buffer, which fits because each file read returns at most 64,000
            // bytes.
            var dataBytes = new byte[CompressedBufferLength];
            int dataLength;

            if (_version.TypeFlags.HasFlag(PackageTypeFlags.Compressed))
            {
                dataBytes = PackageCompressionHelper.Compress(buffer, 9);
                dataLength = dataBytes.Length;
            }
            else
            {
                Array.Copy(buffer, dataBytes, buffer.Length);
                dataLength = buffer.Length;
            }

            // Encoding runs after the length is taken, so CompressedLength is the length before
            // encoding; CreatePackage copies that many bytes from Data.
            if (_version.TypeFlags.HasFlag(PackageTypeFlags.Encoded))
                dataBytes = PackageEncodingHelper.Encode(dataBytes, false);

            // Only a file's first chunk keeps the real path. Later chunks use "*\" and, in
            // CreatePackage, get no flags field.
            return new PackageFileChunk
                   {
                       CompressedLength = (ushort) dataLength,
                       UncompressedLength = (ushort) buffer.Length,
                       FileOffset = (uint) offset,
                       Data = dataBytes,
                       IsFirstChunk = isFirstChunk,
                       Flags = file.Flags,
                       FullPath = !isFirstChunk ? @"*\" : file.FullPath
                   };
        }

        /// <summary>
        /// Encodes the script text as UTF-16 (Encoding.Unicode) when IsUnicode is set, otherwise as
        /// UTF-8. It is stored as one first chunk named MainScript under ScriptRoot, with the
        /// ScriptFile flag.
        /// </summary>
        private PackageFileChunk GetMainCommandFileChunk(int offset)
        {
            var buffer = IsUnicode
                             ? Encoding.Unicode.GetBytes(_mainCommandFile)
                             : Encoding.UTF8.GetBytes(_mainCommandFile);
            return ToFileChunk(buffer,
                               offset,
                               true,
                               new PackageFileMetadata
                               {
                                   Path = ScriptRoot,
                                   FileName = MainScript,
                                   Flags = PackageFileFlags.ScriptFile
                               });
        }

        /// <summary>
        /// Works like the main script but for the uninstall text. It returns null when the text or
        /// its bytes are empty, and ChunkFiles then adds nothing.
        /// </summary>
        private PackageFileChunk GetUninstallCommandFileChunk(int offset)
        {
            if (string.IsNullOrEmpty(_uninstallCommandFile))
                return null;

            var buffer = IsUnicode
                             ? Encoding.Unicode.GetBytes(_uninstallCommandFile)
                             : Encoding.UTF8.GetBytes(_uninstallCommandFile);

            if (buffer.Length == 0)
                return null;

            return ToFileChunk(buffer,
                               offset,
                               true,
                               new PackageFileMetadata
                               {
                                   Path = ScriptRoot,
                                   FileName = UninstallScript,
                                   Flags = PackageFileFlags.ScriptFile
                               });
        }

        /// <summary>
        /// Adds one command line for each Exe or Xml file, each preceded by CRLF so that
        /// "installpackage" stays alone on the first line; other types add nothing. In a template,
        /// %file% stands for the file's full path.
        /// </summary>
        private void SetupAutoExecuteScripts(PackageFileMetadata file)
        {
            string installScript;

            switch (file.Type)
            {
                case PackageFileTypes.Exe:
                    _mainCommandFile += LineEnd;
                    installScript = file.InstallScript;
                    if (installScript.Equals(string.Empty))
                    {
                        // With no template, the path alone is the command, quoted when it contains
                        // a space after its first character.
                        installScript = file.FullPath.IndexOf(@" ", StringComparison.InvariantCultureIgnoreCase) > 0
                                            ? "\"%s\""
                                            : "%s";
                    }
                    else
                    {
                        // Avoids doubled quotes: if %file% already follows a quote it becomes a
                        // bare %s, otherwise quotes are added. For example, the template run
                        // %file% /q with path app\x.exe becomes run "app\x.exe" /q.
                        var index = installScript.IndexOf(@"%file%", StringComparison.Ordinal);
                        installScript = index > 0 && installScript[index - 1] == '"'
                                            ? installScript.Replace(@"%file%", @"%s")
                                            : installScript.Replace(@"%file%", @"""%s""");
                    }
                    // Every %s is replaced, including any written directly in the template.
                    installScript = installScript.Replace(@"%s", file.FullPath);

                    _mainCommandFile += installScript;
                    break;
                case PackageFileTypes.Xml:
                    _mainCommandFile += LineEnd;
                    installScript = file.InstallScript;
                    // The default is xmlconfig with the quoted full path. Otherwise %file% is
                    // replaced with the quoted path, without checking for surrounding quotes.
                    installScript = installScript.Equals(string.Empty)
                                        ? "xmlconfig \"" + file.FullPath + "\""
                                        : installScript.Replace(@"%file%", "\"" + file.FullPath + "\"");
                    _mainCommandFile += installScript;
                    break;
            }
        }
    }
}

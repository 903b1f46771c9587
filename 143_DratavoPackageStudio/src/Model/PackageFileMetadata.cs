/*
 * Describes one file of a package project: its type, source and target paths, flags, size and a
 * callback that supplies its contents. When built from an IFileInfo it takes the name and length,
 * and it rejects null, missing or directory entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.Extensions.FileProviders;
using Dratavo.PackageStudio.Utils;
#pragma warning disable CA1027

namespace Dratavo.PackageStudio.Model;

public sealed class PackageFileMetadata
{
    public PackageFileMetadata()
    {
    }

    public PackageFileMetadata(IFileInfo fileInfo)
    {
        if (fileInfo is null)
        {
            throw new ArgumentNullException(nameof(fileInfo));
        }

        if (fileInfo.Exists is false)
        {
            throw new FileNotFoundException(nameof(fileInfo));
        }

        if (fileInfo.IsDirectory)
        {
            throw new NotSupportedException(nameof(fileInfo));
        }

        FileName = fileInfo.Name;
        Size = fileInfo.Length;
    }

    public PackageFileTypes Type { get; set; }

    public string SourcePath { get; set; }

    public string Path { get; set; }

    public string FileName
    {
        // Pre- and post-script types get their name from the type plus the extension of the set
        // name or of SourcePath. For example, a set name of "a.ps1" keeps ".ps1".
        get => Type.IsPrePostScript() ? $"{Type.GetScriptName()}{System.IO.Path.GetExtension(_name ?? SourcePath)}" : _name;
        set => _name = value;
    }

    public string InstallScript { get; set; } = string.Empty;

    /// <summary>
    /// Supplies the file's contents: it is called with an action that reads the content stream.
    /// </summary>
    public Action<Action<Stream>> FileContentsSupplier { get; set; }

    public PackageFileFlags Flags { get; set; }

    public long Size { get; set; }

    public string FullPath
    {
        get
        {
            var path = Path;

            // An empty Path puts the file under ScriptRoot, and a Path ending in a slash is joined
            // directly. Otherwise the first slash found in Path is reused, or '/' when there is
            // none: "bin\x" gives "bin\x\a.dll" and "bin" gives "bin/a.dll".
            return string.IsNullOrWhiteSpace(path)
                ? PackageFileChunk.ScriptRoot + FileName
                : path[^1].IsSlash()
                        ? Path + FileName
                        : Path + (path.OfType<char?>().FirstOrDefault(c => c.HasValue && c.Value.IsSlash()) ?? '/') + FileName;
        }
    }

    private string _name;
}

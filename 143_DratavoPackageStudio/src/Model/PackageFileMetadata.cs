using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.Extensions.FileProviders;
using Dratavo.PackageStudio.Utils;
#pragma warning disable CA1027

namespace Dratavo.PackageStudio.Model;

[Flags]
public enum PackageFileTypes
{
    Unknown = 0x00,
    AllContent = Artifact,

    PreInstallScript = 0x40000000,
    PostInstallScript = 0x20000000,

    PreInstallArtifacts = 0x04,
    InstallArtifacts = 0x02,
    PostInstallArtifacts = 0x08,

    Artifact = PreInstallArtifacts | InstallArtifacts | PostInstallArtifacts
}

public static partial class PackageFileTypeExtensions
{
    public static PackageFileTypes GetFileType(this IEnumerable<PackageFileTypes> validFileTypes, string filePath)
    {
        var fileType = Path.GetFileNameWithoutExtension(filePath) switch
        {
            PackageFileScripts.PreInstall => PackageFileTypes.PreInstallScript,
            PackageFileScripts.PostInstall => PackageFileTypes.PostInstallScript,
            _ => PackageFileTypes.Unknown
        };

        return fileType switch
        {
            PackageFileTypes.PreInstallScript => PackageFileTypes.PreInstallArtifacts.GetFileType(validFileTypes),
            PackageFileTypes.PostInstallScript => PackageFileTypes.PostInstallArtifacts.GetFileType(validFileTypes),
            PackageFileTypes.Unknown => PackageFileTypes.InstallArtifacts.GetFileType(validFileTypes),
            _ => throw new ArgumentOutOfRangeException(nameof(fileType)),
        };
    }
}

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

        Name = fileInfo.Name;
        Size = (uint)fileInfo.Length;
    }

    public PackageFileTypes Type { get; set; }

    public string SourcePath { get; set; }

    public string Path { get; set; }

    public string Name
    {
        get => Type.IsPrePostScript() ? $"{Type.GetScriptName()}{System.IO.Path.GetExtension(_name ?? SourcePath)}" : _name;
        set => _name = value;
    }

    public string InstallScript { get; set; }

    public PackageFileFlags Flags { get; set; }

    public long Size { get; set; }

    public string FullPath
    {
        get
        {
            var path = Path;

            return string.IsNullOrWhiteSpace(path)
                ? PackageFileChunk.ScriptRoot + Name
                : System.IO.Path
                    .EndsInDirectorySeparator(path)
                        ? System.IO.Path.Join(Path, Name)
                        : System.IO.Path.Join(Path, (path.OfType<char?>().FirstOrDefault(c => c.HasValue && c.Value.IsSlash()) ?? '/').ToString(), Name);
        }
    }

    private string _name;
}

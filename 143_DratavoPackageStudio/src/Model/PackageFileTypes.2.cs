using System;
using System.Collections.Generic;
using System.IO;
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

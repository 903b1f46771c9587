using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Dratavo.Comm.Protocol;

namespace Dratavo.PackageStudio.Model;

/// <summary>
///     Represents a dictionary containing metadata about a package.
/// </summary>
public sealed class PackageMetadata
{
    /// <summary>
    ///     The package name field.
    /// </summary>
    private const string PackageNameKey = "packname";

    /// <summary>
    ///     The wrap version field.
    /// </summary>
    private const string WrapVersionKey = "wrapver";

    /// <summary>
    ///     The build version field.
    /// </summary>
    private const string BuildVersionKey = "buildver";

    /// <summary>
    ///     The number of package files field.
    /// </summary>
    private const string PackageFileNumberKey = "numpacks";

    /// <summary>
    ///     The version field.
    /// </summary>
    private const string VersionKey = "verstr";

    /// <summary>
    ///     The comment field.
    /// </summary>
    private const string CommentKey = "comment";

    /// <summary>
    ///     The processor field.
    /// </summary>
    private const string ProcessorKey = "processor";

    /// <summary>
    ///     The platform field.
    /// </summary>
    private const string PlatformKey = "platform";

    /// <summary>
    ///     The OS version field.
    /// </summary>
    private const string OSVersionKey = "osver";

    /// <summary>
    ///     The OEM field.
    /// </summary>
    private const string OEMKey = "oem";

    /// <summary>
    ///     The persistent method field.
    /// </summary>
    private const string PersistMethodKey = "method";

    /// <summary>
    ///     The vendor name field.
    /// </summary>
    private const string VendorNameKey = "vendorname";

    /// <summary>
    ///     The type field.
    /// </summary>
    private const string TypeKey = "type";

    /// <summary>
    ///     The prompt field.
    /// </summary>
    private const string PromptKey = "prompt";

    /// <summary>
    ///     The prompt message field.
    /// </summary>
    private const string PromptMessageKey = "promptmsg";

    /// <summary>
    ///     The prompt message timeout field.
    /// </summary>
    private const string PromptMessageTimeoutKey = "prompttimeout";

    /// <summary>
    ///     The processor type field.
    /// </summary>
    private const string ProcessorTypeKey = "processortype";

    /// <summary>
    ///     The platform type field.
    /// </summary>
    private const string PlatformTypeKey = "platformtype";

    /// <summary>
    ///     The package file size field.
    /// </summary>
    private const string FileSizeKey = "filesize";

    /// <summary>
    ///     The extra size field.
    /// </summary>
    private const string ExtraSizeKey = "extrasize";

    /// <summary>
    ///     Initializes a new instance of the <see cref="PackageMetadata" /> class.
    /// </summary>
    public PackageMetadata()
    {
    }

    /// <summary>
    /// Builds metadata from a decoded key string. Fields read with a throw are required, and a
    /// missing one raises KeyNotFoundException naming the key; the others default to empty or null.
    /// </summary>
    internal PackageMetadata(DratavoKeyString dict)
    {
        // verstr is required and must already be a string; a value of any other type makes the
        // cast throw.
        Version = (string?)dict[VersionKey] ?? throw new KeyNotFoundException($"Missing '{VersionKey}' field");
        PackageName = (string?)dict[PackageNameKey] ?? string.Empty;
        // numpacks may be stored as a number or a numeric string; Convert parses strings with the
        // invariant culture.
        NumberOfFileChunks = Convert.ToInt32(dict[PackageFileNumberKey] ?? throw new KeyNotFoundException($"Missing '{PackageFileNumberKey}' field"),
            CultureInfo.InvariantCulture);
        ProcessorName = (string?)dict[ProcessorKey] ?? string.Empty;
        // These optional string fields can become null here even though the properties are
        // declared non-null and default to empty.
        PlatformName = (string?)dict[PlatformKey];
        OSVersion = (string?)dict[OSVersionKey];
        OEMName = (string?)dict[OEMKey];
        // The method field is read through GetUInt32 instead of an indexer and cast.
        PersistMethod = dict.GetUInt32(PersistMethodKey);
        VendorName = (string?)dict[VendorNameKey];
        PackageType = Convert.ToUInt16(dict[TypeKey] ?? throw new KeyNotFoundException($"Missing '{TypeKey}' field"),
            CultureInfo.InvariantCulture);
        // The prompt is on only when the stored value is a boxed int equal to 1; a missing key,
        // any other number or another numeric type such as a long means false.
        ShowPromptBeforeInstallation = dict[PromptKey] is int value && (value == 1);
        PromptMessage = (string?)dict[PromptMessageKey] ?? string.Empty;
        // These conversions give no culture, so string values are parsed with the current culture.
        PromptTimeout = Convert.ToUInt32(
            dict[PromptMessageTimeoutKey] ?? throw new KeyNotFoundException($"Missing '{PromptMessageTimeoutKey}' field"));
        ProcessorType = Convert.ToUInt16(dict[ProcessorTypeKey] ?? throw new KeyNotFoundException($"Missing '{ProcessorTypeKey}' field"),
            CultureInfo.InvariantCulture);
        // platformtype is cast to the enum without a range check, so an undefined number passes
        // through as is.
        PlatformType = (PackagePlatformType)Convert.ToUInt16(dict[PlatformTypeKey] ?? throw new KeyNotFoundException($"Missing '{PlatformTypeKey}' field"));
        BuildVersion = Convert.ToUInt16(dict[BuildVersionKey] ?? throw new KeyNotFoundException($"Missing '{BuildVersionKey}' field"),
            CultureInfo.InvariantCulture);
        // wrapver is optional: Convert.ToUInt16 turns null into 0 instead of throwing.
        WrapVersion = Convert.ToUInt16(dict[WrapVersionKey], CultureInfo.InvariantCulture);
        Comment = (string?)dict[CommentKey];
        // filesize is the only field read as 64-bit, matching the long TotalFileSize written by
        // ToDictionary.
        TotalFileSize = Convert.ToInt64(dict[FileSizeKey] ?? throw new KeyNotFoundException($"Missing '{FileSizeKey}' field"));
        // PackageFileName, BuildDirectory, WrapDirectory and CompressedSize have no key and keep their
        // defaults.
        ExtraSize = Convert.ToUInt32(dict[ExtraSizeKey] ?? throw new KeyNotFoundException($"Missing '{ExtraSizeKey}' field"));
    }

    /// <summary>
    ///     Gets or sets the file name.
    /// </summary>
    /// <value>The file name.</value>
    public string PackageFileName { get; set; } = string.Empty;

    /// <summary>
    ///     Gets or sets the name of the package.
    /// </summary>
    public string PackageName { get; set; } = string.Empty;

    /// <summary>
    ///     Gets or sets the build directory for the package.
    /// </summary>
    public string BuildDirectory { get; set; } = string.Empty;

    /// <summary>
    ///     Gets or sets the directory path for the wrap location.
    /// </summary>
    public string WrapDirectory { get; set; } = string.Empty;

    /// <summary>
    ///     Gets or sets the version.
    /// </summary>
    public string Version { get; set; } = string.Empty;

    /// <summary>
    ///     Gets or sets the comment for the package.
    /// </summary>
    public string Comment { get; set; } = string.Empty;

    /// <summary>
    ///     Gets or sets the vendor name of the package.
    /// </summary>
    public string VendorName { get; set; } = string.Empty;

    /// <summary>
    ///     Gets or sets the name of the processor the package is targeting.
    /// </summary>
    public string ProcessorName { get; set; } = string.Empty;

    /// <summary>
    ///     Gets or sets the name of the platform the package is targeting.
    /// </summary>
    public string PlatformName { get; set; } = string.Empty;

    /// <summary>
    ///     Gets or sets the version of the operating system the package is targeting.
    /// </summary>
    public string OSVersion { get; set; } = string.Empty;

    /// <summary>
    ///     Gets or sets the name of the OEM that the package is targeting.
    /// </summary>
    public string OEMName { get; set; } = string.Empty;

    /// <summary>
    ///     Gets or sets the message displayed to the user when the package is installed or uninstalled.
    /// </summary>
    public string PromptMessage { get; set; } = string.Empty;

    /// <summary>
    ///     Gets or sets the type of the package.
    /// </summary>
    /// <value>The type of the package.</value>
    public ushort PackageType { get; set; }

    /// <summary>
    ///     Gets or sets the number of files to be persisted during uninstall.
    /// </summary>
    public uint PersistMethod { get; set; }

    /// <summary>
    ///     Gets or sets the wrap version.
    /// </summary>
    public uint WrapVersion { get; set; }

    /// <summary>
    ///     Gets or sets the build version.
    /// </summary>
    /// <value>The build version.</value>
    public uint BuildVersion { get; set; }

    /// <summary>
    ///     Gets the internal version.
    /// </summary>
    public Version InternalVersion => new((int)WrapVersion, (int)BuildVersion);

    /// <summary>
    ///     Gets or sets the size of the total files.
    /// </summary>
    /// <value>The size of the total files.</value>
    public long TotalFileSize { get; set; }

    /// <summary>
    ///     Gets or sets the extra size to be allocated to a package (e.g. for logging purposes).
    /// </summary>
    public uint ExtraSize { get; set; }

    /// <summary>
    ///     Gets or sets the compressed size of the package in bytes.
    /// </summary>
    public long CompressedSize { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether to prompt the user during installation.
    /// </summary>
    /// <value>
    ///     <c>true</c> if the user should be prompted during installation; otherwise, <c>false</c>.
    /// </value>
    public bool ShowPromptBeforeInstallation { get; set; }

    /// <summary>
    ///     Gets or sets the prompt timeout value.
    /// </summary>
    /// <value>The prompt timeout value.</value>
    public uint PromptTimeout { get; set; }

    /// <summary>
    ///     Gets or sets the type of the processor for the package.
    /// </summary>
    public ushort ProcessorType { get; set; }

    /// <summary>
    ///     Gets or sets the type of the platform.
    /// </summary>
    /// <remarks>
    ///     See <see cref="PackagePlatformType" />.
    /// </remarks>
    public PackagePlatformType PlatformType { get; set; }

    /// <summary>
    ///     Gets or sets the package version: the header format and its type flags (compressed, encoded).
    /// </summary>
    public PackageVersion PackageVersion { get; set; }

    /// <summary>
    ///     Gets or sets the number of file chunks in the package.
    /// </summary>
    public int NumberOfFileChunks { get; set; }

    /// <summary>
    ///     Gets the full directory path by concatenating <see cref="BuildDirectory" /> and <see cref="PackageFileName" />.</summary>
    public string FullPath =>
        BuildDirectory.EndsWith('\\') ? BuildDirectory + PackageFileName : $"{BuildDirectory}\\{PackageFileName}";

    /// <summary>Converts the package properties to a dictionary.</summary>
    /// <returns>A dictionary containing the package properties.</returns>
    public IDictionary<string, object> ToDictionary() => new Dictionary<string, object>
    {
        { PackageNameKey, PackageName },
        { PackageFileNumberKey, NumberOfFileChunks },
        { ProcessorKey, ProcessorName },
        { PlatformKey, PlatformName },
        { OSVersionKey, OSVersion },
        { OEMKey, OEMName },
        { PersistMethodKey, PersistMethod },
        { VendorNameKey, VendorName },
        { TypeKey, PackageType },
        { PromptKey, ShowPromptBeforeInstallation ? 1 : 0 },
        { PromptMessageKey, PromptMessage },
        { PromptMessageTimeoutKey, PromptTimeout },
        { ProcessorTypeKey, ProcessorType },
        { PlatformTypeKey, (ushort)PlatformType },
        { WrapVersionKey, WrapVersion },
        { BuildVersionKey, BuildVersion },
        { VersionKey, Version },
        { CommentKey, Comment },
        { FileSizeKey, TotalFileSize },
        { ExtraSizeKey, ExtraSize }
    };

    /// <summary>
    /// The reader is disposed at the end, and this may close the header stream as well.
    /// </summary>
    internal static PackageMetadata ReadFromStream(Stream headerStream)
    {
        using var reader = new DratavoStreamReader(headerStream);
        // Parses the whole key string and maps it through the constructor, so a missing required
        // key throws here.
        return new PackageMetadata(reader.ReadKeyString());
    }
}

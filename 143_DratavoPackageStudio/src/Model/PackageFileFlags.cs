/*
 * Bit flags stored with each file's first chunk. Every named value is a single bit, so values
 * combine with bitwise OR, and the extension methods test two of them with HasFlag.
 */
namespace Dratavo.PackageStudio.Model;
#pragma warning disable CA1027

public enum PackageFileFlags : short
{
    None = 0,
    ScriptFile = 0x01,
    ArtifactFile = 0x02,

    PreInstallFile = 0x04,

    PostInstallFile = 0x08,

    DecompressFile = 0x10,
     
    DecryptFile = 0x40,

    RunAsScriptFile = 0x200,
    RunNoWait = 0x400,
    IgnoreScriptFailure = 0x800,

    CaptureScriptOutput = 0x2000
}

public static class PackageFileFlagsExtensions
{
    public static bool IsScriptFile(this PackageFileFlags flags)
    {
        return flags.HasFlag(PackageFileFlags.ScriptFile);
    }

    public static bool HasCaptureScriptOutput(this PackageFileFlags flags)
    {
        return flags.HasFlag(PackageFileFlags.CaptureScriptOutput);
    }
}

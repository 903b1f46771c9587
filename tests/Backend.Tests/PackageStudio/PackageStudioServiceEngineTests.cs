using System;
using System.IO;
using System.Linq;
using System.Text;
using Dratavo.PackageStudio;
using Dratavo.PackageStudio.Model;
using Xunit;

namespace Backend.Tests.PackageStudio
{
    public class PackageStudioServiceEngineTests
    {
        // Larger than one 64000-byte read buffer, so the file spans two chunks.
        private static readonly byte[] ApkBytes = Enumerable.Range(0, 70_000).Select(i => (byte)(i % 251)).ToArray();
        private const string PreInstall = "writeprivateprofstring Dorriro serveraddresses 127.0.0.1";

        private static PackageFileMetadata File(string name, string path, PackageFileFlags flags, PackageFileTypes type, byte[] content) => new()
        {
            FileName = name,
            Path = path,
            Flags = flags,
            Type = type,
            FileContentsSupplier = read =>
            {
                using var ms = new MemoryStream(content);
                read(ms);
            }
        };

        private static PackageProject Project(PackageTypeFlags flags, params PackageFileMetadata[] files) => new()
        {
            PackageInfo = new PackageMetadata
            {
                PackageVersion = new PackageVersion(flags),
                PackageName = "DorriRo",
                PackageFileName = "DorriRo.pcg",
                Version = "1.0",
                WrapVersion = 1,
                PlatformName = "Android",
                PlatformType = PackagePlatformType.Android
            },
            FileList = files
        };

        [Theory]
        [InlineData(PackageTypeFlags.Compressed | PackageTypeFlags.Encoded)]
        [InlineData(PackageTypeFlags.Compressed)]
        [InlineData(PackageTypeFlags.Encoded)]
        [InlineData(PackageTypeFlags.None)]
        public void CreatePackage_WritesFilesFlagsAndHeaderThatReadBack(PackageTypeFlags flags)
        {
            var bytes = new PackageStudioServiceEngine().CreatePackage(Project(flags,
                File("agent.apk", @"%sdcard%\", PackageFileFlags.ForceCopy, PackageFileTypes.Apk, ApkBytes),
                File("preinstall.cmd", @"%sdcard%\", PackageFileFlags.ScriptFile, PackageFileTypes.PreInstallScript, Encoding.UTF8.GetBytes(PreInstall))));

            using var package = new Package(new MemoryStream(bytes));

            Assert.Equal(flags, package.Header.TypeFlags);
            Assert.Equal("DorriRo", package.Metadata.PackageName);
            Assert.Equal("1.0", package.Metadata.Version);
            Assert.Equal(2u, package.Metadata.WrapVersion);
            Assert.Equal("Android", package.Metadata.PlatformName);
            Assert.Equal(PackagePlatformType.Android, package.Metadata.PlatformType);
            Assert.Equal(ApkBytes.Length + PreInstall.Length + "installpackage".Length, package.Metadata.TotalFileSize);

            var parts = package.Parts.ToArray();
            Assert.Equal(2, parts.Length);
            Assert.Equal(("agent.apk", @"%sdcard%\", PackageFileFlags.ForceCopy, PackageFileTypes.Apk, (long)ApkBytes.Length),
                (parts[0].Name, parts[0].Path, parts[0].Flags, parts[0].Type, parts[0].Length));
            Assert.Equal(ApkBytes, ReadAll(parts[0]));
            Assert.Equal(("prei.cmd", PackageFileFlags.ScriptFile, PackageFileTypes.PreInstallScript),
                (parts[1].Name, parts[1].Flags, parts[1].Type));
            Assert.Equal(PreInstall, Encoding.UTF8.GetString(ReadAll(parts[1])));
        }

        [Fact]
        public void CreatePackage_RefusesSameNamesAndRepeatedScripts()
        {
            var engine = new PackageStudioServiceEngine();
            var sameNames = Project(PackageTypeFlags.Compressed);
            sameNames.PackageInfo.PackageFileName = sameNames.PackageInfo.PackageName;
            Assert.Throws<PackageStudioException>(() => engine.CreatePackage(sameNames));

            var script = Encoding.UTF8.GetBytes(PreInstall);
            Assert.Throws<PackageStudioException>(() => engine.CreatePackage(Project(PackageTypeFlags.Compressed,
                File("a.cmd", @"\temp\", PackageFileFlags.ScriptFile, PackageFileTypes.PreInstallScript, script),
                File("b.cmd", @"\temp\", PackageFileFlags.ScriptFile, PackageFileTypes.PreInstallScript, script))));
        }

        [Fact]
        public void CreatePackage_WithAHeaderOver64000Bytes_WritesEveryFile()
        {
            var files = Enumerable.Range(0, 3000)
                .Select(i => File($"file{i:D4}.txt", @"%sdcard%\files\", PackageFileFlags.ForceCopy, PackageFileTypes.Other, Encoding.UTF8.GetBytes(i.ToString())))
                .ToArray();

            using var package = new Package(new MemoryStream(new PackageStudioServiceEngine().CreatePackage(Project(PackageTypeFlags.Compressed, files))));

            var parts = package.Parts.ToArray();
            Assert.Equal(3000, parts.Length);
            Assert.Equal("file2999.txt", parts[2999].Name);
            Assert.Equal("2999", Encoding.UTF8.GetString(ReadAll(parts[2999])));
        }

        [Theory]
        [InlineData(PackageTypeFlags.Compressed | PackageTypeFlags.Encoded)]
        [InlineData(PackageTypeFlags.None)]
        public void CreatePackage_KeepsAnEmptyFile(PackageTypeFlags flags)
        {
            var bytes = new PackageStudioServiceEngine().CreatePackage(Project(flags,
                File("empty.txt", @"%sdcard%\", PackageFileFlags.ForceCopy, PackageFileTypes.Other, Array.Empty<byte>()),
                File("agent.apk", @"%sdcard%\", PackageFileFlags.ForceCopy, PackageFileTypes.Apk, ApkBytes)));

            using var package = new Package(new MemoryStream(bytes));

            var parts = package.Parts.ToArray();
            Assert.Equal(new[] { ("empty.txt", 0L), ("agent.apk", (long)ApkBytes.Length) }, parts.Select(p => (p.Name, p.Length)));
            Assert.Empty(ReadAll(parts[0]));
            Assert.Equal(ApkBytes, ReadAll(parts[1]));
        }

        [Fact]
        public void CreatePackage_Twice_WritesEachAutoExecuteCommandOnce()
        {
            var engine = new PackageStudioServiceEngine();
            PackageProject WithSetup() => Project(PackageTypeFlags.Compressed,
                File("setup.exe", @"\temp\", PackageFileFlags.AutoExecute, PackageFileTypes.Exe, new byte[] { 1, 2, 3 }));

            using var first = new Package(new MemoryStream(engine.CreatePackage(WithSetup())));
            using var second = new Package(new MemoryStream(engine.CreatePackage(WithSetup())));

            // The main script is "installpackage" and one line running setup.exe.
            Assert.Equal(3 + ("installpackage\r\n" + @"\temp\setup.exe").Length, first.Metadata.TotalFileSize);
            Assert.Equal(first.Metadata.TotalFileSize, second.Metadata.TotalFileSize);
        }

        private static byte[] ReadAll(PackagePart part)
        {
            using var stream = part.GetReadStream();
            using var result = new MemoryStream();
            stream.CopyTo(result);
            return result.ToArray();
        }
    }
}

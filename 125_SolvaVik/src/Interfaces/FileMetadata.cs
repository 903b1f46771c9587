/*
 * Describes one file that IFileService has picked or cached.
 */
using System.IO;

namespace SolvaVik.Interfaces;

public record FileMetadata(string Path, string Name, long Size, string Hash, string TempPath);

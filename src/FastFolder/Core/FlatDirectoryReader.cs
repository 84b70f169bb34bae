using System.IO;
using System.IO.Enumeration;

namespace FastFolder.Core;

internal readonly record struct RawEntry(string Name, long Length, FileAttributes Attributes, DateTime Modified)
{
    public bool IsDirectory => (Attributes & FileAttributes.Directory) != 0;
    public bool IsReparsePoint => (Attributes & FileAttributes.ReparsePoint) != 0;
}

internal sealed class FlatEnumerator : FileSystemEnumerator<RawEntry>
{
    public FlatEnumerator(string directory)
        : base(directory, DirectoryEntries.Options)
    {
    }

    /// <summary>
    /// The entry and its name span are valid only during this call, so the name is copied into a
    /// string here.
    /// </summary>
    protected override RawEntry TransformEntry(ref FileSystemEntry entry)
        => new(
            entry.FileName.ToString(),
            entry.IsDirectory ? 0 : entry.Length,
            entry.Attributes,
            entry.LastWriteTimeUtc.LocalDateTime);
}

internal static class DirectoryEntries
{
    /// <summary>
    /// Hidden and system entries are included, and an unreadable directory throws instead of
    /// being skipped, so a scan can mark it and say a number is a floor rather than a total.
    /// </summary>
    public static readonly EnumerationOptions Options = new()
    {
        RecurseSubdirectories = false,
        ReturnSpecialDirectories = false,
        AttributesToSkip = FileAttributes.None,
        IgnoreInaccessible = false,
        MatchType = MatchType.Simple,
    };
}

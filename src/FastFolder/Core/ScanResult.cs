namespace FastFolder.Core;

public sealed class ScanResult
{
    /// <summary>Root of the tree; its TotalSize is the whole scan.</summary>
    public required FolderNode Root { get; init; }
    public required string RootPath { get; init; }
    public required List<FileHit> LargestFiles { get; init; }
    public required List<ExtensionStat> Extensions { get; init; }
    public long DeniedFolders { get; init; }
    public TimeSpan Elapsed { get; init; }
    public bool Cancelled { get; init; }
    public DateTime CompletedAt { get; init; }
}

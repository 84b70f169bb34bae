using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace FastFolder.Core;

/// <summary>One directory entry as the browser uses it — cheaper than a <see cref="FolderNode"/>
/// because nothing is kept from one navigation to the next.</summary>
public sealed class BrowseEntry
{
    public required string Name { get; init; }
    public required string FullPath { get; init; }
    public bool IsDirectory { get; init; }
    public bool IsReparse { get; init; }
    public long Size { get; init; }
    public DateTime Modified { get; init; }
}

public sealed class BrowseListing
{
    public required string Path { get; init; }
    public required List<BrowseEntry> Entries { get; init; }
    public bool Denied { get; init; }
    public long FileBytes { get; init; }
    public int FileCount { get; init; }
    public int FolderCount { get; init; }
}

/// <summary>
/// Shallow directory reads for the file manager. One directory at a time — no recursion —
/// so the cost of opening a folder is proportional to what it holds directly, not to what is
/// underneath it.
/// </summary>
public static class FolderBrowser
{
    /// <summary>
    /// Listed off the calling thread. Returning a bare result rather than throwing on a
    /// denied directory lets the caller keep the entries that did succeed.
    /// </summary>
    public static Task<BrowseListing> ListAsync(string path, CancellationToken ct = default)
        => Task.Run(() => List(path), ct);

    public static BrowseListing List(string path)
    {
        var entries = new List<BrowseEntry>();
        long bytes = 0;
        int files = 0, folders = 0;
        bool denied = false;

        try
        {
            using var enumerator = new FlatEnumerator(path);
            while (enumerator.MoveNext())
            {
                RawEntry raw = enumerator.Current;
                string full = Path.Combine(path, raw.Name);

                if (raw.IsDirectory)
                {
                    folders++;
                    entries.Add(new BrowseEntry
                    {
                        Name = raw.Name,
                        FullPath = full,
                        IsDirectory = true,
                        IsReparse = raw.IsReparsePoint,
                        Modified = raw.Modified,
                    });
                }
                else
                {
                    files++;
                    bytes += raw.Length;
                    entries.Add(new BrowseEntry
                    {
                        Name = raw.Name,
                        FullPath = full,
                        IsDirectory = false,
                        Size = raw.Length,
                        Modified = raw.Modified,
                    });
                }
            }
        }
        // A denied folder arrives with whatever entries were read before the failure, and the
        // caller is told so rather than being shown an empty directory that looks deliberate.
        catch (UnauthorizedAccessException) { denied = true; }
        catch (IOException) { denied = true; }
        catch (Exception) { denied = true; }

        // Directories first, then by size — the order a space browser is read in. Without
        // this the entries come back in whatever order the volume stores them.
        entries.Sort(static (a, b) =>
        {
            if (a.IsDirectory != b.IsDirectory)
            {
                return a.IsDirectory ? -1 : 1;
            }

            if (a.IsDirectory)
            {
                return string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase);
            }

            int bySize = b.Size.CompareTo(a.Size);
            return bySize != 0 ? bySize : string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase);
        });

        return new BrowseListing
        {
            Path = path,
            Entries = entries,
            Denied = denied,
            FileBytes = bytes,
            FileCount = files,
            FolderCount = folders,
        };
    }

    /// <summary>Null when <paramref name="path"/> is a drive root.</summary>
    public static string? ParentOf(string path)
    {
        try
        {
            return Directory.GetParent(path)?.FullName;
        }
        catch
        {
            return null;
        }
    }
}

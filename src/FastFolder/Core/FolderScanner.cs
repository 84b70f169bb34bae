/*
 * Builds a FolderNode tree for one root by reading each directory's immediate entries and
 * recursing into subfolders, fanning out with Parallel.For near the top of the tree. Each folder's
 * own file bytes and counts are summed into cumulative totals on the way back up, and its children
 * are sorted largest first. Every file is also offered to a shared top-files collector and tallied
 * per extension. Running counters are updated with Interlocked so another thread can poll progress
 * while Scan runs. Nothing resets these accumulators, so a second Scan on the same instance adds
 * to the first one's figures.
 */
using System.Collections.Concurrent;
using System.IO;

namespace FastFolder.Core;

/// <summary>
/// Per-extension totals. Bytes and Count are plain fields rather than properties so Tally can
/// update them with Interlocked from several scanning threads.
/// </summary>
public sealed class ExtensionStat
{
    public string Extension = "";
    public long Bytes;
    public long Count;
}

public sealed class FolderScanner
{
    private const int TopFileCount = 300;

    private readonly TopFiles _topFiles = new(TopFileCount);
    private readonly ConcurrentDictionary<string, ExtensionStat> _extensions = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// At least two even on a single-core machine. It limits both how many parallel regions start
    /// and each region's degree of parallelism.
    /// </summary>
    private readonly int _maxParallel = Math.Max(2, Environment.ProcessorCount);

    private long _filesSeen;
    private long _foldersSeen;
    private long _bytesSeen;
    private long _deniedSeen;
    private string _currentPath = "";
    private int _parallelRegions;
    /// <summary>
    /// Stored on the instance so every recursive ScanDirectory call sees the token without it being
    /// passed down.
    /// </summary>
    private CancellationToken _ct;

    public long FilesSeen => Interlocked.Read(ref _filesSeen);
    public long FoldersSeen => Interlocked.Read(ref _foldersSeen);
    public long BytesSeen => Interlocked.Read(ref _bytesSeen);
    public long DeniedSeen => Interlocked.Read(ref _deniedSeen);
    public string CurrentPath => Volatile.Read(ref _currentPath);

    public ScanResult Scan(string rootPath, CancellationToken ct)
    {
        _ct = ct;
        var clock = System.Diagnostics.Stopwatch.StartNew();

        string normalized = NormalizeRoot(rootPath);
        // The root counts as a folder here because ScanChild only counts folders below it.
        Interlocked.Increment(ref _foldersSeen);

        FolderNode root = ScanDirectory(normalized, DisplayName(normalized), parent: null, depth: 0);
        clock.Stop();

        // Extensions are ordered by total bytes, largest first.
        var extensions = _extensions.Values.OrderByDescending(e => e.Bytes).ToList();

        return new ScanResult
        {
            Root = root,
            RootPath = normalized,
            LargestFiles = _topFiles.ToSortedList(),
            Extensions = extensions,
            DeniedFolders = DeniedSeen,
            Elapsed = clock.Elapsed,
            Cancelled = ct.IsCancellationRequested,
            CompletedAt = DateTime.Now,
        };
    }

    /// <summary>Drive roots need a trailing separator for full-name APIs to treat the path as a folder.</summary>
    public static string NormalizeRoot(string input)
    {
        string trimmed = input.Trim().Trim('"');
        // A bare drive letter such as "C:" becomes "C:\". Without the separator, GetFullPath would
        // resolve it against that drive's current directory.
        if (trimmed.Length == 2 && trimmed[1] == ':')
        {
            trimmed += Path.DirectorySeparatorChar;
        }

        string fullPath = Path.GetFullPath(trimmed);
        // Anything longer than a drive root like "C:\" (3 characters) loses its trailing
        // separators, so "D:\Data\" becomes "D:\Data". A drive root keeps its separator.
        if (fullPath.Length > 3)
        {
            fullPath = fullPath.TrimEnd('\\', '/');
        }

        return fullPath;
    }

    public static string DisplayName(string fullPath)
    {
        string name = Path.GetFileName(fullPath);
        // A drive root has no file name, so it is shown by its full path.
        return string.IsNullOrEmpty(name) ? fullPath : name;
    }

    private FolderNode ScanDirectory(string path, string name, FolderNode? parent, int depth)
    {
        var node = new FolderNode { Name = name, FullPath = path, Parent = parent };
        // Once cancelled, the remaining folders come back as empty nodes with zero totals, so the
        // returned tree is partial.
        if (_ct.IsCancellationRequested)
        {
            return node;
        }

        // Published for progress display. With parallel regions running, this holds whichever
        // thread wrote last.
        Volatile.Write(ref _currentPath, path);

        List<RawEntry>? subdirs = null;
        long ownSize = 0;
        long ownFiles = 0;

        try
        {
            using var entries = new FlatEnumerator(path);
            int sinceCheck = 0;
            while (entries.MoveNext())
            {
                RawEntry entry = entries.Current;

                if (entry.IsDirectory)
                {
                    (subdirs ??= []).Add(entry);
                }
                else
                {
                    ownSize += entry.Length;
                    ownFiles++;
                    _topFiles.Offer(path, entry.Name, entry.Length, entry.Modified);
                    Tally(entry.Name, entry.Length);
                }

                // The token is checked only every 1024 entries, when the low ten bits of the
                // counter are zero, which keeps the per-entry cost low in huge folders.
                if ((++sinceCheck & 1023) == 0 && _ct.IsCancellationRequested)
                {
                    break;
                }
            }
        }
        // The whole point of the tool is finding space hogs, and those folders are routinely
        // locked. A folder we cannot read counts as empty and is marked rather than guessed.
        catch (UnauthorizedAccessException) { MarkDenied(node); }
        catch (IOException) { MarkDenied(node); }
        // The volume can vanish mid-scan (disconnected drive, unmounted image); treat it as
        // that folder being unreadable rather than losing the whole tree.
        catch (Exception) when (!_ct.IsCancellationRequested) { MarkDenied(node); }

        // Slots are preallocated by index so each parallel worker writes its own element without
        // locking.
        FolderNode[] children = new FolderNode[subdirs?.Count ?? 0];

        if (subdirs is { Count: > 0 })
        {
            // Parallel only near the root and while few parallel regions are running; deeper
            // down the coordination cost exceeds the work.
            if (subdirs.Count > 1 && depth <= 6
                && Volatile.Read(ref _parallelRegions) < _maxParallel
                && !_ct.IsCancellationRequested)
            {
                // Counted so nested ScanDirectory calls fall back to the sequential loop once
                // enough regions are running. The finally keeps the count right if a worker
                // throws.
                Interlocked.Increment(ref _parallelRegions);
                try
                {
                    var options = new ParallelOptions { MaxDegreeOfParallelism = _maxParallel };
                    Parallel.For(0, subdirs.Count, options, i =>
                    {
                        children[i] = ScanChild(path, subdirs[i], node, depth + 1);
                    });
                }
                finally
                {
                    Interlocked.Decrement(ref _parallelRegions);
                }
            }
            else
            {
                for (int i = 0; i < subdirs.Count; i++)
                {
                    children[i] = ScanChild(path, subdirs[i], node, depth + 1);
                }
            }
        }

        node.OwnSize = ownSize;
        node.OwnFiles = ownFiles;

        long total = ownSize, totalFiles = ownFiles, totalFolders = 0;
        foreach (FolderNode child in children)
        {
            total += child.TotalSize;
            totalFiles += child.TotalFiles;
            // Each child adds itself plus its descendants. A folder with two leaf subfolders gets
            // 2, and one with a single subfolder holding three leaves gets 4.
            totalFolders += child.TotalFolders + 1;
        }

        node.TotalSize = total;
        node.TotalFiles = totalFiles;
        node.TotalFolders = totalFolders;

        // Sorted largest first after the totals are summed, so the index order Parallel.For filled
        // in does not show.
        Array.Sort(children, static (a, b) => b.TotalSize.CompareTo(a.TotalSize));
        node.Children = children;

        // Added only after the folder's read finishes, so the progress counters lag while a large
        // folder is being enumerated.
        Interlocked.Add(ref _filesSeen, ownFiles);
        Interlocked.Add(ref _bytesSeen, ownSize);
        return node;
    }

    private FolderNode ScanChild(string parentPath, RawEntry entry, FolderNode parent, int depth)
    {
        string childPath = Path.Combine(parentPath, entry.Name);
        Interlocked.Increment(ref _foldersSeen);

        // Reparse points get a node with zero size and no children, so their targets are not
        // counted a second time.
        if (entry.IsReparsePoint)
        {
            return new FolderNode
            {
                Name = entry.Name,
                FullPath = childPath,
                Parent = parent,
                IsReparse = true,
                Modified = entry.Modified,
            };
        }

        FolderNode node = ScanDirectory(childPath, entry.Name, parent, depth);
        // Modified comes from the parent's enumeration entry, since ScanDirectory never sets it.
        // The scan root therefore keeps the default value.
        node.Modified = entry.Modified;
        return node;
    }

    private void MarkDenied(FolderNode node)
    {
        node.Denied = true;
        Interlocked.Increment(ref _deniedSeen);
    }

    private void Tally(string fileName, long length)
    {
        string extension = Path.GetExtension(fileName);
        if (extension.Length == 0)
        {
            // Files without an extension share one bucket.
            extension = "(no extension)";
        }

        // GetOrAdd may run the factory more than once under contention, but only one stat is
        // stored. The Interlocked adds keep concurrent updates to it exact.
        ExtensionStat bucket = _extensions.GetOrAdd(extension, static key => new ExtensionStat { Extension = key });
        Interlocked.Add(ref bucket.Bytes, length);
        Interlocked.Increment(ref bucket.Count);
    }
}

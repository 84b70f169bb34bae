/*
 * Holds every bound property of the main window and moves it between the drives list, a shallow
 * folder listing and a scan result. BrowseAsync, ShowNode and ShowDrives each set CurrentNode and
 * BrowsePath together, which is what keeps one view current. ScanAsync runs FolderScanner on a
 * pool thread, updates Status from a UI timer while it runs, then builds the file and type tables
 * and shows the root through ShowNode. OpenAsync and UpAsync only choose between those three entry
 * points.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using FastFolder.Core;

namespace FastFolder.UI;

/// <summary>
/// What the main window shows: the drives, a shallow listing of a folder, or a folder of a scan
/// result. Exactly one of those is current: <see cref="CurrentNode"/> set means a scan result,
/// <see cref="BrowsePath"/> set means the browser, neither means the drives.
/// </summary>
public sealed class MainViewModel : INotifyPropertyChanged
{
    private const string FolderIcon = "\U0001F4C1";
    private const string LinkIcon = "\U0001F517";
    private const string FileIcon = "\U0001F4C4";
    private const string LinkNote = "link, not followed";

    /// <summary>
    /// Lists start empty rather than null, so bindings see empty collections before anything loads.
    /// </summary>
    private IReadOnlyList<DriveRow> _drives = [];
    private IReadOnlyList<FolderRow> _rows = [];
    private IReadOnlyList<FolderRow> _breadcrumb = [];
    private IReadOnlyList<FileRow> _largestFiles = [];
    private IReadOnlyList<ExtensionRow> _fileTypes = [];
    private string _pathText = "";
    private string _status = "";
    private int _selectedTab;
    private bool _isScanning;
    private bool _canRestartAsAdmin;
    /// <summary>
    /// Non-null only while ScanAsync runs; CancelScan reaches the running scan's token through it.
    /// </summary>
    private CancellationTokenSource? _scanCancel;

    public event PropertyChangedEventHandler? PropertyChanged;

    public IReadOnlyList<DriveRow> Drives { get => _drives; private set => Set(ref _drives, value); }
    public IReadOnlyList<FolderRow> Rows { get => _rows; private set => Set(ref _rows, value); }
    /// <summary>The scan's folders from its root down to the one viewed.</summary>
    public IReadOnlyList<FolderRow> Breadcrumb { get => _breadcrumb; private set => Set(ref _breadcrumb, value); }
    public IReadOnlyList<FileRow> LargestFiles { get => _largestFiles; private set => Set(ref _largestFiles, value); }
    public IReadOnlyList<ExtensionRow> FileTypes { get => _fileTypes; private set => Set(ref _fileTypes, value); }
    /// <summary>Follows the folder being viewed, and is what a scan scans.</summary>
    public string PathText { get => _pathText; set => Set(ref _pathText, value); }
    public string Status { get => _status; set => Set(ref _status, value); }
    /// <summary>0 drives, 1 folders, 2 largest files, 3 file types.</summary>
    public int SelectedTab { get => _selectedTab; set => Set(ref _selectedTab, value); }
    public bool IsScanning { get => _isScanning; private set => Set(ref _isScanning, value); }
    /// <summary>The last scan or listing met a folder it could not read, and rights might help.</summary>
    public bool CanRestartAsAdmin { get => _canRestartAsAdmin; private set => Set(ref _canRestartAsAdmin, value); }

    public ScanResult? Result { get; private set; }
    public FolderNode? CurrentNode { get; private set; }
    public string? BrowsePath { get; private set; }
    public bool IsOnDrives => CurrentNode is null && BrowsePath is null;
    /// <summary>Where the user is, for a restart that should resume there.</summary>
    public string? CurrentPath => CurrentNode?.FullPath ?? BrowsePath;

    /// <summary>
    /// Drives are shown only if the user is still on the drives view, so a folder opened while they
    /// loaded is not replaced.
    /// </summary>
    public async Task LoadDrivesAsync()
    {
        Drives = await DriveRow.EnumerateAsync();
        if (IsOnDrives)
        {
            ShowDrives();
        }
    }

    public void ShowDrives()
    {
        CurrentNode = null;
        BrowsePath = null;
        Rows = [];
        Breadcrumb = [];
        SelectedTab = 0;
        Status = Drives.Count + " drives";
    }

    public async Task BrowseAsync(string path)
    {
        // The listing is awaited before any state changes, so if ListAsync throws the previous
        // view stays as it was.
        BrowseListing listing = await FolderBrowser.ListAsync(path);
        CurrentNode = null;
        BrowsePath = listing.Path;
        PathText = listing.Path;
        Breadcrumb = [];
        Rows = listing.Entries.Select(entry => new FolderRow
        {
            Icon = !entry.IsDirectory ? FileIcon : entry.IsReparse ? LinkIcon : FolderIcon,
            Name = entry.Name,
            FullPath = entry.FullPath,
            Size = entry.Size,
            Modified = entry.Modified,
            IsDirectory = entry.IsDirectory,
            SizeKnown = !entry.IsDirectory,
            // The folder's total isn't known, so a share of it would mislead.
            ShowBar = false,
            Note = entry.IsReparse ? LinkNote : "",
        }).ToList();
        SelectedTab = 1;
        // The restart offer appears only when something was denied and the app is not already
        // elevated.
        CanRestartAsAdmin = listing.Denied && !App.IsElevated;
        Status = $"{Format.Count(listing.FolderCount)} folders, {Format.Count(listing.FileCount)} files, "
            + Format.Bytes(listing.FileBytes) + " in files"
            + (listing.Denied ? "   ·   the listing is incomplete: the folder could not be read in full" : "");
    }

    public async Task ScanAsync(string path)
    {
        var scanner = new FolderScanner();
        // Disposed when ScanAsync returns; _scanCancel is cleared in the finally first, so
        // CancelScan never reaches a disposed source.
        using var cancel = new CancellationTokenSource();
        _scanCancel = cancel;
        IsScanning = true;
        var clock = Stopwatch.StartNew();
        // A DispatcherTimer ticks on the UI thread, so Status is set there while the counters it
        // reads are updated by the scan on another thread.
        var progress = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
        progress.Tick += (_, _) => Status =
            $"Scanning: {Format.Count(scanner.FilesSeen)} files, {Format.Count(scanner.FoldersSeen)} folders, "
            + $"{Format.Bytes(scanner.BytesSeen)}, {Format.Count(scanner.DeniedSeen)} denied   ·   "
            + $"{Format.Ellipsize(scanner.CurrentPath)}   ·   {Format.Duration(clock.Elapsed)}";
        progress.Start();
        try
        {
            // If Scan throws, the finally still resets the scanning state, the exception goes to
            // the caller and Result keeps its previous value.
            Result = await Task.Run(() => scanner.Scan(path, cancel.Token));
        }
        finally
        {
            progress.Stop();
            _scanCancel = null;
            IsScanning = false;
        }

        // Shares of files and types are of the whole scan, not of the folder viewed: a 50 MB file
        // in a 200 MB scan shows 25.
        long total = Result.Root.TotalSize;
        LargestFiles = Result.LargestFiles.Select(hit => new FileRow
        {
            Name = hit.Name,
            Directory = hit.Directory,
            Size = hit.Length,
            Share = Percent(hit.Length, total),
            Modified = hit.Modified,
        }).ToList();
        FileTypes = Result.Extensions.Select(stat => new ExtensionRow
        {
            Extension = stat.Extension,
            Size = stat.Bytes,
            Count = stat.Count,
            Share = Percent(stat.Bytes, total),
        }).ToList();
        CanRestartAsAdmin = Result.DeniedFolders > 0 && !App.IsElevated;
        // Last, because ShowNode replaces the progress text in Status and reads Result.
        ShowNode(Result.Root);
    }

    public void CancelScan() => _scanCancel?.Cancel();

    public void ShowNode(FolderNode node)
    {
        CurrentNode = node;
        BrowsePath = null;
        PathText = node.FullPath;
        Breadcrumb = node.PathToRoot().Select(crumb => new FolderRow
        {
            Node = crumb,
            Icon = FolderIcon,
            Name = crumb.Name,
            FullPath = crumb.FullPath,
        }).ToList();

        var rows = node.Children.Select(child => new FolderRow
        {
            Node = child,
            Icon = child.IsReparse ? LinkIcon : FolderIcon,
            Name = child.Name,
            FullPath = child.FullPath,
            Size = child.TotalSize,
            Share = Percent(child.TotalSize, node.TotalSize),
            Files = child.TotalFiles,
            Folders = child.TotalFolders,
            Modified = child.Modified,
            SizeKnown = !child.IsReparse,
            Note = child.Denied ? "could not be read" : child.IsReparse ? LinkNote : "",
        }).ToList();
        // The folder's own files get one row without a Node, sized by OwnSize against the same
        // total as the subfolders.
        if (node.OwnFiles > 0)
        {
            rows.Add(new FolderRow
            {
                Icon = FileIcon,
                Name = "(files in this folder)",
                FullPath = node.FullPath,
                Size = node.OwnSize,
                Share = Percent(node.OwnSize, node.TotalSize),
                Files = node.OwnFiles,
                IsDirectory = false,
            });
        }

        // Sorting after the own-files row is added puts it in size order among the subfolders.
        Rows = rows.OrderByDescending(row => row.Size).ToList();
        SelectedTab = 1;

        // ShowNode is only given nodes of the current result, so Result is set here.
        ScanResult result = Result!;
        Status = $"{Format.Bytes(node.TotalSize)} in {Format.Count(node.TotalFiles)} files and {Format.Count(node.TotalFolders)} folders"
            + $"   ·   scanned in {Format.Duration(result.Elapsed)}   ·   {Format.Count(result.DeniedFolders)} folders could not be read"
            + (result.Cancelled ? "   ·   cancelled: the totals are partial" : "");
    }

    /// <summary>A row that <see cref="FolderRow.CanDrill"/>: a scanned folder opens its node,
    /// a browsed one is listed.</summary>
    public async Task OpenAsync(FolderRow row)
    {
        if (row.Node is not null)
        {
            ShowNode(row.Node);
        }
        else
        {
            await BrowseAsync(row.FullPath);
        }
    }

    /// <summary>Up in the scan while there is a parent node; from the scan root or the browser,
    /// the parent folder on disk; from a drive root, the drives.</summary>
    public async Task UpAsync()
    {
        // Inside the scan tree the parent node is shown without touching the disk.
        if (CurrentNode?.Parent is { } parent)
        {
            ShowNode(parent);
            return;
        }

        // On the drives view CurrentPath is null, so this also falls through to ShowDrives.
        string? above = CurrentPath is { } path ? FolderBrowser.ParentOf(path) : null;
        if (above is null)
        {
            ShowDrives();
        }
        else
        {
            await BrowseAsync(above);
        }
    }

    /// <summary>
    /// A 0 to 100 scale, unlike ScanReport's fraction: 1 of 4 gives 25. A whole of zero or less
    /// gives 0 instead of Infinity or NaN.
    /// </summary>
    private static double Percent(long part, long whole) => whole <= 0 ? 0 : part * 100.0 / whole;

    /// <summary>
    /// Raises PropertyChanged on every set, even for an unchanged value, naming the calling
    /// property.
    /// </summary>
    private void Set<T>(ref T field, T value, [CallerMemberName] string? name = null)
    {
        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}

using System.IO;
using System.Windows;
using System.Windows.Media;
using FastFolder.Core;

namespace FastFolder.UI;

/// <summary>Bar colour for a share percentage. Shares are relative to the folder being viewed.</summary>
public static class Palette
{
    public static readonly Brush Critical = Freeze("#FF6B6B");
    public static readonly Brush High = Freeze("#FFA94D");
    public static readonly Brush Normal = Freeze("#4C9AFF");
    public static readonly Brush Low = Freeze("#4E5D73");
    public static readonly Brush Good = Freeze("#3FD68C");

    /// <summary>
    /// Arms are tried top down, so each threshold is a lower bound: 30 gives High, 10 gives Normal,
    /// 9.9 gives Low. NaN and negative values fall through to Low.
    /// </summary>
    public static Brush ForShare(double percent) => percent switch
    {
        >= 50 => Critical,
        >= 25 => High,
        >= 10 => Normal,
        _ => Low,
    };

    public static Brush ForDiskUsed(double percent) => percent switch
    {
        >= 90 => Critical,
        >= 75 => High,
        _ => Good,
    };

    /// <summary>
    /// Frozen brushes are read-only and may be used from any thread, so these shared statics can
    /// serve every row.
    /// </summary>
    private static Brush Freeze(string hex)
    {
        var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        brush.Freeze();
        return brush;
    }
}

/// <summary>One row of the drill-down list. Built by the view model from the raw listing.</summary>
public sealed class FolderRow
{
    public FolderNode? Node { get; init; }

    public required string Icon { get; init; }
    public required string Name { get; init; }
    public required string FullPath { get; init; }

    public long Size { get; init; }
    public double Share { get; init; }
    public long Files { get; init; }
    public long Folders { get; init; }
    public DateTime Modified { get; init; }

    public string Note { get; init; } = "";
    public bool SizeKnown { get; init; } = true;
    public bool IsDirectory { get; init; } = true;
    public bool ShowBar { get; init; } = true;
    /// <summary>
    /// A row without a node can still be drilled if it is a directory; only a node marked as a
    /// reparse point blocks it.
    /// </summary>
    public bool CanDrill => IsDirectory && Node is not { IsReparse: true };

    public string SizeText => SizeKnown ? Format.Bytes(Size) : "not measured";
    /// <summary>
    /// Share is in percent, but the formatter is handed a fraction: 12.5 becomes 0.125.
    /// </summary>
    public string ShareText => SizeKnown && ShowBar ? Format.Percent(Share / 100.0) : "";
    public string FilesText => Files == 0 ? "-" : Format.Count(Files);
    public string FoldersText => Folders == 0 ? "-" : Format.Count(Folders);
    public string ModifiedText => Format.Date(Modified);
    public Brush BarBrush => Palette.ForShare(Share);
    public Visibility BarVisibility => ShowBar && SizeKnown ? Visibility.Visible : Visibility.Collapsed;
}

public sealed class FileRow
{
    public required string Name { get; init; }
    public required string Directory { get; init; }
    public long Size { get; init; }
    public double Share { get; init; }
    public DateTime Modified { get; init; }

    public string FullPath => Path.Combine(Directory, Name);

    public string SizeText => Format.Bytes(Size);
    public string ShareText => Format.Percent(Share / 100.0);
    public string ModifiedText => Format.Date(Modified);
    public Brush BarBrush => Palette.ForShare(Share);
}

/// <summary>How much one file type takes, across the whole scan.</summary>
public sealed class ExtensionRow
{
    public required string Extension { get; init; }
    public long Size { get; init; }
    public long Count { get; init; }
    public double Share { get; init; }

    public string SizeText => Format.Bytes(Size);
    public string CountText => Format.Count(Count);
    public string ShareText => Format.Percent(Share / 100.0);
    public Brush BarBrush => Palette.ForShare(Share);
}

public sealed class DriveRow
{
    /// <summary>A drive that did not answer within the timeout is kept in the list rather than
    /// silently dropped, because an unavailable DVD or sleeping network drive is real and
    /// can still be tried.</summary>
    public static readonly TimeSpan ProbeTimeout = TimeSpan.FromMilliseconds(1500);

    public required string Root { get; init; }
    public required string Caption { get; init; }
    public long Total { get; init; }
    public long Free { get; init; }
    public bool Responded { get; init; } = true;

    public long Used => Total - Free;
    /// <summary>
    /// A total of zero or less yields 0 rather than a division by zero. Example: 500 GB total and
    /// 100 GB free gives 80 percent used.
    /// </summary>
    public double UsedPercent => Total <= 0 ? 0 : Used * 100.0 / Total;
    public string Detail => !Responded ? "did not respond — click to try anyway"
        : Total <= 0 ? "not ready"
        : Format.Bytes(Free) + " free of " + Format.Bytes(Total);
    public string UsedText => Responded && Total > 0 ? Format.WholePercent(UsedPercent) + " used" : "";
    public Brush BarBrush => Responded ? Palette.ForDiskUsed(UsedPercent) : Palette.Low;

    /// <summary>
    /// Drive information off the UI thread, with a bound. <see cref="DriveInfo"/> blocks on
    /// the drive itself: a dead network share that never answers freezes
    /// <see cref="DriveInfo.GetDrives"/>, and a drive that stalls during a query stalls it too.
    /// WPF timers are dispatcher timers, so a freeze in a read would stop the clock as well —
    /// the progress display would sit still while a perfectly healthy scan carried on.
    /// </summary>
    public static async Task<List<DriveRow>> EnumerateAsync()
    {
        DriveInfo[] discovered = await Task.Run(SafeGetDrives).ConfigureAwait(true);
        // Probes run together, so unresponsive drives cost about one timeout in total rather than
        // one per drive.
        DriveRow?[] rows = await Task.WhenAll(discovered.Select(ProbeAsync)).ConfigureAwait(true);
        // Drives that were not ready or could not be queried come back null and are dropped; ones
        // that timed out are kept.
        return rows.Where(r => r is not null).Select(r => r!).ToList();
    }

    private static async Task<DriveRow?> ProbeAsync(DriveInfo drive)
    {
        string root;
        string letter;
        DriveType type;
        // These are read before probing because the timeout row needs them; a drive whose basic
        // properties cannot be read is left out.
        try
        {
            root = drive.RootDirectory.FullName;
            // For example "C:\" becomes "C:".
            letter = drive.Name.TrimEnd('\\');
            type = drive.DriveType;
        }
        catch
        {
            return null;
        }

        Task<DriveRow?> probe = Task.Run(() => Probe(drive, root, letter));
        if (await Task.WhenAny(probe, Task.Delay(ProbeTimeout)).ConfigureAwait(true) == probe)
        {
            return await probe.ConfigureAwait(true);
        }

        // The abandoned probe is observed so a drive that later fails does not surface as an
        // unobserved task exception.
        _ = probe.ContinueWith(t => t.Exception, TaskScheduler.Default);
        return new DriveRow { Root = root, Caption = $"{letter}  {type}", Responded = false };
    }

    private static DriveRow? Probe(DriveInfo drive, string root, string letter)
    {
        try
        {
            // A drive that answers but is not ready is left out of the list.
            if (!drive.IsReady)
            {
                return null;
            }

            string? label = drive.VolumeLabel;
            if (string.IsNullOrWhiteSpace(label))
            {
                label = drive.DriveType.ToString();
            }

            return new DriveRow
            {
                Root = root,
                Caption = letter + "  " + label,
                Total = drive.TotalSize,
                Free = drive.TotalFreeSpace,
            };
        }
        // Some drives report ready but cannot be queried.
        catch (IOException) { return null; }
        catch (UnauthorizedAccessException) { return null; }
        catch (Exception) { return null; }
    }

    private static DriveInfo[] SafeGetDrives()
    {
        try
        {
            return DriveInfo.GetDrives();
        }
        catch (IOException) { return []; }
        catch (UnauthorizedAccessException) { return []; }
    }
}

/// <summary>Applies a colour palette by swapping the merged resource dictionary at the front of
/// <see cref="System.Windows.Application.Resources"/>. Every control picks the change up
/// through <see cref="System.Windows.DynamicResourceExtension"/>.</summary>
public static class ThemeManager
{
    public static AppTheme Current { get; private set; }

    public static void Apply(AppTheme theme)
    {
        var dictionary = new ResourceDictionary
        {
            Source = new Uri($"pack://application:,,,/FastFolder;component/UI/Palette.{theme}.xaml", UriKind.Absolute),
        };

        var merged = Application.Current.Resources.MergedDictionaries;
        int index = IndexOfPalette(merged);
        // Replacing in place keeps the palette at its position. A new one goes to index 0, which
        // gives it the lowest precedence among merged dictionaries, so any later one can override
        // its keys.
        if (index >= 0)
        {
            merged[index] = dictionary;
        }
        else
        {
            merged.Insert(0, dictionary);
        }

        // This is set last, so a palette that fails to load leaves Current unchanged.
        Current = theme;
    }

    private static int IndexOfPalette(System.Collections.ObjectModel.Collection<ResourceDictionary> merged)
    {
        for (int i = 0; i < merged.Count; i++)
        {
            // Dictionaries built in code have no Source and are passed over; the first one whose
            // source names a palette is the one replaced.
            string? source = merged[i].Source?.OriginalString;
            if (source is not null
                && source.Contains("Palette.", StringComparison.OrdinalIgnoreCase))
            {
                return i;
            }
        }

        return -1;
    }
}

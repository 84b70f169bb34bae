using System.Globalization;

namespace FastFolder.Core;

/// <summary>
/// Human-readable sizes. Byte counts are kept exact throughout the app; only display uses these.
/// Binary units (1 GB = 1024^3 bytes) match Windows Explorer rather than the drive maker's marketing.
/// </summary>
public static class Format
{
    public static readonly CultureInfo Culture = CultureInfo.InvariantCulture;
    private static readonly string[] Units = ["KB", "MB", "GB", "TB", "PB"];

    public static string Bytes(long bytes)
    {
        if (bytes < 0)
        {
            return "-";
        }

        if (bytes < 1024)
        {
            return bytes.ToString(Culture) + " B";
        }

        // From 1023.5 a value would print as "1024" of its unit, so it moves to the next one.
        double value = bytes;
        int unit = -1;
        do
        {
            value /= 1024;
            unit++;
        } while (value >= 1023.5 && unit < Units.Length - 1);

        string digits = value >= 100 ? "0" : value >= 10 ? "0.0" : "0.00";
        return value.ToString(digits, Culture) + " " + Units[unit];
    }

    public static string Count(long n) => n.ToString("N0", Culture);

    /// <summary>Share of a parent folder: one decimal from 10 % up, two below.</summary>
    public static string Percent(double fraction)
    {
        if (fraction <= 0)
        {
            return "-";
        }

        double percent = fraction * 100.0;
        string digits = fraction >= 0.1 ? "0.0" : "0.00";
        return percent.ToString(digits, Culture) + " %";
    }

    public static string WholePercent(double percent) => Math.Round(percent).ToString("0", Culture) + " %";

    public static string Duration(TimeSpan t)
    {
        if (t.TotalHours >= 1)
        {
            return $"{(int)t.TotalHours}h {t.Minutes}m {t.Seconds}s";
        }

        if (t.TotalMinutes >= 1)
        {
            return $"{t.Minutes}m {t.Seconds}s";
        }

        return t.TotalSeconds.ToString("0.0", Culture) + "s";
    }

    public static string Date(DateTime d) => d == default ? "" : d.ToString("yyyy-MM-dd HH:mm", Culture);

    /// <summary>For exports, where the seconds and a stable layout both matter.</summary>
    public static string Timestamp(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss", Culture);

    /// <summary>Shortens long paths in the middle so both the volume and the leaf stay readable.</summary>
    public static string Ellipsize(string path, int max = 90)
    {
        if (string.IsNullOrEmpty(path) || path.Length <= max)
        {
            return path;
        }

        int keep = max - 3;
        int head = 6;
        int tail = keep - head;
        return path[..head] + "..." + path[^tail..];
    }
}

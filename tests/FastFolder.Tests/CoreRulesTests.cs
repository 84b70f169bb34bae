/*
 * Checks the core rules that need no scan or network: the top-files list under parallel feeding,
 * byte and percent formatting, and the settings round trip with its fallback.
 */
using System.IO;
using FastFolder.Core;

namespace FastFolder.Tests;

public class CoreRulesTests
{
    [Fact]
    public void TopFiles_keeps_the_largest_under_parallel_offers()
    {
        var top = new TopFiles(50);

        // Lengths 0 to 9999 arrive from many threads at once; the 50 largest are 9950 to 9999,
        // listed largest first.
        Parallel.For(0, 10_000, i => top.Offer("d", "f" + i, i, default));

        Assert.Equal(Enumerable.Range(9950, 50).Reverse().Select(i => (long)i), top.ToSortedList().Select(f => f.Length));
    }

    /// <summary>
    /// 1048575 bytes is 1023.999 KB, which two decimals would show as 1024.00 KB; the expected text
    /// is 1.00 MB instead.
    /// </summary>
    [Theory]
    [InlineData(1023, "1023 B")]
    [InlineData(1024, "1.00 KB")]
    [InlineData(1024 * 1024 - 1, "1.00 MB")]
    public void Bytes_switches_units_at_1024(long bytes, string expected) => Assert.Equal(expected, Format.Bytes(bytes));

    [Fact]
    public void Percent_has_more_precision_below_ten()
    {
        Assert.Equal("50.0 %", Format.Percent(0.5));
        Assert.Equal("5.00 %", Format.Percent(0.05));
        Assert.Equal("-", Format.Percent(0));
    }

    [Fact]
    public void Settings_round_trip_and_survive_a_corrupt_file()
    {
        string folder = Directory.CreateTempSubdirectory("fastfolder-settings-").FullName;
        // The "sub" folder does not exist yet, so Save must create it.
        Settings.FilePath = Path.Combine(folder, "sub", "settings.json");
        try
        {
            new Settings { Theme = AppTheme.Light }.Save();
            Assert.Equal(AppTheme.Light, Settings.Load().Theme);

            File.WriteAllText(Settings.FilePath, "{ not json");
            Settings fallback = Settings.Load();
            Assert.Equal(AppTheme.Dark, fallback.Theme);
            Assert.Equal("https://fastfolder.example/update.json", fallback.UpdateUrl);
        }
        finally
        {
            Directory.Delete(folder, recursive: true);
        }
    }
}

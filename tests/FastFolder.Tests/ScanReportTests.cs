/*
 * Scans the shared TempTree and checks both reports: the CSV row for each folder, and the plain
 * summary with its note on a cancelled scan.
 */
using System.IO;
using FastFolder.Core;

namespace FastFolder.Tests;

public class ScanReportTests
{
    [Fact]
    public void Csv_lists_every_folder_depth_first_and_quotes_odd_paths()
    {
        using var tree = new TempTree();
        ScanResult result = new FolderScanner().Scan(tree.Root, CancellationToken.None);
        var csv = new StringWriter();

        ScanReport.WriteCsv(result, csv);

        string[] lines = csv.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal("Path,Bytes,Files,Folders,Modified,Status", lines[0]);
        // The root holds six files, 10+5+1000+300+50+20 = 1385 bytes, and five folders; the link's
        // target is not counted twice.
        Assert.Equal($"{tree.Root},1385,6,5,,", lines[1]);
        Assert.StartsWith(Path.Combine(tree.Root, "big") + ",1300,2,1,", lines[2]);
        Assert.StartsWith(Path.Combine(tree.Root, "big", "inner") + ",300,1,0,", lines[3]);
        // Siblings come in falling size, 1300, 50, 20, then the link, with big/inner right after
        // big.
        Assert.StartsWith(Path.Combine(tree.Root, "small") + ",", lines[4]);
        // A field with a comma and quotes is wrapped in quotes, each inner quote doubled.
        Assert.StartsWith("\"" + Path.Combine(tree.Root, "odd, \"\"name\"\"") + "\",20,", lines[5]);
        Assert.EndsWith(",link", lines[6]);
        Assert.Equal(7, lines.Length);
    }

    [Fact]
    public void Summary_gives_totals_and_largest_folders_and_says_when_cancelled()
    {
        using var tree = new TempTree();

        string summary = ScanReport.Summary(new FolderScanner().Scan(tree.Root, CancellationToken.None));

        Assert.Contains("FastFolder scan of " + tree.Root, summary);
        Assert.Contains("1.35 KB in 6 files and 5 folders", summary);
        Assert.Contains("could not be read: 0", summary);
        // 1300 bytes is 1.27 KB, and 1300 of 1385 is 93.9 %.
        Assert.Contains("  big  1.27 KB  93.9 %", summary);
        Assert.DoesNotContain("cancelled", summary);

        // The token is cancelled before the scan begins, so the summary must mark its totals as
        // partial.
        string cancelled = ScanReport.Summary(new FolderScanner().Scan(tree.Root, new CancellationToken(canceled: true)));
        Assert.Contains("cancelled: the totals are partial", cancelled);
    }
}

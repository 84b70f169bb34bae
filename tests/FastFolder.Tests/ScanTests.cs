using System.IO;
using FastFolder.Core;

namespace FastFolder.Tests;

public class ScanTests
{
    [Fact]
    public void Scan_builds_cumulative_tree_and_tallies()
    {
        using var tree = new TempTree();

        ScanResult result = new FolderScanner().Scan(tree.Root, CancellationToken.None);

        FolderNode root = result.Root;
        // Own size 15 is a.txt (10) plus noext (5). The total counts every file once.
        Assert.Equal(1385, root.TotalSize);
        Assert.Equal(15, root.OwnSize);
        Assert.Equal(6, root.TotalFiles);
        // The link counts as a folder too.
        Assert.Equal(5, root.TotalFolders);
        // Children are ordered by total size, largest first: 1300, 50, 20, 0.
        Assert.Equal(["big", "small", TempTree.OddName, "link"], root.Children.Select(c => c.Name));
        Assert.Equal(1300, root.Children[0].TotalSize);
        Assert.Same(root.Children[0], root.Children[0].Children[0].Parent);

        FolderNode link = root.Children[3];
        Assert.True(link.IsReparse);
        // The link is not entered, else big's 1300 bytes would count twice.
        Assert.Empty(link.Children);

        // Files in descending length: 1000, 300, 50, 20, 10, 5, none repeated through the link.
        Assert.Equal(["b.bin", "c.bin", "d.txt", "e.txt", "a.txt", "noext"], result.LargestFiles.Select(f => f.Name));
        Assert.Equal(Path.Combine(tree.Root, "big"), result.LargestFiles[0].Directory);

        // Extensions by bytes: .txt is 10+50+20 = 80 over 3 files; a name without a dot goes under
        // "(no extension)".
        Assert.Equal(
            [(".bin", 1300L, 2L), (".txt", 80L, 3L), ("(no extension)", 5L, 1L)],
            result.Extensions.Select(e => (e.Extension, e.Bytes, e.Count)));
        Assert.Equal(0, result.DeniedFolders);
        Assert.False(result.Cancelled);
    }

    [Fact]
    public void Scan_marks_unreadable_root_denied()
    {
        using var tree = new TempTree();

        // Root reads any folder, but no one can list a file.
        ScanResult result = new FolderScanner().Scan(Path.Combine(tree.Root, "a.txt"), CancellationToken.None);

        // A root that cannot be listed is marked denied with zero size, not thrown.
        Assert.True(result.Root.Denied);
        Assert.Equal(1, result.DeniedFolders);
        Assert.Equal(0, result.Root.TotalSize);
    }

    [Fact]
    public void List_puts_folders_by_name_then_files_by_size()
    {
        using var tree = new TempTree();

        BrowseListing listing = FolderBrowser.List(tree.Root);

        // Folders come first in name order, link included, then files by size: 10 before 5.
        Assert.Equal(["big", "link", TempTree.OddName, "small", "a.txt", "noext"], listing.Entries.Select(e => e.Name));
        Assert.True(listing.Entries[1].IsReparse);
        Assert.Equal(10, listing.Entries[4].Size);
        Assert.Equal(4, listing.FolderCount);
        Assert.Equal(2, listing.FileCount);
        Assert.Equal(15, listing.FileBytes);
        Assert.False(listing.Denied);
    }

    [Fact]
    public void List_of_missing_folder_is_denied_and_root_has_no_parent()
    {
        // A GUID in the name makes sure the folder does not exist.
        BrowseListing listing = FolderBrowser.List(Path.Combine(Path.GetTempPath(), "fastfolder-missing-" + Guid.NewGuid()));

        Assert.True(listing.Denied);
        Assert.Empty(listing.Entries);
        // A drive root has no parent.
        Assert.Null(FolderBrowser.ParentOf(Path.GetPathRoot(Path.GetTempPath())!));
    }
}

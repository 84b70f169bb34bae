/*
 * Turns a finished scan into text: WriteCsv streams one CSV line per folder to a writer the caller
 * owns and disposes, and Summary builds a short plain-text report of the root and its first
 * children. Both only read the ScanResult, and Quote escapes the path, the one free-text column.
 */
using System.IO;
using System.Text;

namespace FastFolder.Core;

/// <summary>The texts that leave the app: the CSV export and the clipboard summary.</summary>
public static class ScanReport
{
    /// <summary>
    /// How many of the root's children the summary lists, taken in the order Children holds them.
    /// </summary>
    private const int SummaryFolders = 10;

    /// <summary>Every folder of the tree, root first and depth-first, so that a folder's
    /// subfolders follow it as they do in the window. Written as it goes: a drive has a
    /// lot of folders.</summary>
    public static void WriteCsv(ScanResult result, TextWriter writer)
    {
        writer.WriteLine("Path,Bytes,Files,Folders,Modified,Status");
        var pending = new Stack<FolderNode>();
        pending.Push(result.Root);
        while (pending.Count > 0)
        {
            FolderNode node = pending.Pop();
            // A folder that is both denied and a link reads "denied"; every other folder gets an
            // empty status field.
            string status = node.Denied ? "denied" : node.IsReparse ? "link" : "";
            string modified = node.Modified == default ? "" : Format.Timestamp(node.Modified);
            writer.WriteLine(string.Join(',',
                Quote(node.FullPath),
                node.TotalSize.ToString(Format.Culture),
                node.TotalFiles.ToString(Format.Culture),
                node.TotalFolders.ToString(Format.Culture),
                modified,
                status));

            // Children are pushed last to first so the first one pops next: with A, B and C, A and
            // all of its subtree are written before B. The explicit stack also keeps deep trees
            // off the call stack.
            for (int i = node.Children.Length - 1; i >= 0; i--)
            {
                pending.Push(node.Children[i]);
            }
        }
    }

    public static string Summary(ScanResult result)
    {
        FolderNode root = result.Root;
        var text = new StringBuilder();
        text.AppendLine("FastFolder scan of " + result.RootPath);
        text.AppendLine($"{Format.Bytes(root.TotalSize)} in {Format.Count(root.TotalFiles)} files and {Format.Count(root.TotalFolders)} folders");
        text.AppendLine($"Completed {Format.Timestamp(result.CompletedAt)} in {Format.Duration(result.Elapsed)}");
        text.AppendLine($"Folders that could not be read: {Format.Count(result.DeniedFolders)}");
        if (result.Cancelled)
        {
            text.AppendLine("The scan was cancelled: the totals are partial.");
        }

        text.AppendLine("Largest folders:");
        foreach (FolderNode child in root.Children.Take(SummaryFolders))
        {
            // A fraction, not a percentage: 250 of 1000 bytes gives 0.25 for Format.Percent. An
            // empty root gives 0 instead of dividing by zero.
            double share = root.TotalSize == 0 ? 0 : (double)child.TotalSize / root.TotalSize;
            text.AppendLine($"  {child.Name}  {Format.Bytes(child.TotalSize)}  {Format.Percent(share)}");
        }

        return text.ToString();
    }

    /// <summary>
    /// A field with a comma, quote or line break is wrapped in quotes and its inner quotes are
    /// doubled, so a"b,c becomes "a""b,c".
    /// </summary>
    private static string Quote(string field)
        => field.AsSpan().IndexOfAny(",\"\r\n") < 0 ? field : "\"" + field.Replace("\"", "\"\"") + "\"";
}

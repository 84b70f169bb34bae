using System.IO;

namespace FastFolder.Tests;

/// <summary>
/// A small tree in the temp folder, the same for every test that reads one:
/// <code>
/// a.txt (10)  noext (5)
/// big/b.bin (1000)  big/inner/c.bin (300)
/// small/d.txt (50)
/// odd, "name"/e.txt (20)
/// link -> big
/// </code>
/// </summary>
public sealed class TempTree : IDisposable
{
    public const string OddName = "odd, \"name\"";

    /// <summary>
    /// Each instance gets its own folder, so tests can run side by side.
    /// </summary>
    public string Root { get; } = Directory.CreateTempSubdirectory("fastfolder-").FullName;

    public TempTree()
    {
        Write("a.txt", 10);
        Write("noext", 5);
        Write("big/b.bin", 1000);
        Write("big/inner/c.bin", 300);
        Write("small/d.txt", 50);
        Write(OddName + "/e.txt", 20);
        // The link points back into the tree, so a scanner that followed it would count big twice.
        Directory.CreateSymbolicLink(Path.Combine(Root, "link"), Path.Combine(Root, "big"));
    }

    /// <summary>
    /// The relative path may use '/'; missing folders are created, and the file holds zero bytes,
    /// so only its length matters.
    /// </summary>
    public string Write(string relative, int length)
    {
        string path = Path.Combine(Root, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllBytes(path, new byte[length]);
        return path;
    }

    public void Dispose() => Directory.Delete(Root, recursive: true);
}

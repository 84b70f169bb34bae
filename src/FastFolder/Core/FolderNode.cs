using System;
using System.Collections.Generic;

namespace FastFolder.Core;

/// <summary>
/// One folder in the scanned tree. Sizes are cumulative: <see cref="TotalSize"/> covers the folder and
/// every folder beneath it, which is what decides whether the folder is worth opening.
/// </summary>
public sealed class FolderNode
{
    public string Name = "";
    public string FullPath = "";
    public FolderNode? Parent;
    /// <summary>Contents of the immediate folder, subfolders excluded.</summary>
    public long OwnSize;
    /// <summary>This folder and everything below it.</summary>
    public long TotalSize;
    public long OwnFiles;
    public long TotalFiles;
    /// <summary>Every folder below this one, at any depth.</summary>
    public long TotalFolders;
    public bool Denied;
    /// <summary>Junction, symlink, or cloud placeholder — not descended into because it would be counted twice.</summary>
    public bool IsReparse;
    public DateTime Modified;
    public FolderNode[] Children = [];

    /// <summary>Path of nodes from this folder up to the scan root, root first.</summary>
    public IEnumerable<FolderNode> PathToRoot()
    {
        var stack = new Stack<FolderNode>();
        for (FolderNode? node = this; node is not null; node = node.Parent)
        {
            stack.Push(node);
        }

        return stack;
    }
}

namespace FastFolder.Core;

/// <summary>One of the largest files of a scan. The folder and the name are kept apart because
/// every file of a drive is offered, and joining them is only worth it for the few that are kept.</summary>
public sealed record FileHit(string Directory, string Name, long Length, DateTime Modified);

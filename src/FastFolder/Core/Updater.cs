using System.IO;
using System.Net.Http;
using System.Text.Json;

namespace FastFolder.Core;

/// <summary>What the update feed offers, and whether it is newer than the running app.</summary>
public sealed record UpdateInfo(Version Version, Uri Url, bool IsUpdate);

/// <summary>Why a check or an install failed, in words the user is shown.</summary>
public sealed class UpdateException(string message, Exception inner) : Exception(message, inner);

/// <summary>
/// The app replaces its own executable: the new one is downloaded beside it, the running one is
/// renamed out of the way (Windows allows renaming a running executable, not deleting it), and
/// the next start removes what the swap left behind.
/// </summary>
public static class Updater
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(30) };

    /// <summary>The version that the Help window shows.</summary>
    public static Version CurrentVersion { get; } = typeof(Updater).Assembly.GetName().Version ?? new Version(1, 0, 0);

    /// <summary>Reads a feed of the form <c>{ "version": "1.2.0", "url": "FastFolder.exe" }</c>;
    /// the url may be relative to the feed.</summary>
    public static async Task<UpdateInfo> CheckAsync(string feedUrl)
    {
        try
        {
            var feedUri = new Uri(feedUrl);
            using JsonDocument feed = JsonDocument.Parse(await Http.GetStringAsync(feedUri).ConfigureAwait(false));
            var version = Version.Parse(feed.RootElement.GetProperty("version").GetString()!);
            var url = new Uri(feedUri, feed.RootElement.GetProperty("url").GetString()!);
            return new UpdateInfo(version, url, Padded(version) > Padded(CurrentVersion));
        }
        catch (Exception e)
        {
            throw new UpdateException("The update check failed: " + e.Message, e);
        }
    }

    /// <summary>Swaps the executable at <paramref name="exePath"/> for the download. Starting the
    /// new one is left to the caller.</summary>
    public static async Task InstallAsync(Uri url, string exePath)
    {
        try
        {
            string fresh = exePath + ".new";
            await using (Stream download = await Http.GetStreamAsync(url).ConfigureAwait(false))
            await using (FileStream target = File.Create(fresh))
            {
                await download.CopyToAsync(target).ConfigureAwait(false);
            }

            string old = exePath + ".old";
            File.Delete(old);
            File.Move(exePath, old);
            File.Move(fresh, exePath);
        }
        catch (Exception e)
        {
            throw new UpdateException("The update could not be installed: " + e.Message, e);
        }
    }

    public static void CleanUpLeftovers() => CleanUpLeftovers(Environment.ProcessPath);

    internal static void CleanUpLeftovers(string? exePath)
    {
        if (exePath is null)
        {
            return;
        }

        foreach (string leftover in new[] { exePath + ".old", exePath + ".new" })
        {
            try
            {
                File.Delete(leftover);
            }
            // The old executable may still be closing; the next start tries again.
            catch (Exception)
            {
            }
        }
    }

    /// <summary>"1.2" and "1.2.0.0" are the same version; <see cref="Version"/> alone orders them.</summary>
    private static Version Padded(Version v) => new(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
}

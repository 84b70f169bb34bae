/*
 * Runs Updater against a local HttpListener that serves byte bodies by path, so checks and
 * installs go over real HTTP without leaving the machine. Each test registers its files with
 * Serve; the background loop answers anything else with 404 until Dispose closes the listener.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using FastFolder.Core;

namespace FastFolder.Tests;

public sealed class UpdaterTests : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly Dictionary<string, byte[]> _files = [];
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own port.
    /// </summary>
    private readonly string _baseUrl = $"http://127.0.0.1:{FreePort()}/";

    public UpdaterTests()
    {
        _listener.Prefixes.Add(_baseUrl);
        _listener.Start();
        _ = ServeAsync();
    }

    [Fact]
    public async Task Check_compares_versions_and_resolves_the_url_against_the_feed()
    {
        Serve("feed/update.json", """{ "version": "1.2.0", "url": "FastFolder.exe" }""");
        Serve("feed/same.json", """{ "version": "1.0.0", "url": "FastFolder.exe" }""");

        UpdateInfo update = await Updater.CheckAsync(_baseUrl + "feed/update.json");
        UpdateInfo same = await Updater.CheckAsync(_baseUrl + "feed/same.json");

        Assert.True(update.IsUpdate);
        Assert.Equal(new Version(1, 2, 0), update.Version);
        // The relative "FastFolder.exe" resolves against ".../feed/update.json" to a sibling in
        // "feed/".
        Assert.Equal(new Uri(_baseUrl + "feed/FastFolder.exe"), update.Url);
        Assert.False(same.IsUpdate);
    }

    [Fact]
    public async Task Install_swaps_the_executable_and_cleanup_removes_the_old_one()
    {
        string folder = Directory.CreateTempSubdirectory("fastfolder-update-").FullName;
        string exe = Path.Combine(folder, "FastFolder.exe");
        File.WriteAllText(exe, "old build");
        Serve("FastFolder.exe", "new build");
        try
        {
            await Updater.InstallAsync(new Uri(_baseUrl + "FastFolder.exe"), exe);

            Assert.Equal("new build", File.ReadAllText(exe));
            Assert.Equal("old build", File.ReadAllText(exe + ".old"));
            Assert.False(File.Exists(exe + ".new"));

            // The overload that takes a path keeps the test away from the test runner's own
            // executable.
            Updater.CleanUpLeftovers(exe);
            // Only .old was left, and deleting a missing .new raises nothing, so just the
            // executable remains.
            Assert.Equal(["FastFolder.exe"], Directory.GetFiles(folder).Select(Path.GetFileName));
        }
        finally
        {
            Directory.Delete(folder, recursive: true);
        }
    }

    [Fact]
    public async Task Unreachable_or_broken_feeds_fail_as_update_errors()
    {
        Serve("broken.json", "<html>not json</html>");

        // Each failure must reach the caller as UpdateException: an HTML body that is not JSON, a
        // port with no listener, and a download that gets 404.
        await Assert.ThrowsAsync<UpdateException>(() => Updater.CheckAsync(_baseUrl + "broken.json"));
        await Assert.ThrowsAsync<UpdateException>(() => Updater.CheckAsync($"http://127.0.0.1:{FreePort()}/update.json"));
        await Assert.ThrowsAsync<UpdateException>(() => Updater.InstallAsync(new Uri(_baseUrl + "missing.exe"), Path.Combine(Path.GetTempPath(), "fastfolder-none", "FastFolder.exe")));
    }

    public void Dispose() => _listener.Close();

    private void Serve(string path, string body) => _files[path] = Encoding.UTF8.GetBytes(body);

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception)
            {
                // Closing the listener in Dispose makes GetContextAsync throw, which ends the
                // loop.
                return;
            }

            using HttpListenerResponse response = context.Response;
            // Keys are stored without the leading slash that AbsolutePath carries.
            if (_files.TryGetValue(context.Request.Url!.AbsolutePath.TrimStart('/'), out byte[]? body))
            {
                await response.OutputStream.WriteAsync(body);
            }
            else
            {
                // An unregistered path gets 404, which makes the download in InstallAsync fail.
                response.StatusCode = 404;
            }
        }
    }

    /// <summary>A port that nothing listens on once this returns.</summary>
    private static int FreePort()
    {
        // Port 0 lets the OS pick a free port; disposing the probe releases it for the caller.
        using var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        return ((IPEndPoint)probe.LocalEndpoint).Port;
    }
}

using System;
using System.Diagnostics;
using System.Windows;
using FastFolder.Core;
using FastFolder.UI;

namespace FastFolder;

public partial class App : Application
{
    private const string PathSwitch = "--path";

    /// <summary>Keep the splash on screen this long, even on a fast startup, then fade it out.</summary>
    private static readonly TimeSpan SplashDuration = TimeSpan.FromSeconds(2.5);

    /// <summary>How long the splash fades out when it closes — set separately from the wait above.</summary>
    private static readonly TimeSpan SplashFade = TimeSpan.FromMilliseconds(400);

    private SplashScreen? _splash;

    /// <summary>True when the app runs with administrator rights.</summary>
    public static bool IsElevated { get; private set; }

    /// <summary>Drive / folder passed on the command line, e.g. FastFolder.exe --path C:\</summary>
    public static string? StartPath { get; private set; }

    /// <summary>
    /// Starts as defaults so Settings is never null before OnStartup loads the saved file.
    /// </summary>
    public static Settings Settings { get; private set; } = new Settings();

    protected override void OnStartup(StartupEventArgs e)
    {
        // Set both: the default covers threads started later, and CurrentCulture covers the UI
        // thread, which is already running.
        System.Globalization.CultureInfo.DefaultThreadCurrentCulture = Format.Culture;
        System.Globalization.CultureInfo.CurrentCulture = Format.Culture;
        IsElevated = CheckElevated();
        StartPath = ReadPathSwitch(e.Args);
        Settings = Settings.Load();
        ThemeManager.Apply(Settings.Theme);
        // Removes the ".old" copy that an install leaves beside the executable.
        Updater.CleanUpLeftovers();

        ShowSplash();

        DispatcherUnhandledException += OnUnhandledException;
        base.OnStartup(e);
    }

    // --path carries the folder so the admin instance resumes right where we were.
    public static bool TryRelaunchElevated(string? path)
    {
        try
        {
            var exe = Environment.ProcessPath ?? Process.GetCurrentProcess().MainModule?.FileName ?? "";
            if (string.IsNullOrEmpty(exe)) return false;

            // Verb "runas" only works with UseShellExecute, and it brings up the UAC prompt.
            var psi = new ProcessStartInfo(exe) { UseShellExecute = true, Verb = "runas", WorkingDirectory = Environment.CurrentDirectory };
            // ArgumentList quotes each item, so a path with spaces arrives as one value after
            // --path, which ReadPathSwitch then reads.
            if (!string.IsNullOrWhiteSpace(path)) { psi.ArgumentList.Add(PathSwitch); psi.ArgumentList.Add(path); }
            return Process.Start(psi) != null;
        }
        catch (System.ComponentModel.Win32Exception) { return false; }   // UAC declined
        catch (Exception) { return false; }
    }

    private static string? ReadPathSwitch(string[] args)
    {
        // Stops one short of the end, so a trailing --path with no value is ignored; the first
        // match wins.
        for (int i = 0; i + 1 < args.Length; i++)
            if (string.Equals(args[i], PathSwitch, StringComparison.OrdinalIgnoreCase))
                return args[i + 1];
        return null;
    }

    private static bool CheckElevated()
    {
        try
        {
            using var id = System.Security.Principal.WindowsIdentity.GetCurrent();
            var principal = new System.Security.Principal.WindowsPrincipal(id);
            return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
        }
        catch { return false; }
    }

    // If the splash can't be shown the app starts anyway.
    private void ShowSplash()
    {
        try
        {
            // "Assets/" so SplashScreen reads it from the executable's bytes rather than by file path.
            _splash = new SplashScreen("Assets/splash.png");
            // No auto-close, so the timer alone decides when the splash goes; it stays topmost
            // until then.
            _splash.Show(false, true);

            // Keep it up a fixed beat even on a fast startup, then fade it out.
            var close = new System.Windows.Threading.DispatcherTimer(SplashDuration, System.Windows.Threading.DispatcherPriority.Normal, CloseSplash, Dispatcher);
            close.Start();
        }
        catch { _splash = null; }
    }

    /// <summary>
    /// Stops the timer first so this runs once.
    /// </summary>
    private void CloseSplash(object? sender, EventArgs e)
    {
        (sender as System.Windows.Threading.DispatcherTimer)?.Stop();
        try { _splash?.Close(SplashFade); } catch { }
        _splash = null;
    }

    private void OnUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        // An unexpected error must not kill the app.
        System.Windows.MessageBox.Show(
            "Something went wrong:\n\n" + e.Exception.Message + "\n\n" + e.Exception.GetType().Name,
            "FastFolder", MessageBoxButton.OK, MessageBoxImage.Error);
        // Marking it handled keeps the dispatcher, and the app, running after the message.
        e.Handled = true;
    }
}

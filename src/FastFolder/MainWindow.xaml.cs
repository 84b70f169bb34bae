/*
 * Code-behind that routes the window's commands and clicks to MainViewModel and keeps the
 * window-only work: dialogs, the clipboard, theme switching, updating and the elevated restart.
 * CanExecute handlers read view-model state, and the constructor re-queries them on every property
 * change, so Scan, Up, Export and Copy turn on and off as scans start and end. On load the drives
 * are listed first; then, if a start path was passed, it is scanned.
 */
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Input;
using FastFolder.Core;
using FastFolder.UI;
using Microsoft.Win32;

namespace FastFolder;

public partial class MainWindow : Window
{
    private readonly MainViewModel _view = new();

    public MainWindow()
    {
        InitializeComponent();
        // The XAML bindings resolve against the view model from here on.
        DataContext = _view;
        // Navigation and scans finish without any input, which is when routed commands re-ask.
        _view.PropertyChanged += (_, _) => CommandManager.InvalidateRequerySuggested();
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        await _view.LoadDrivesAsync();

        // The elevated restart passes where the user was, and resumes there.
        if (App.StartPath is { } start)
        {
            // ScanPathAsync reads the path from PathText, so it must be set first.
            _view.PathText = start;
            await ScanPathAsync();
        }
    }

    /// <summary>
    /// The Scan command stays disabled while IsScanning is true; IsScanning changes are re-queried
    /// through the constructor's handler.
    /// </summary>
    private void CanScan(object sender, CanExecuteRoutedEventArgs e) => e.CanExecute = !_view.IsScanning;

    private async void OnScan(object sender, ExecutedRoutedEventArgs e) => await ScanPathAsync();

    private async Task ScanPathAsync()
    {
        string path = _view.PathText;
        // Blank text is rejected before NormalizeRoot runs, so that call never gets an empty or
        // whitespace string.
        if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(FolderScanner.NormalizeRoot(path)))
        {
            MessageBox.Show(this, "Type the path of a folder or drive to scan, or open one first.", "FastFolder",
                MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        await _view.ScanAsync(path);
    }

    /// <summary>
    /// Does nothing when no scan is running, since _scanCancel is null then.
    /// </summary>
    private void OnCancelScan(object sender, RoutedEventArgs e) => _view.CancelScan();

    /// <summary>
    /// The drives view is the top level, so Up has nowhere to go from it.
    /// </summary>
    private void CanUp(object sender, CanExecuteRoutedEventArgs e) => e.CanExecute = !_view.IsOnDrives;

    private async void OnUp(object sender, ExecutedRoutedEventArgs e) => await _view.UpAsync();

    private async void OnOpenDrive(object sender, RoutedEventArgs e)
    {
        if (((FrameworkElement)sender).DataContext is DriveRow drive)
        {
            await _view.BrowseAsync(drive.Root);
        }
    }

    private async void OnOpenRow(object sender, MouseButtonEventArgs e)
    {
        // OriginalSource is the element under the mouse; only a FolderRow with CanDrill opens, and
        // clicks on anything else are ignored.
        if ((e.OriginalSource as FrameworkElement)?.DataContext is FolderRow { CanDrill: true } row)
        {
            await _view.OpenAsync(row);
        }
    }

    private void OnCrumb(object sender, RoutedEventArgs e)
    {
        // Crumbs built by ShowNode carry their node; a row without one is ignored.
        if (((FrameworkElement)sender).DataContext is FolderRow { Node: { } node })
        {
            _view.ShowNode(node);
        }
    }

    /// <summary>
    /// Export and Copy are only enabled with a result, which is what backs the Result! in their
    /// handlers.
    /// </summary>
    private void HasResult(object sender, CanExecuteRoutedEventArgs e) => e.CanExecute = _view.Result is not null;

    private void OnExportCsv(object sender, ExecutedRoutedEventArgs e)
    {
        var dialog = new SaveFileDialog { Filter = "CSV files (*.csv)|*.csv", FileName = "FastFolder scan.csv" };
        if (dialog.ShowDialog(this) == true)
        {
            // Encoding.UTF8 makes StreamWriter start the file with a byte order mark, and append:
            // false replaces an existing file; disposal flushes it after WriteCsv.
            using var writer = new StreamWriter(dialog.FileName, append: false, Encoding.UTF8);
            ScanReport.WriteCsv(_view.Result!, writer);
        }
    }

    private void OnCopySummary(object sender, ExecutedRoutedEventArgs e)
    {
        Clipboard.SetText(ScanReport.Summary(_view.Result!));
        _view.Status = "The summary is on the clipboard.";
    }

    private void OnHelp(object sender, ExecutedRoutedEventArgs e)
    {
        var help = new HelpWindow { Owner = this };
        // The dialog is modal, so the handler must be attached before ShowDialog blocks.
        help.CheckForUpdatesRequested += OnCheckForUpdates;
        help.ShowDialog();
    }

    private async void OnCheckForUpdates(object? sender, EventArgs e)
    {
        try
        {
            // CheckAsync and InstallAsync wrap each of their failures in UpdateException, so this
            // one catch shows their messages.
            UpdateInfo update = await Updater.CheckAsync(App.Settings.UpdateUrl);
            if (!update.IsUpdate)
            {
                // ToString(3) shows major, minor and build, e.g. 1.2.0.
                MessageBox.Show(this, $"FastFolder {Updater.CurrentVersion.ToString(3)} is up to date.", "FastFolder");
                return;
            }

            if (MessageBox.Show(this, $"FastFolder {update.Version} is available. Install it now?", "FastFolder",
                    MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            // The same path is the install target and the program restarted: after InstallAsync it
            // holds the downloaded executable, and the running one has been renamed to .old for
            // CleanUpLeftovers to remove.
            string exe = Environment.ProcessPath!;
            await Updater.InstallAsync(update.Url, exe);
            Process.Start(new ProcessStartInfo(exe) { UseShellExecute = true });
            Application.Current.Shutdown();
        }
        catch (UpdateException ex)
        {
            MessageBox.Show(this, ex.Message, "FastFolder", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private void OnSwitchTheme(object sender, RoutedEventArgs e)
    {
        // Toggles between the two themes and saves the choice, so Settings.Load restores it on the
        // next start.
        AppTheme theme = ThemeManager.Current == AppTheme.Dark ? AppTheme.Light : AppTheme.Dark;
        ThemeManager.Apply(theme);
        App.Settings.Theme = theme;
        App.Settings.Save();
    }

    private void OnRestartAsAdmin(object sender, RoutedEventArgs e)
    {
        // Shuts down only when an elevated copy was started; it gets CurrentPath, which OnLoaded
        // resumes through App.StartPath.
        if (App.TryRelaunchElevated(_view.CurrentPath))
        {
            Application.Current.Shutdown();
        }
        else
        {
            _view.Status = "Still running without administrator rights: the prompt was declined.";
        }
    }
}

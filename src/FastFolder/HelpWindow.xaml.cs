using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Navigation;

namespace FastFolder;

public partial class HelpWindow : Window
{
    public HelpWindow()
    {
        InitializeComponent();
        var version = Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "1.0.0";
        FooterText.Text = $"FastFolder {version}   ·   settings: {FastFolder.Core.Settings.FilePath}";
    }

    // Open links ourselves — a Hyperlink won't navigate from a WPF window on its own.
    private void OnLink(object sender, RequestNavigateEventArgs e)
    {
        try { Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true }); } catch { }
        e.Handled = true;
    }

    /// <summary>Raised when the user asks to check for updates; the dialog closes afterwards.</summary>
    public event EventHandler? CheckForUpdatesRequested;

    private void OnCheckUpdatesClicked(object sender, RoutedEventArgs e)
    {
        CheckForUpdatesRequested?.Invoke(this, EventArgs.Empty);
        Close();
    }

    private void OnCloseClicked(object sender, RoutedEventArgs e) => Close();
}

/*
 * Holds the app's routed UI commands as shared static instances. Menus, buttons and key bindings
 * can all bind to the same command object.
 */
using System.Windows.Input;

namespace FastFolder;

// App-level routed commands shared across the UI.
public static class AppCommands
{
    /// <summary>
    /// The first argument is the display label, and nameof keeps each command's Name equal to its
    /// field name.
    /// </summary>
    public static readonly RoutedUICommand Scan = new("Scan", nameof(Scan), typeof(AppCommands));
    public static readonly RoutedUICommand Up = new("Up one folder", nameof(Up), typeof(AppCommands));
    public static readonly RoutedUICommand ExportCsv = new("Export CSV", nameof(ExportCsv), typeof(AppCommands));
    public static readonly RoutedUICommand CopySummary = new("Copy summary", nameof(CopySummary), typeof(AppCommands));
    public static readonly RoutedUICommand Help = new("Help", nameof(Help), typeof(AppCommands));
}

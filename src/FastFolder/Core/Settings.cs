using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace FastFolder.Core;

/// <summary>The user's choices, kept as JSON under %APPDATA%\FastFolder.</summary>
public sealed class Settings
{
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() },
    };

    /// <summary>Settable inside the assembly so that tests keep away from the real profile.</summary>
    public static string FilePath { get; internal set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FastFolder", "settings.json");

    public AppTheme Theme { get; set; } = AppTheme.Dark;

    /// <summary>The update feed; see <see cref="Updater.CheckAsync"/>.</summary>
    public string UpdateUrl { get; set; } = "https://fastfolder.example/update.json";

    /// <summary>A missing or damaged file gives the defaults: settings must never stop the start.</summary>
    public static Settings Load()
    {
        try
        {
            return JsonSerializer.Deserialize<Settings>(File.ReadAllText(FilePath), Options) ?? new Settings();
        }
        catch (Exception)
        {
            return new Settings();
        }
    }

    public void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(this, Options));
    }
}

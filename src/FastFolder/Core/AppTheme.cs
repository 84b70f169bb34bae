namespace FastFolder.Core;

/// <summary>Each member names its palette, UI/Palette.{name}.xaml. Dark comes first, and so is the
/// default, because the bar colours in <c>Palette</c> are picked for a dark background.</summary>
public enum AppTheme
{
    Dark,
    Light,
}

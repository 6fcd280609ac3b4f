using EasyPane.Core;
using Xunit;

namespace EasyPane.Tests;

/// <summary>
/// ApplicationData follows XDG_CONFIG_HOME on Linux only; elsewhere these tests would touch the
/// user's own settings, so they are skipped there.
/// </summary>
public sealed class SettingsFactAttribute : FactAttribute
{
    public SettingsFactAttribute()
    {
        if (!OperatingSystem.IsLinux()) Skip = "ApplicationData is redirected through XDG_CONFIG_HOME on Linux only";
    }
}

public sealed class AppSettingsTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("easypane-tests").FullName;
    private readonly string? _oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

    public AppSettingsTests() => Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _dir);

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfig);
        Directory.Delete(_dir, true);
    }

    [SettingsFact]
    public void SavedValuesLoadBack()
    {
        new AppSettings { PresetIndex = 4, Gap = 16, Paused = true, ShowNumbers = false, KeepBehind = true, ShowTray = false, Theme = 2, Language = 1 }.Save();

        var s = AppSettings.Load();

        Assert.True(File.Exists(Path.Combine(_dir, "EasyPane", "settings.json")));
        Assert.Equal((4, 16.0, true, false, true, false, 2, 1),
            (s.PresetIndex, s.Gap, s.Paused, s.ShowNumbers, s.KeepBehind, s.ShowTray, s.Theme, s.Language));
    }

    [SettingsFact]
    public void UnreadableFileGivesDefaults()
    {
        Directory.CreateDirectory(Path.Combine(_dir, "EasyPane"));
        File.WriteAllText(Path.Combine(_dir, "EasyPane", "settings.json"), "{ not json");

        var s = AppSettings.Load();

        Assert.Equal((0, 8.0, false, true, false, true, 0, 0),
            (s.PresetIndex, s.Gap, s.Paused, s.ShowNumbers, s.KeepBehind, s.ShowTray, s.Theme, s.Language));
    }
}

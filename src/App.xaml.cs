/*
 * Runs as a single-instance tray application. A named mutex blocks a second copy; otherwise
 * startup loads settings, applies language and theme, then wires the SnapController and TrayIcon.
 * The tray's menu factory and click handler, and the controller's PresetChanged event, all route
 * back into this class, which owns the lone settings window. Theme and language are swapped by
 * replacing the Source of the first and second merged resource dictionaries. ExitApp disposes tray
 * and controller itself and sets _exiting, so OnExit only disposes them when shutdown arrives
 * another way.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using Microsoft.Win32;
using EasyPane.Core;
using EasyPane.Native;
using EasyPane.UI;

namespace EasyPane;

public partial class App : Application
{
    public static AppSettings Settings { get; private set; } = new AppSettings();
    /// <summary>
    /// Set first thing in OnStartup; the tray and controller properties stay null when the
    /// second-instance path shuts down early.
    /// </summary>
    public static App Instance { get; private set; } = null!;
    public SnapController Controller { get; private set; } = null!;
    public TrayIcon Tray { get; private set; } = null!;

    private SettingsWindow? _settingsWindow;
    /// <summary>
    /// Kept in a field so the mutex stays reachable, and therefore held, for the life of the
    /// process.
    /// </summary>
    private Mutex? _mutex;
    private bool _exiting;

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        Instance = this;

        // Global crash logging — never die silently.
        DispatcherUnhandledException += (_, args) => { LogError(args.Exception); args.Handled = true; };
        AppDomain.CurrentDomain.UnhandledException += (_, args) => LogError(args.ExceptionObject as Exception);

        // created is false when another process already holds this name, and the code then shows a
        // notice and shuts down before any settings or tray exist.
        _mutex = new Mutex(true, "EasyPane_SingleInstance", out bool created);
        if (!created)
        {
            // Falls back to built-in text when the string resource is not found.
            MessageBox.Show((TryFindResource("msg_already_running") as string) ?? "易分屏已在运行中，请查看任务栏托盘。",
                "易分屏 EasyPane", MessageBoxButton.OK, MessageBoxImage.Information);
            Shutdown();
            return;
        }

        Settings = AppSettings.Load();
        ApplyLanguage(Settings.Language);
        ApplyTheme(Settings.Theme);
        // Overwrites the stored flag with the live state, so the tray checkbox matches reality.
        Settings.AutoStart = AutoStart.IsEnabled();

        Controller = new SnapController(Settings);
        Controller.PresetChanged += OnPresetChanged;

        Tray = new TrayIcon
        {
            MenuFactory = BuildTrayMenu,
            LeftClick = OpenSettings,
        };
        Tray.SetVisible(Settings.ShowTray);

        // Case-insensitive; a repeated flag closes and reopens the window, leaving one.
        foreach (var a in e.Args)
            if (a.Equals("--settings", StringComparison.OrdinalIgnoreCase))
                OpenSettings();

        // Only follows system colour changes while Theme is 0, the follow-system mode;
        // Dispatcher.Invoke moves the switch onto the UI thread.
        SystemEvents.UserPreferenceChanged += (_, _) =>
        {
            if (Settings.Theme == 0) Dispatcher.Invoke(() => ApplyTheme(0));
        };
    }

    /// <summary>
    /// Appends a timestamped entry to error.log under the roaming AppData folder; every failure
    /// here is swallowed so logging can never raise a second exception.
    /// </summary>
    private static void LogError(Exception? ex)
    {
        try
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EasyPane");
            Directory.CreateDirectory(dir);
            File.AppendAllText(Path.Combine(dir, "error.log"), $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {ex}\r\n\r\n");
        }
        catch { }
    }

    /// <summary>
    /// Modes 1 and 2 force light and dark; any other value asks the system.
    /// </summary>
    public void ApplyTheme(int mode)
    {
        bool dark = mode switch
        {
            1 => false,
            2 => true,
            _ => AppSettings.SystemPrefersDark(),
        };
        var uri = new Uri(dark ? "Themes/Dark.xaml" : "Themes/Light.xaml", UriKind.Relative);
        // Resource lookups such as TryFindResource pick up brushes from the replaced dictionary.
        Resources.MergedDictionaries[0].Source = uri;
    }

    /// <summary>
    /// Returns the key itself when no string is found, so S("tray_exit") shows "tray_exit" instead
    /// of failing.
    /// </summary>
    public static string S(string key) => Current.TryFindResource(key) as string ?? key;

    public void ApplyLanguage(int lang)
    {
        var uri = new Uri(lang == 1 ? "UI/Strings.en.xaml" : "UI/Strings.zh.xaml", UriKind.Relative);
        Resources.MergedDictionaries[1].Source = uri;
    }

    public void OpenSettings()
    {
        // Any open window is closed and replaced, so at most one exists and the new one is built
        // from the current Settings.
        if (_settingsWindow != null)
        {
            _settingsWindow.Close();
            _settingsWindow = null;
        }
        _settingsWindow = new SettingsWindow(Settings);
        _settingsWindow.Show();
        _settingsWindow.Activate();
    }

    private void OnPresetChanged()
    {
        // The event may fire off the UI thread; Invoke runs the sync on the dispatcher, and does
        // nothing while no window is open.
        Dispatcher.Invoke(() => _settingsWindow?.SyncPresets());
    }

    /// <summary>
    /// Headers and checkmarks are read from Settings when the menu is built and are not refreshed
    /// afterwards.
    /// </summary>
    private System.Windows.Controls.ContextMenu BuildTrayMenu()
    {
        var menu = new System.Windows.Controls.ContextMenu();

        var openItem = new System.Windows.Controls.MenuItem { Header = S("tray_settings") };
        openItem.Click += (_, _) => OpenSettings();
        menu.Items.Add(openItem);
        menu.Items.Add(new System.Windows.Controls.Separator());

        var presetMenu = new System.Windows.Controls.MenuItem { Header = S("tray_switch_layout") };
        foreach (var p in Layouts.Presets)
        {
            var item = new System.Windows.Controls.MenuItem
            {
                Header = p.Name,
                IsChecked = p.Index == Settings.PresetIndex,
                Tag = p.Index,
            };
            item.Click += (_, _) =>
            {
                // Tag carries the preset index; it is saved before the controller is told, so the
                // choice persists.
                Settings.PresetIndex = (int)item.Tag;
                Settings.Save();
                Controller.SelectPresetExternal(Settings.PresetIndex);
            };
            presetMenu.Items.Add(item);
        }
        menu.Items.Add(presetMenu);

        var pauseItem = new System.Windows.Controls.MenuItem
        {
            Header = Settings.Paused ? S("tray_resume") : S("tray_pause")
        };
        pauseItem.Click += (_, _) => Controller.Paused = !Controller.Paused;
        menu.Items.Add(pauseItem);
        menu.Items.Add(new System.Windows.Controls.Separator());

        var autoItem = new System.Windows.Controls.MenuItem
        {
            Header = S("tray_autostart"),
            IsChecked = Settings.AutoStart,
        };
        autoItem.Click += (_, _) =>
        {
            Settings.AutoStart = !Settings.AutoStart;
            // Applies the toggled flag to the system, then persists it.
            AutoStart.Set(Settings.AutoStart);
            Settings.Save();
        };
        menu.Items.Add(autoItem);

        var exitItem = new System.Windows.Controls.MenuItem { Header = S("tray_exit") };
        exitItem.Click += (_, _) => ExitApp();
        menu.Items.Add(exitItem);

        return menu;
    }

    public void ExitApp()
    {
        // Tells OnExit that disposal has already happened here.
        _exiting = true;
        Tray.Dispose();
        Controller.Dispose();
        _settingsWindow?.Close();
        Shutdown();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Covers shutdowns that bypass ExitApp; the null checks handle the early second-instance
        // exit, where tray and controller were never created.
        if (!_exiting)
        {
            Tray?.Dispose();
            Controller?.Dispose();
        }
        base.OnExit(e);
    }
}

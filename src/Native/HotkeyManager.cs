/*
 * Registers system-wide hotkeys on a hidden zero-size window and runs the matching callback when
 * Windows posts WM_HOTKEY. Register keeps each handler under its id, and WndProc uses that id to
 * find it. Dispose unregisters the ids and then destroys the window.
 */
using System.Windows.Interop;

namespace EasyPane.Native;

/// <summary>
/// 注册全局热键并分发回调。挂在一个隐藏的 HwndSource 上。
///
/// 注册失败时返回 false —— 由上层决定 fallback 策略。
/// </summary>
internal sealed class HotkeyManager : IDisposable
{
    // RegisterHotKey 的修饰键
    public const uint MOD_ALT = 0x0001;
    public const uint MOD_CONTROL = 0x0002;
    public const uint MOD_SHIFT = 0x0004;
    public const uint MOD_WIN = 0x0008;
    public const uint MOD_NOREPEAT = 0x4000;

    private readonly HwndSource _src;
    private readonly Dictionary<int, Action> _handlers = new();

    public HotkeyManager()
    {
        var p = new HwndSourceParameters("EasyPaneHotkeys")
        {
            Width = 0,
            Height = 0,
            PositionX = 0,
            PositionY = 0,
            WindowStyle = 0,
            UsesPerPixelTransparency = false,
        };
        _src = new HwndSource(p);
        _src.AddHook(WndProc);
    }

    public IntPtr Handle => _src.Handle;

    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        // WM_HOTKEY carries the registered id in wParam. Messages with ids that have no handler
        // are left unhandled.
        if (msg == NativeMethods.WM_HOTKEY && _handlers.TryGetValue(wParam.ToInt32(), out var h))
        {
            h();
            handled = true;
        }
        return IntPtr.Zero;
    }

    public bool Register(int id, uint mods, uint vk, Action handler)
    {
        // Indexer assignment replaces any earlier handler stored under the same id.
        _handlers[id] = handler;
        return NativeMethods.RegisterHotKey(_src.Handle, id, mods, vk);
    }

    public void Dispose()
    {
        // Unregistering needs the window handle, so it runs before _src is disposed.
        foreach (var id in _handlers.Keys)
            NativeMethods.UnregisterHotKey(_src.Handle, id);
        _handlers.Clear();
        _src.Dispose();
    }
}

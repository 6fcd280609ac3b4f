/*
 * Snaps top-level windows into preset layout zones, either by dragging with Shift held or through
 * arrow-key hotkeys. Out-of-context WinEvent hooks report move/size start and end plus foreground
 * changes. A 25 ms dispatcher timer then polls Shift and the cursor, shows the overlay and tracks
 * the hovered monitor and zone, and the move/size end places the window in that zone. Zones are
 * recomputed from the current preset, gap and monitor work areas in physical pixels, with DIP
 * copies for the overlay. With KeepBehind set, snapped windows are tracked and pushed back under
 * ordinary windows whenever they become foreground.
 */
using System.Text;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using EasyPane.Native;
using EasyPane.UI;
using static EasyPane.Native.NativeMethods;

namespace EasyPane.Core;

public sealed class SnapController : IDisposable
{
    private const uint EVENT_SYSTEM_FOREGROUND = 3;

    private readonly AppSettings _settings;
    /// <summary>
    /// Created in the field initializer, so the controller must be constructed on a thread with a
    /// WPF dispatcher.
    /// </summary>
    private readonly OverlayWindow _overlay = new();
    private readonly HotkeyManager _hotkeys;
    // Windows we've pushed to the bottom band; used to skip them when picking the bottom anchor.
    // Stale handles are removed lazily via IsWindow checks.
    private readonly HashSet<IntPtr> _bottomWindows = new();

    /// <summary>
    /// Held in a field so the delegate passed to both native hooks stays reachable until Dispose
    /// unhooks them.
    /// </summary>
    private readonly WinEventProc _winEventProc;
    private nint _winEventHook, _fgEventHook;

    /// <summary>
    /// True only between Shift-promotion in PollDrag and the matching move/size end; it gates both
    /// the snap on release and the per-tick hover updates.
    /// </summary>
    private bool _dragging;
    private IntPtr _dragHwnd;
    // Tentative target seen at the last move/size start; PollDrag promotes it to a drag only
    // once Shift is held.
    private IntPtr _moveHwnd;
    /// <summary>
    /// Runs only while a snappable window is being moved or sized; it is started on move/size start
    /// and stopped on every end path or when _moveHwnd is cleared.
    /// </summary>
    private readonly DispatcherTimer _dragTimer;
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] private static extern int GetClassName(IntPtr hWnd, StringBuilder sb, int max);
    [DllImport("user32.dll")] private static extern bool GetCursorPos(out POINT pt);
    /// <summary>
    /// Snapshot taken when a drag is promoted or a move hotkey fires; _hoverMon and _hoverZone
    /// index into it, so it must not be replaced between hover tracking and the snap on release.
    /// </summary>
    private List<MonitorZones> _monitors = new();
    /// <summary>
    /// System DPI over 96, fixed at construction; 144 DPI gives 1.5, so a 2880 px wide work area
    /// becomes 1920 DIP for the overlay.
    /// </summary>
    private double _scale = 1.0;
    /// <summary>
    /// -1 means no monitor or no zone; a cursor inside a work area but in a gap between zones
    /// leaves _hoverZone at -1, and nothing is snapped.
    /// </summary>
    private int _hoverMon = -1, _hoverZone = -1;

    // 实际可用的预设组合: -2=尚未注册, 0=Alt+N, 1=Ctrl+Alt+N, 2=Alt+Shift+N, 3=混用
    public int PresetComboUsed { get; private set; } = -2;
    /// <summary>
    /// Persisted in the settings object. Pausing only blocks promotion of a new drag in PollDrag
    /// and hides any visible overlay.
    /// </summary>
    public bool Paused
    {
        get => _settings.Paused;
        set { _settings.Paused = value; if (value) _overlay.HideZones(); }
    }

    public event Action? PresetChanged;
    public event Action? PauseChanged;
    /// <summary>
    /// Set when at least one of the four arrow hotkeys could only be registered with the extra Alt
    /// modifier.
    /// </summary>
    public bool MoveUsesAltFallback { get; private set; }

    public SnapController(AppSettings settings)
    {
        _settings = settings;
        _scale = GetDpiForSystem() / 96.0;

        // 监听窗口移动/缩放的开始与结束
        _winEventProc = OnWinEvent;
        // Flags 0 request out-of-context delivery, so callbacks arrive through this thread's
        // message loop, the same thread that runs the dispatcher timer; the drag fields are
        // therefore not locked.
        _winEventHook = SetWinEventHook(EVENT_SYSTEM_MOVESIZESTART, EVENT_SYSTEM_MOVESIZEEND,
            IntPtr.Zero, _winEventProc, 0, 0, 0);
        // 前台窗口变化 → 强制保持在底部
        _fgEventHook = SetWinEventHook(EVENT_SYSTEM_FOREGROUND, EVENT_SYSTEM_FOREGROUND,
            IntPtr.Zero, _winEventProc, 0, 0, 0);

        // Send priority keeps hover tracking ahead of other queued dispatcher work during a drag.
        _dragTimer = new DispatcherTimer(DispatcherPriority.Send)
        {
            Interval = TimeSpan.FromMilliseconds(25),
        };
        _dragTimer.Tick += (_, _) => PollDrag();

        _hotkeys = new HotkeyManager();
        RegisterHotkeys();
    }
    // -------- WinEvent 拖拽监听 --------
    private void OnWinEvent(IntPtr hHook, uint evt, IntPtr hwnd, int idObject, int idChild, uint thread, uint time)
    {
        // Drops events for child objects such as carets or scroll bars; only whole-window events
        // matter here.
        if (hwnd == IntPtr.Zero || idObject != OBJID_WINDOW) return;

        if (evt == EVENT_SYSTEM_MOVESIZESTART)
        {
            // The window is only recorded as a candidate here; PollDrag decides whether it becomes
            // a snap drag.
            if (IsSnappable(hwnd))
            {
                _moveHwnd = hwnd;
                _dragTimer.Start();
            }
            return;
        }
        if (evt == EVENT_SYSTEM_MOVESIZEEND)
        {
            // Only the promoted window ends a snap drag. The hover indices are reset after use so
            // a later drag cannot snap to a stale zone.
            if (_dragging && hwnd == _dragHwnd)
            {
                _dragging = false;
                _dragHwnd = IntPtr.Zero;
                _moveHwnd = IntPtr.Zero;
                _dragTimer.Stop();
                _overlay.HideZones();
                if (_hoverMon >= 0 && _hoverZone >= 0)
                    SnapWindow(hwnd, _monitors[_hoverMon].Zones[_hoverZone]);
                _hoverMon = _hoverZone = -1;
            }
            else if (hwnd == _moveHwnd)
            {
                // 未进入吸附拖动的普通移动/缩放
                _moveHwnd = IntPtr.Zero;
                _dragTimer.Stop();
                // A plain move without Shift takes the window out of the bottom band, so
                // foreground changes stop sinking it.
                _bottomWindows.Remove(hwnd);
            }
            return;
        }
        // 前台切换：把已吸底的窗口重新放回底部
        if (evt == EVENT_SYSTEM_FOREGROUND)
            EnforceBottom(hwnd);
    }

    private void EnforceBottom(IntPtr hwnd)
    {
        // Turning KeepBehind off forgets every sunk window at the next foreground change, so
        // turning it back on does not revive earlier entries.
        if (!_settings.KeepBehind) { _bottomWindows.Clear(); return; }
        if (_bottomWindows.Count == 0 || !_bottomWindows.Contains(hwnd)) return;
        // Handles can be reused after a window closes, so closed windows are pruned here when they
        // next come up.
        if (!NativeMethods.IsWindow(hwnd)) { _bottomWindows.Remove(hwnd); return; }
        // 拖动过程中不强制降层，否则会和拖拽抢层级；松手后 SnapWindow 会重新放回底部
        if (hwnd == _moveHwnd || hwnd == _dragHwnd) return;
        // NOSIZE and NOMOVE keep the geometry, and NOACTIVATE keeps this call from reactivating
        // the window it is sinking.
        NativeMethods.SetWindowPos(hwnd, FindBottomBandAnchor(), 0, 0, 0, 0,
            NativeMethods.SWP_NOSIZE | NativeMethods.SWP_NOMOVE | NativeMethods.SWP_NOACTIVATE);
    }

    // Bottom band: windows we've sunk + the desktop shell. Anchor = lowest visible window that is
    // NOT in that band, so sunk windows are placed directly below it.
    private IntPtr FindBottomBandAnchor()
    {
        // The walk runs from the top of the z-order down, and every qualifying window overwrites
        // anchor, so the result is the lowest visible window outside the band. With none,
        // HWND_BOTTOM is used.
        IntPtr anchor = new IntPtr(1); // HWND_BOTTOM fallback
        var sb = new StringBuilder(64);
        for (IntPtr h = GetTopWindow(IntPtr.Zero); h != IntPtr.Zero; h = GetWindow(h, GW_HWNDNEXT))
        {
            if (!IsWindowVisible(h) || _bottomWindows.Contains(h)) continue;
            sb.Clear();
            GetClassName(h, sb, 64);
            string cls = sb.ToString();
            // The desktop and taskbar classes are skipped so sunk windows are never placed
            // relative to the shell.
            if (cls is "Progman" or "WorkerW" or "Shell_TrayWnd") continue;
            anchor = h;
        }
        return anchor;
    }
    // -------- 拖拽检测 --------
    private void PollDrag()
    {
        // The end event may clear _moveHwnd between ticks; this also stops the timer if it fires
        // after that.
        if (_moveHwnd == IntPtr.Zero) { _dragTimer.Stop(); return; }

        if (!_dragging)
        {
            // 未确认拖动：需按住 Shift 才进入吸附
            if (Paused || !ShiftDown()) return;
            _dragHwnd = _moveHwnd;
            // Monitors and zones are computed once per drag, so a preset change during the drag
            // takes effect only on the next one.
            _monitors = ComputeMonitors();
            _hoverMon = _hoverZone = -1;
            _dragging = true;
            _overlay.ShowZones(_monitors, _scale, _settings.ShowNumbers);
        }
        if (GetCursorPos(out var p))
            UpdateHover(new Point(p.X, p.Y));
    }

    // 外壳/桌面/任务栏/本程序窗口不参与吸附
    private static bool IsSnappable(IntPtr hwnd)
    {
        // Windows of this process, including the overlay, are excluded so the controller never
        // snaps its own windows.
        GetWindowThreadProcessId(hwnd, out uint pid);
        if (pid == Environment.ProcessId) return false;
        var sb = new StringBuilder(64);
        GetClassName(hwnd, sb, sb.Capacity);
        string cls = sb.ToString();
        return cls is not ("Progman" or "WorkerW" or "Shell_TrayWnd");
    }
    // -------- 布局计算 --------
    private void UpdateHover(Point phys)
    {
        // The overlay gets the physical point and the scale to convert it for its own
        // highlighting; the loop below tracks the indices used for the snap.
        _overlay.UpdateHover(phys, _scale);
        for (int mi = 0; mi < _monitors.Count; mi++)
        {
            var m = _monitors[mi];
            // The first monitor whose work area contains the point wins, and the zone search stops
            // at the first zone that contains it.
            if (!m.Work.Contains(phys)) continue;
            _hoverMon = mi;
            _hoverZone = -1;
            for (int zi = 0; zi < m.Zones.Length; zi++)
                if (m.Zones[zi].Contains(phys)) { _hoverZone = zi; break; }
            return;
        }
    }

    // 枚举所有显示器一并计算区域（缩放/高亮用）
    private List<MonitorZones> ComputeMonitors()
    {
        var list = new List<MonitorZones>();
        // The callback returns true to keep enumerating. Monitors whose GetMonitorInfo fails are
        // left out, so list indices follow only the monitors that succeeded.
        EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, (IntPtr hMon, IntPtr hdc, ref RECT rect, IntPtr data) =>
        {
            var mi = new MONITORINFO();
            mi.cbSize = Marshal.SizeOf<MONITORINFO>();
            if (GetMonitorInfo(hMon, ref mi))
            {
                var work = new Rect(mi.rcWork.Left, mi.rcWork.Top,
                                    mi.rcWork.Right - mi.rcWork.Left,
                                    mi.rcWork.Bottom - mi.rcWork.Top);
                // Zones are computed in physical pixels from the work area, excluding the taskbar,
                // using the current preset and gap.
                var zones = Layouts.ComputeZones(work, Layouts.Get(_settings.PresetIndex), _settings.Gap);
                var workDip = new Rect(work.X / _scale, work.Y / _scale, work.Width / _scale, work.Height / _scale);
                var zonesDip = Array.ConvertAll(zones, z => new Rect(z.X / _scale, z.Y / _scale, z.Width / _scale, z.Height / _scale));
                list.Add(new MonitorZones { Work = work, Zones = zones, WorkDip = workDip, ZonesDip = zonesDip });
            }
            return true;
        }, IntPtr.Zero);
        return list;
    }

    // -------- 吸附 --------
    private void SnapWindow(IntPtr hwnd, Rect physZone)
    {
        // Maximized windows are restored first; SendMessage returns only after the window handles
        // SC_RESTORE, so the restore is done before SetWindowPos.
        if (hwnd == IntPtr.Zero) return;

        // 先还原最大化的窗口
        if (NativeMethods.IsZoomed(hwnd))
            NativeMethods.SendMessage(hwnd, NativeMethods.WM_SYSCOMMAND, (IntPtr)NativeMethods.SC_RESTORE, IntPtr.Zero);

        // 吸底时窗口会被降到底部带，记下它下面第一个可见的普通窗口，放置完成后把前台交给它。
        IntPtr keepForeground = IntPtr.Zero;
        // Sinking the current foreground window would leave it active under other windows, so the
        // next visible, unsunk, snappable window below it is chosen to take focus afterwards.
        if (_settings.KeepBehind && GetForegroundWindow() == hwnd)
        {
            for (IntPtr next = GetWindow(hwnd, GW_HWNDNEXT); next != IntPtr.Zero; next = GetWindow(next, GW_HWNDNEXT))
                if (IsWindowVisible(next) && !_bottomWindows.Contains(next) && IsSnappable(next))
                {
                    keepForeground = next;
                    break;
                }
        }

        // Math.Round uses banker's rounding, so 10.5 becomes 10 and 11.5 becomes 12.
        int x = (int)Math.Round(physZone.X), y = (int)Math.Round(physZone.Y);
        int w = (int)Math.Round(physZone.Width), h = (int)Math.Round(physZone.Height);
        if (_settings.KeepBehind)
        {
            // 窗口吸底：安放在底部带。登记它，前台变化时会据此强制降层。
            _bottomWindows.Add(hwnd);
            // Adding to the set before calling FindBottomBandAnchor keeps the window from being
            // chosen as its own anchor.
            SetWindowPos(hwnd, FindBottomBandAnchor(), x, y, w, h, SWP_NOACTIVATE);
        }
        else
        {
            _bottomWindows.Remove(hwnd);
            // NOZORDER keeps the window's current layering when KeepBehind is off.
            SetWindowPos(hwnd, IntPtr.Zero, x, y, w, h, SWP_NOZORDER);
        }
        if (keepForeground != IntPtr.Zero)
            SetForegroundWindow(keepForeground);

        // 确保窗口完全在工作区内
        ClampIntoWorkArea(hwnd, x, y);
    }

    /// <summary>
    /// The window may refuse the requested size, for example because of a minimum size, so its
    /// actual rectangle is checked against the nearest monitor's work area. With work 0..1920 and a
    /// rect from 1500 to 2100, it is moved to x = 1920 − 600 = 1320. A window wider than the work
    /// area is aligned to the left edge instead.
    /// </summary>
    private void ClampIntoWorkArea(IntPtr hwnd, int x, int y)
    {
        var mi = new MONITORINFO();
        mi.cbSize = Marshal.SizeOf(typeof(MONITORINFO));
        if (!GetMonitorInfo(MonitorFromWindow(hwnd, NativeMethods.MONITOR_DEFAULTTONEAREST), ref mi))
            return;
        if (!GetWindowRect(hwnd, out var r))
            return;

        int nx = x, ny = y;
        int wW = r.Right - r.Left, wH = r.Bottom - r.Top;
        if (wW > mi.rcWork.Right - mi.rcWork.Left) nx = mi.rcWork.Left;
        else if (r.Right > mi.rcWork.Right) nx = mi.rcWork.Right - wW;
        else if (r.Left < mi.rcWork.Left) nx = mi.rcWork.Left;
        if (wH > mi.rcWork.Bottom - mi.rcWork.Top) ny = mi.rcWork.Top;
        else if (r.Bottom > mi.rcWork.Bottom) ny = mi.rcWork.Bottom - wH;
        else if (r.Top < mi.rcWork.Top) ny = mi.rcWork.Top;

        // Only moves the window when a correction is needed; the size arguments are ignored
        // because of SWP_NOSIZE.
        if (nx != x || ny != y)
            SetWindowPos(hwnd, IntPtr.Zero, nx, ny, 0, 0,
                SWP_NOSIZE | SWP_NOZORDER | SWP_NOACTIVATE);
    }
    // -------- 热键：键盘移动窗口（Win+Left/Right/Up/Down） --------
    public void MoveFocusedWindow(int dir)
    {
        // dir is 0 left, 1 right, 2 up, 3 down. Zones are recomputed on every press, so the
        // current preset always applies.
        var target = GetForegroundWindow();
        if (target == IntPtr.Zero || !IsSnappable(target)) return;
        _monitors = ComputeMonitors();
        if (!GetWindowRect(target, out var wr)) return;
        // The zone is chosen by the window's center, so a window straddling two zones counts as
        // being in the one holding its midpoint.
        var center = new Point((wr.Left + wr.Right) / 2.0, (wr.Top + wr.Bottom) / 2.0);

        int mon = -1, zone = -1;
        for (int mi = 0; mi < _monitors.Count; mi++)
        {
            var m = _monitors[mi];
            if (!m.Work.Contains(center)) continue;
            mon = mi;
            for (int zi = 0; zi < m.Zones.Length; zi++)
                if (m.Zones[zi].Contains(center)) { zone = zi; break; }
            break;
        }
        if (mon < 0) { mon = 0; zone = -1; } // 窗口中心不在任何屏内 → 归到第一块屏的第一个区
        var zones = _monitors[mon].Zones;
        if (zones.Length == 0) return;
        // A center that falls in a gap between zones is treated as zone 0.
        if (zone < 0) zone = 0;

        int targetZone = -1;
        if (dir == 0 || dir == 1) // 左右：按区域顺序移动
        {
            // Left and right step through zone order with no wrap and no jump to another monitor;
            // at either end nothing happens.
            int t = dir == 1 ? zone + 1 : zone - 1;
            if (t >= 0 && t < zones.Length) targetZone = t;
        }
        else // 上下：在同一列内找另一行
        {
            var cur = zones[zone];
            double best = double.MaxValue;
            for (int z = 0; z < zones.Length; z++)
            {
                if (z == zone) continue;
                var zr = zones[z];
                // A candidate must overlap the current zone horizontally by more than 4 px inside
                // each edge, so zones that merely touch across a gap do not count.
                bool overlap = zr.Right > cur.Left + 4 && zr.Left < cur.Right - 4;
                if (!overlap) continue;
                double dy = (zr.Y + zr.Height / 2) - (cur.Y + cur.Height / 2);
                // Negative dy means above. With the current center at y 540, zones centered at 270
                // and 100 are both above, and 270 wins as the nearest.
                if (dir == 2 && dy < 0 || dir == 3 && dy > 0)
                    if (Math.Abs(dy) < best)
                    {
                        best = Math.Abs(dy);
                        targetZone = z;
                    }
            }
        }

        if (targetZone >= 0)
            SnapWindow(target, zones[targetZone]);
    }
    // -------- 热键注册 --------
    private void RegisterHotkeys()
    {
        var log = new StringBuilder();
        // 选预设：依次尝试 Alt、Ctrl+Alt、Alt+Shift + 数字
        int presetCombo = -1;
        for (int i = 0; i < Layouts.Presets.Length; i++)
        {
            // The loop variable is copied so each hotkey lambda captures its own preset index.
            int idx = i;
            // Virtual-key codes 0x31 upward are the digit keys, so preset 0 is bound to key 1.
            uint vk = (uint)(0x30 + i + 1);
            // 挨个试，取第一个注册成功的写法，结果写进 hotkeys.log
            int combo = -1;
            // Each modifier combination uses its own ID range (100, 140 and 150 plus i), so
            // fallback registrations never reuse an ID.
            if (_hotkeys.Register(100 + i, HotkeyManager.MOD_ALT | HotkeyManager.MOD_NOREPEAT, vk, () => SelectPreset(idx))) combo = 0;
            else if (_hotkeys.Register(140 + i, HotkeyManager.MOD_CONTROL | HotkeyManager.MOD_ALT | HotkeyManager.MOD_NOREPEAT, vk, () => SelectPreset(idx))) combo = 1;
            else if (_hotkeys.Register(150 + i, HotkeyManager.MOD_ALT | HotkeyManager.MOD_SHIFT | HotkeyManager.MOD_NOREPEAT, vk, () => SelectPreset(idx))) combo = 2;
            if (combo < 0)
            {
                log.AppendLine($"布局热键 {i + 1}: 注册失败");
                continue;
            }
            // Combines per-preset results: Alt for presets 1 to 3 and Ctrl+Alt for 4 gives 0, 0, 0
            // and then 3, and 3 stays because it never equals a single combo.
            presetCombo = PresetComboUsed switch { -2 => combo, -1 => combo, var p when p == combo => p, _ => 3 };
            PresetComboUsed = presetCombo;
            log.AppendLine($"布局热键 {i + 1}: {(combo == 0 ? "Alt" : combo == 1 ? "Ctrl+Alt" : "Alt+Shift")}+{i + 1}");
        }
        // 一个都没注册上时为 -1
        PresetComboUsed = presetCombo;
        // Toggling through the Paused property also hides the overlay when pausing, before
        // listeners are notified.
        log.AppendLine($"Win+Esc: {_hotkeys.Register(114, HotkeyManager.MOD_WIN | HotkeyManager.MOD_NOREPEAT, 27, () => { Paused = !Paused; PauseChanged?.Invoke(); })}");
        // 移动窗口：优先 Win+方向键，注册不上时改用 Win+Alt+方向键。
        bool leftOk = _hotkeys.Register(110, HotkeyManager.MOD_WIN | HotkeyManager.MOD_NOREPEAT, 0x25, () => MoveFocusedWindow(0));
        // Each arrow direction falls back on its own, so some can use Win and others Win+Alt.
        if (!leftOk) { leftOk = _hotkeys.Register(130, HotkeyManager.MOD_WIN | HotkeyManager.MOD_ALT | HotkeyManager.MOD_NOREPEAT, 0x25, () => MoveFocusedWindow(0)); if (leftOk) MoveUsesAltFallback = true; }
        log.AppendLine($"Win+Left(备用 Win+Alt+Left): {leftOk}");
        bool rightOk = _hotkeys.Register(111, HotkeyManager.MOD_WIN | HotkeyManager.MOD_NOREPEAT, 0x27, () => MoveFocusedWindow(1));
        if (!rightOk) { rightOk = _hotkeys.Register(131, HotkeyManager.MOD_WIN | HotkeyManager.MOD_ALT | HotkeyManager.MOD_NOREPEAT, 0x27, () => MoveFocusedWindow(1)); if (rightOk) MoveUsesAltFallback = true; }
        log.AppendLine($"Win+Right(备用 Win+Alt+Right): {rightOk}");
        bool upOk = _hotkeys.Register(112, HotkeyManager.MOD_WIN | HotkeyManager.MOD_NOREPEAT, 0x26, () => MoveFocusedWindow(2));
        if (!upOk) { upOk = _hotkeys.Register(132, HotkeyManager.MOD_WIN | HotkeyManager.MOD_ALT | HotkeyManager.MOD_NOREPEAT, 0x26, () => MoveFocusedWindow(2)); if (upOk) MoveUsesAltFallback = true; }
        log.AppendLine($"Win+Up(备用 Win+Alt+Up): {upOk}");
        bool downOk = _hotkeys.Register(113, HotkeyManager.MOD_WIN | HotkeyManager.MOD_NOREPEAT, 0x28, () => MoveFocusedWindow(3));
        if (!downOk) { downOk = _hotkeys.Register(133, HotkeyManager.MOD_WIN | HotkeyManager.MOD_ALT | HotkeyManager.MOD_NOREPEAT, 0x28, () => MoveFocusedWindow(3)); if (downOk) MoveUsesAltFallback = true; }
        log.AppendLine($"Win+Down(备用 Win+Alt+Down): {downOk}");

        // 注册结果落盘，便于诊断哪些热键可用
        try
        {
            // Writes the result under the roaming application data folder. Any I/O failure is
            // swallowed, so logging never stops startup.
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EasyPane");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "hotkeys.log"), log.ToString());
        }
        catch { }
    }

    /// <summary>
    /// The hotkey path persists the choice immediately.
    /// </summary>
    private void SelectPreset(int idx)
    {
        _settings.PresetIndex = idx;
        _settings.Save();
        PresetChanged?.Invoke();
    }

    /// <summary>
    /// Same as the hotkey path but without calling Save on the settings.
    /// </summary>
    public void SelectPresetExternal(int idx)
    {
        _settings.PresetIndex = idx;
        PresetChanged?.Invoke();
    }

    public void Dispose()
    {
        // Stopping the timer first prevents PollDrag from running during teardown; each hook
        // handle is zeroed after unhooking, so a second Dispose skips it.
        _dragTimer.Stop();
        if (_winEventHook != IntPtr.Zero) { UnhookWinEvent(_winEventHook); _winEventHook = IntPtr.Zero; }
        if (_fgEventHook != IntPtr.Zero) { UnhookWinEvent(_fgEventHook); _fgEventHook = IntPtr.Zero; }
        _hotkeys.Dispose();
        _overlay.Close();
    }
}

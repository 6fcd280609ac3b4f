/*
 * Paints layout zones across the whole virtual desktop in a borderless, transparent window. Once
 * the native handle exists, extended styles make it pass mouse input through and never take
 * activation. ShowZones sizes the window to the virtual screen, hands the monitor zone data to the
 * inner ZoneLayer and shows it; UpdateHover then lets the layer highlight the zone under a
 * physical cursor point. SetData resets the hover state, so ShowZones must precede hover updates
 * for a new drag.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using EasyPane.Core;
using EasyPane.Native;

namespace EasyPane.UI;

/// <summary>
/// Full-desktop-bounds, click-through, topmost window that temporarily paints the
/// selected layout's zone geometry.
/// </summary>
internal sealed class OverlayWindow : Window
{
    private const int WsExTopmost = 0x00000008;

    private readonly ZoneLayer _layer = new ZoneLayer();

    public OverlayWindow()
    {
        AllowsTransparency = true;
        WindowStyle = WindowStyle.None;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        ShowActivated = false;
        Focusable = false;
        IsHitTestVisible = false;
        Background = Brushes.Transparent;
        Content = _layer;

        // Extended styles need a native handle, which only exists from SourceInitialized on.
        SourceInitialized += (_, _) => MakeClickThrough();
    }

    private void MakeClickThrough()
    {
        var hwnd = new WindowInteropHelper(this).Handle;
        int ex = NativeMethods.GetWindowLong(hwnd, NativeMethods.GWL_EXSTYLE);
        NativeMethods.SetWindowLong(hwnd, NativeMethods.GWL_EXSTYLE,
            ex | NativeMethods.WS_EX_TRANSPARENT | NativeMethods.WS_EX_TOOLWINDOW |
            NativeMethods.WS_EX_NOACTIVATE | WsExTopmost);
    }

    public void ShowZones(List<MonitorZones> monitors, double scale, bool showNumbers)
    {
        // An empty list returns without showing the window.
        if (monitors.Count == 0) return;
        int left = NativeMethods.GetSystemMetrics(NativeMethods.SM_XVIRTUALSCREEN);
        int top = NativeMethods.GetSystemMetrics(NativeMethods.SM_YVIRTUALSCREEN);
        int width = NativeMethods.GetSystemMetrics(NativeMethods.SM_CXVIRTUALSCREEN);
        int height = NativeMethods.GetSystemMetrics(NativeMethods.SM_CYVIRTUALSCREEN);

        _layer.SetData(monitors, showNumbers);
        _layer.InvalidateVisual();

        // WPF positions are in device-independent units; a virtual-screen left of -1920 at scale
        // 1.5 becomes -1280.
        Left = left / scale;
        Top = top / scale;
        Width = width / scale;
        Height = height / scale;
        Visibility = Visibility.Visible;

        var hwnd = new WindowInteropHelper(this).Handle;
        // Reapplies the exact physical bounds and topmost order without activating the window, so
        // rounding in the scaled values cannot leave gaps.
        NativeMethods.SetWindowPos(hwnd, NativeMethods.HWND_TOPMOST,
            left, top, width, height, NativeMethods.SWP_NOACTIVATE);
    }

    /// <summary>
    /// Hidden keeps the window and its handle for the next ShowZones.
    /// </summary>
    public void HideZones() => Visibility = Visibility.Hidden;

    public void UpdateHover(Point physPoint, double scale)
    {
        _layer.UpdateHover(physPoint, scale);
    }

    private sealed class ZoneLayer : FrameworkElement
    {
        private List<MonitorZones> _monitors = new();
        private bool _showNumbers = true;
        private int _hoverMon = -1;
        private int _hoverZone = -1;

        public void SetData(List<MonitorZones> monitors, bool showNumbers)
        {
            _monitors = monitors;
            _showNumbers = showNumbers;
            _hoverMon = _hoverZone = -1;
        }

        /// <summary>
        /// Finds the first monitor whose physical work area holds the point, then converts it to
        /// that monitor's DIP space; with Work.X 1920, WorkDip.X 1280, scale 1.5 and phys.X 2070,
        /// the test point X is 150/1.5+1280=1380. A point in a gap keeps zone at -1, and one off
        /// every monitor leaves both at -1.
        /// </summary>
        public void UpdateHover(Point phys, double scale)
        {
            int mon = -1, zone = -1;
            for (int i = 0; i < _monitors.Count; i++)
            {
                var m = _monitors[i];
                if (!m.Work.Contains(phys)) continue;
                for (int z = 0; z < m.ZonesDip.Length; z++)
                {
                    var zp = new Point((phys.X - m.Work.X) / scale + m.WorkDip.X,
                                       (phys.Y - m.Work.Y) / scale + m.WorkDip.Y);
                    if (m.ZonesDip[z].Contains(zp)) { zone = z; break; }
                }
                mon = i;
                break;
            }
            // Repaints only when the hovered monitor or zone actually changes, not on every cursor
            // move.
            if (mon != _hoverMon || zone != _hoverZone)
            {
                _hoverMon = mon; _hoverZone = zone;
                InvalidateVisual();
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            var accent = (SolidColorBrush)TryFindResource("AccentBrush");
            var accentFg = (SolidColorBrush)TryFindResource("AccentFgBrush");
            var idleFill = (SolidColorBrush)TryFindResource("ZoneIdleFill");
            var idleLine = (SolidColorBrush)TryFindResource("ZoneIdleLine");

            for (int i = 0; i < _monitors.Count; i++)
            {
                var m = _monitors[i];
                dc.DrawRoundedRectangle(null, new Pen(accent, 1.5), m.WorkDip, 6, 6);

                for (int z = 0; z < m.ZonesDip.Length; z++)
                {
                    var r = m.ZonesDip[z];
                    // Shrinks each side by 3 so neighbouring zones show a visible gap.
                    r.Inflate(-3, -3);
                    bool hover = i == _hoverMon && z == _hoverZone;

                    // Color is a struct, so changing A alters only this copy and leaves the
                    // resource brush unchanged.
                    var fillColor = hover ? accent.Color : idleFill.Color;
                    fillColor.A = hover ? (byte)100 : (byte)46;
                    var fill = new SolidColorBrush(fillColor);
                    if (fill.CanFreeze) fill.Freeze();

                    Pen pen;
                    if (hover)
                    {
                        pen = new Pen(accent, 2.5);
                    }
                    else
                    {
                        var lineColor = idleLine.Color;
                        lineColor.A = 160;
                        pen = new Pen(new SolidColorBrush(lineColor), 1.2);
                    }
                    if (pen.CanFreeze) pen.Freeze();

                    dc.DrawRoundedRectangle(fill, pen, r, 6, 6);

                    // Numbers are 1-based and skipped for single-zone layouts.
                    if (_showNumbers && m.ZonesDip.Length > 1)
                    {
                        var ft = new FormattedText((z + 1).ToString(), System.Globalization.CultureInfo.InvariantCulture,
                            FlowDirection.LeftToRight, new Typeface("Segoe UI"), 26,
                            hover ? accentFg : idleLine, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                        ft.TextAlignment = TextAlignment.Center;
                        // With centre alignment the X coordinate is the text's midpoint;
                        // subtracting half the height centres it vertically.
                        dc.DrawText(ft, new Point(r.X + r.Width / 2, r.Y + r.Height / 2 - ft.Height / 2));
                    }
                }
            }
        }
    }
}

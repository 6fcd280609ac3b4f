using System.Windows;

namespace EasyPane.Core;

/// <summary>
/// 一块显示器的工作区与各区域，物理像素（Work、Zones）与 DIP（WorkDip、ZonesDip）各一份。
/// </summary>
public sealed class MonitorZones
{
    public Rect Work { get; init; }
    public Rect WorkDip { get; init; }
    public Rect[] Zones { get; init; } = [];
    public Rect[] ZonesDip { get; init; } = [];
}

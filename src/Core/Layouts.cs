using System.Windows;

namespace EasyPane.Core;

/// <summary>
/// 布局预设：各区域以工作区的比例（0–1）表示。
/// </summary>
public sealed class LayoutPreset
{
    public LayoutPreset(int index, string name, params Rect[] zones)
    {
        Index = index;
        Name = name;
        Zones = zones;
    }

    public int Index { get; }
    public string Name { get; }
    public Rect[] Zones { get; }
}

public static class Layouts
{
    // 名称中英文通用；热键 Alt+1…9 依次对应，最多 9 个
    public static LayoutPreset[] Presets { get; } =
    [
        new(0, "1 : 1", new Rect(0, 0, 0.5, 1), new Rect(0.5, 0, 0.5, 1)),
        new(1, "2 : 1", new Rect(0, 0, 2 / 3.0, 1), new Rect(2 / 3.0, 0, 1 / 3.0, 1)),
        new(2, "1 : 2", new Rect(0, 0, 1 / 3.0, 1), new Rect(1 / 3.0, 0, 2 / 3.0, 1)),
        new(3, "1 : 1 : 1", new Rect(0, 0, 1 / 3.0, 1), new Rect(1 / 3.0, 0, 1 / 3.0, 1), new Rect(2 / 3.0, 0, 1 / 3.0, 1)),
        new(4, "1 : 2 : 1", new Rect(0, 0, 0.25, 1), new Rect(0.25, 0, 0.5, 1), new Rect(0.75, 0, 0.25, 1)),
        new(5, "1 + 2", new Rect(0, 0, 0.5, 1), new Rect(0.5, 0, 0.5, 0.5), new Rect(0.5, 0.5, 0.5, 0.5)),
        new(6, "2 × 2", new Rect(0, 0, 0.5, 0.5), new Rect(0.5, 0, 0.5, 0.5), new Rect(0, 0.5, 0.5, 0.5), new Rect(0.5, 0.5, 0.5, 0.5)),
    ];

    // 设置窗口的 x:Static 绑定用
    public static LayoutPreset[] All => Presets;

    // 存储的序号越界时取最近的预设
    public static LayoutPreset Get(int index) => Presets[Math.Clamp(index, 0, Presets.Length - 1)];

    /// <summary>
    /// 把预设比例换算到 work 内：工作区外沿留整条 gap，相邻区域共用边两侧各留 gap/2。
    /// </summary>
    public static Rect[] ComputeZones(Rect work, LayoutPreset preset, double gap)
    {
        return Array.ConvertAll(preset.Zones, f =>
        {
            double left = work.X + f.Left * work.Width + (f.Left <= 0 ? gap : gap / 2);
            double top = work.Y + f.Top * work.Height + (f.Top <= 0 ? gap : gap / 2);
            double right = work.X + f.Right * work.Width - (f.Right >= 1 ? gap : gap / 2);
            double bottom = work.Y + f.Bottom * work.Height - (f.Bottom >= 1 ? gap : gap / 2);
            return new Rect(left, top, Math.Max(0, right - left), Math.Max(0, bottom - top));
        });
    }
}

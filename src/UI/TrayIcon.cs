using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using EasyPane.Native;
using Forms = System.Windows.Forms;

namespace EasyPane.UI;

/// <summary>
/// 托盘图标（WinForms NotifyIcon）。右键时现取 MenuFactory 生成的 WPF 菜单，在鼠标处弹出。
/// </summary>
public sealed class TrayIcon : IDisposable
{
    private readonly Forms.NotifyIcon _icon;

    public Func<ContextMenu>? MenuFactory { get; set; }
    public Action? LeftClick { get; set; }

    public TrayIcon()
    {
        // 仓库里没有图标资源，用系统自带的应用程序图标
        _icon = new Forms.NotifyIcon
        {
            Icon = System.Drawing.SystemIcons.Application,
            Text = "易分屏 EasyPane",
        };
        _icon.MouseClick += OnMouseClick;
    }

    private void OnMouseClick(object? sender, Forms.MouseEventArgs e)
    {
        if (e.Button == Forms.MouseButtons.Left)
        {
            LeftClick?.Invoke();
            return;
        }
        if (e.Button != Forms.MouseButtons.Right || MenuFactory?.Invoke() is not { } menu) return;
        menu.Placement = PlacementMode.MousePoint;
        menu.IsOpen = true;
        // 菜单所在窗口须成为前台，点别处时菜单才会关闭
        if (PresentationSource.FromVisual(menu) is HwndSource src)
            NativeMethods.SetForegroundWindow(src.Handle);
    }

    public void SetVisible(bool visible) => _icon.Visible = visible;

    public void Dispose()
    {
        _icon.Visible = false;
        _icon.Dispose();
    }
}

/*
 * Fetches a JSON manifest from a fixed address and downloads the newer exe into a temp folder when
 * the manifest's version beats the running assembly's. CheckAsync supplies the Manifest that
 * DownloadAndPrepareRestartAsync consumes. That method then launches a cmd script which overwrites
 * the running exe and restarts it, so the caller must exit. Both methods share one HttpClient.
 */
using System.Net.Http;
using System.Reflection;
using System.Text.Json;

namespace EasyPane.Core;

// 更新走固定的下载服务器：
//   清单 {"version":"1.0.0","url":"...","notes":"..."}
internal static class UpdateService
{
    public const string ManifestUrl = "https://updates.example/static/downloads/ep-version.json";

    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(30) };

    // 编进 exe 的版本号，拿它跟远端比
    public static string CurrentVersion =>
        Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "1.0.0";

    public sealed class Manifest
    {
        public string Version { get; set; } = "";
        public string Url { get; set; } = "";
        public string Notes { get; set; } = "";
    }

    /// <summary>
    /// Returns the manifest only when its version is newer. Any exception, such as a network or
    /// JSON error, also yields null, so a null result does not distinguish "up to date" from "check
    /// failed".
    /// </summary>
    public static async Task<Manifest?> CheckAsync()
    {
        try
        {
            var json = await Http.GetStringAsync(ManifestUrl).ConfigureAwait(false);
            var m = JsonSerializer.Deserialize<Manifest>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            if (m == null || string.IsNullOrWhiteSpace(m.Version) || string.IsNullOrWhiteSpace(m.Url)) return null;
            return Version.TryParse(m.Version, out var remote)
                && remote > Assembly.GetExecutingAssembly().GetName().Version ? m : null;
        }
        catch { return null; }
    }

    // 下载新版并起一条静默流程脚本：等当前进程退 → 覆盖 exe → 重启。返回脚本路径，调用方负责退出程序。
    public static async Task<string> DownloadAndPrepareRestartAsync(Manifest m, IProgress<double>? pct = null)
    {
        // 只走 https：明文 http 下载的 exe 可能在半路被换掉
        if (!Uri.TryCreate(m.Url, UriKind.Absolute, out var url) || url.Scheme != Uri.UriSchemeHttps)
            throw new HttpRequestException("update url is not https: " + m.Url);
        var dir = Path.Combine(Path.GetTempPath(), "EasyPane-update");
        Directory.CreateDirectory(dir);
        var target = Path.Combine(dir, "EasyPane.exe");

        using var resp = await Http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead)
                                   .ConfigureAwait(false);
        resp.EnsureSuccessStatusCode();
        // This is -1 when the server sends no length, and then no progress is reported.
        var total = resp.Content.Headers.ContentLength ?? -1L;
        await using (var src = await resp.Content.ReadAsStreamAsync().ConfigureAwait(false))
        await using (var dst = new FileStream(target, FileMode.Create, FileAccess.Write))
        {
            var buf = new byte[81920];
            long read = 0;
            int n;
            while ((n = await src.ReadAsync(buf).ConfigureAwait(false)) > 0)
            {
                await dst.WriteAsync(buf.AsMemory(0, n)).ConfigureAwait(false);
                read += n;
                // Progress is a percentage, so 40960 of 81920 bytes reports 50.0.
                if (total > 0) pct?.Report(read * 100.0 / total);
            }
        }

        // 用 cmd.exe 静默替换:
        // chcp 65001 让 cmd 按 UTF-8 读后面的路径（脚本是 UTF-8 写的）
        // ping 等待进程退出 → taskkill → copy 覆盖 → 启动新版 → 删自身（%~f0 是批处理自身路径）
        var exe = Environment.ProcessPath ?? System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName!;
        var cmd = Path.Combine(dir, "update.cmd");
        // With three pings about a second apart, the script waits roughly two seconds for the
        // caller to exit. It then force-kills every process named EasyPane.exe before copying over
        // the exe.
        File.WriteAllText(cmd, "@echo off\r\nchcp 65001 >nul\r\nping 127.0.0.1 -n 3 >nul\r\ntaskkill /f /im EasyPane.exe >nul 2>&1\r\n"
            + $"copy /y \"{target}\" \"{exe}\"\r\n"
            + $"start \"\" \"{exe}\"\r\ndel \"%~f0\"\r\n");
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(cmd)
        { UseShellExecute = true, CreateNoWindow = true });
        return cmd;
    }
}

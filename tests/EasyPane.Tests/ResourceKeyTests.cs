using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace EasyPane.Tests;

/// <summary>
/// Switching language or theme swaps one dictionary for its twin: both must hold every key the
/// code looks up, or the UI shows a key (or fails on a null brush) in one of them.
/// </summary>
public sealed class ResourceKeyTests
{
    private static readonly string Src = FindSrc();

    private static string FindSrc()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "src", "EasyPane.csproj"))) dir = dir.Parent!;
        return Path.Combine(dir.FullName, "src");
    }

    private static HashSet<string> Keys(string file)
    {
        XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
        return XDocument.Load(Path.Combine(Src, file)).Root!.Elements()
            .Select(e => (string?)e.Attribute(x + "Key")).OfType<string>().ToHashSet();
    }

    [Fact]
    public void DictionaryPairsHoldEveryKeyTheCodeLooksUp()
    {
        var lookup = new Regex(@"\b(?:S|L|TryFindResource)\(""(\w+)""\)|DynamicResource (\w+)");
        var used = Directory.EnumerateFiles(Src, "*.*", SearchOption.AllDirectories)
            .Where(f => f.EndsWith(".cs") || f.EndsWith(".xaml"))
            .SelectMany(f => lookup.Matches(File.ReadAllText(f)))
            .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value)
            .ToHashSet();

        var zh = Keys("UI/Strings.zh.xaml");
        var light = Keys("Themes/Light.xaml");
        Assert.Equal(zh.Order(), Keys("UI/Strings.en.xaml").Order());
        Assert.Equal(light.Order(), Keys("Themes/Dark.xaml").Order());
        Assert.Empty(used.Except(zh).Except(light));
        Assert.Contains("msg_already_running", used);
    }
}

using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace Program.Tests.Velbe;

/// <summary>
/// The windows read their texts by key (FindResource, SetResourceReference, DynamicResource), which
/// throws or shows nothing when a language lacks the key; the hand-setting sliders find the joint
/// by comparing a label with the joint names, so two equal names would write to both joints.
/// </summary>
public class LanguageDictionaryTests
{
    private static readonly string Src = FindSrc();

    private static string FindSrc()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir.FullName, "003_VelbeDor")))
            dir = dir.Parent!;
        return Path.Combine(dir.FullName, "003_VelbeDor", "src");
    }

    private static IEnumerable<string> SourceFiles() =>
        Directory.EnumerateFiles(Src, "*", SearchOption.AllDirectories)
            .Where(f => (f.EndsWith(".cs") || f.EndsWith(".xaml")) && !f.Contains($"{Path.DirectorySeparatorChar}obj{Path.DirectorySeparatorChar}"));

    [Theory]
    [InlineData("zh-CN")]
    [InlineData("en-US")]
    [InlineData("ja-JP")]
    public void Language_holds_every_key_read_and_distinct_joint_names(string language)
    {
        XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
        var texts = XDocument.Load(Path.Combine(Src, "Languages", language + ".xaml")).Root!.Elements()
            .ToDictionary(e => (string)e.Attribute(x + "Key")!, e => e.Value);
        // Keys that another dictionary (styles in App.xaml, a control's own resources) defines.
        var otherKeys = SourceFiles().Where(f => f.EndsWith(".xaml") && !f.Contains("Languages"))
            .SelectMany(f => Regex.Matches(File.ReadAllText(f), "x:Key=\"(\\w+)\"").Select(m => m.Groups[1].Value)).ToHashSet();
        var read = SourceFiles()
            .SelectMany(f => Regex.Matches(File.ReadAllText(f), "(?:FindResource\\(|DynamicResource )\"?([A-Z]\\w+_\\w+)").Select(m => m.Groups[1].Value))
            .Where(k => !otherKeys.Contains(k)).ToHashSet();

        Assert.Empty(read.Where(k => !texts.ContainsKey(k)));
        var joints = new[] { "Thumb", "Index", "Middle", "Ring", "Pinky" }
            .SelectMany(f => new[] { 1, 2, 3 }.Select(n => texts[$"HandSetting_{f}{n}"])).ToList();
        Assert.Equal(15, joints.Distinct().Count());
    }
}

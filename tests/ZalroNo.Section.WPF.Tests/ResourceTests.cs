using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace ZalroNo.Section.WPF.Tests;

public class ResourceTests
{
    private static readonly Regex Named = new(@"\{(?:Static|Dynamic)Resource\s+(?:ResourceKey=)?([^\s{},]+)");
    private static readonly Regex Keyed = new("x:Key=\"([^\"]+)\"");
    private static readonly Regex Merged = new("<ResourceDictionary Source=\"([^\"]+)\"");
    private static readonly Regex LeftOut = new("<Page Remove=\"([^\"]+)\"");
    // ZalroNoTheme writes these into the application's resources when the main window applies the theme.
    private static readonly Regex WrittenByTheme = new(@"(?:SetBrush\(\w+,\s*|\br\[)""([^""]+)""");

    /// <summary>Every resource key that the XAML of the program (022) and its controls (015) names is defined: in the
    /// same file, in a dictionary App.xaml merges, or by the theme code; a missing StaticResource throws when the view loads.</summary>
    [Fact]
    public void EveryResourceTheProgramsXamlNamesIsDefined()
    {
        var root = Path.GetFullPath(Path.Combine(HereDirectory(), "..", ".."));
        var app = Path.Combine(root, "022_ZalroNoSectionWPF", "src", "App.xaml");
        var defined = Merged.Matches(File.ReadAllText(app))
            .SelectMany(source => Keyed.Matches(File.ReadAllText(Path.Combine(Path.GetDirectoryName(app)!, source.Groups[1].Value))))
            .Concat(WrittenByTheme.Matches(File.ReadAllText(Path.Combine(root, "015_ZalroNoUI", "src", "ZalroNoTheme.cs"))))
            .Select(match => match.Groups[1].Value)
            .ToHashSet();

        var missing = new[] { "022_ZalroNoSectionWPF", "015_ZalroNoUI" }.SelectMany(part =>
        {
            var project = Directory.GetFiles(Path.Combine(root, part), "*.csproj").Single();
            var leftOut = LeftOut.Matches(File.ReadAllText(project))
                .Select(match => Path.GetFullPath(Path.Combine(root, part, match.Groups[1].Value.Replace('\\', '/'))))
                .ToHashSet();
            return Directory.EnumerateFiles(Path.Combine(root, part, "src"), "*.xaml", SearchOption.AllDirectories)
                .Where(file => !leftOut.Contains(file))
                .SelectMany(file =>
                {
                    var text = File.ReadAllText(file);
                    var local = Keyed.Matches(text).Select(match => match.Groups[1].Value).ToHashSet();
                    return Named.Matches(text).Select(match => match.Groups[1].Value)
                        .Where(key => !local.Contains(key) && !defined.Contains(key))
                        .Select(key => $"{key} ({Path.GetRelativePath(root, file)})");
                });
        }).Distinct().ToList();

        Assert.Empty(missing);
    }

    private static string HereDirectory([CallerFilePath] string path = "") => Path.GetDirectoryName(path)!;
}

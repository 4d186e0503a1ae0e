using System.Collections;
using System.Reflection;
using System.Resources;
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

    private static readonly Regex Supplied = new(@"HostFallback\.SupplyMissing\(this,\s*(\w+),([^;]+)\);");
    private static readonly Regex Quoted = new("\"([^\"]+)\"");

    /// <summary>Every key a control asks HostFallback to supply is defined in the dictionary its pack URI names, and that
    /// dictionary is compiled into the assembly the URI names (HostFallback throws on a missing dictionary or key).</summary>
    [Fact]
    public void EveryKeyTheHostFallbacksSupplyIsInTheDictionaryTheirUriNames()
    {
        var root = Path.GetFullPath(Path.Combine(HereDirectory(), "..", ".."));
        var calls = Directory.GetDirectories(root, "0*_*")
            .SelectMany(part => Directory.EnumerateFiles(Path.Combine(part, "src"), "*.cs", SearchOption.AllDirectories))
            .Select(File.ReadAllText)
            .SelectMany(text => Supplied.Matches(text).Select(call =>
            {
                var uri = Regex.Match(text, call.Groups[1].Value + @" = new\(\s*""pack://application:,,,/([^;]+);component/([^""]+)""");
                return (Assembly: uri.Groups[1].Value, Path: uri.Groups[2].Value,
                    Keys: Quoted.Matches(call.Groups[2].Value).Select(key => key.Groups[1].Value).ToList());
            }))
            .ToList();
        Assert.Equal(3, calls.Count);

        var missing = calls.SelectMany(call =>
        {
            using var reader = new ResourceReader(Assembly.Load(call.Assembly).GetManifestResourceStream(call.Assembly + ".g.resources")!);
            var compiled = reader.Cast<DictionaryEntry>().Select(entry => (string)entry.Key).ToHashSet();
            var project = Directory.GetDirectories(root).Select(part => Path.Combine(part, call.Assembly + ".csproj")).Single(File.Exists);
            var linked = Regex.Match(File.ReadAllText(project), $"Update=\"([^\"]+)\" Link=\"{Regex.Escape(call.Path)}\"");
            var source = Path.Combine(Path.GetDirectoryName(project)!, linked.Success ? linked.Groups[1].Value : call.Path);
            var keys = Keyed.Matches(File.ReadAllText(source)).Select(match => match.Groups[1].Value).ToHashSet();
            return call.Keys.Where(key => !keys.Contains(key)).Select(key => $"{key} ({call.Path})")
                .Concat(compiled.Contains(Path.ChangeExtension(call.Path, ".baml").ToLowerInvariant()) ? [] : [$"{call.Assembly}: {call.Path}"]);
        }).ToList();

        Assert.Empty(missing);
    }

    private static string HereDirectory([CallerFilePath] string path = "") => Path.GetDirectoryName(path)!;
}

using System.Collections;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SharedTests;

namespace ZalroNo.Section.WPF.Tests;

public class ResourceTests
{
    private static readonly Regex Named = new(@"\{(?:Static|Dynamic)Resource\s+(?:ResourceKey=)?([^\s{},]+)");
    private static readonly Regex Keyed = new("x:Key=\"([^\"]+)\"");
    private static readonly Regex Merged = new("<ResourceDictionary Source=\"([^\"]+)\"");
    private static readonly Regex LeftOut = new("<(?:Page|Compile) Remove=\"([^\"]+)\"");
    // ZalroNoTheme and DomainColors write these into the application's resources when the main window applies the theme.
    private static readonly Regex WrittenByTheme = new(@"(?:SetBrush\(\w+,\s*|\br\[|\bresources\[)""([^""]+)""(?:\]\s*=[^=]|,)");
    // What C# reads with FindResource (which throws on a missing key), straight or through a field (the What's-new
    // window's themed brushes, the command palette's row icons), and the tokens DomainColors reads (it throws too).
    private static readonly Regex FoundInCode = new(@"(?<!Try)FindResource\(""(?<key>[^""]+)""\)|\bToken\(\w+,\s*""(?<key>[^""]+)""|\(""ReleaseNotes\.\w+"",\s*""(?<key>[^""]+)""\)|(?:NavItem|Action|CommandPaletteItem)\(\s*""[^""]*"",\s*(?:\w+,\s*)?""(?<key>[^""]+)""");

    /// <summary>Every resource key that the XAML of the program (ZalroNo.Section.WPF) and its controls (ZalroNo.UI) names is defined: in the
    /// same file, in a dictionary App.xaml merges, or by the theme code; a missing StaticResource throws when the view loads.</summary>
    [Fact]
    public void EveryResourceTheProgramsXamlNamesIsDefined()
    {
        var root = Root();
        var defined = Defined(root);
        var missing = new[] { "ZalroNo.Section.WPF", "ZalroNo.UI" }.SelectMany(part => Sources(root, part, "*.xaml")
            .SelectMany(file =>
            {
                var text = File.ReadAllText(file);
                var local = Keyed.Matches(text).Select(match => match.Groups[1].Value).ToHashSet();
                return Named.Matches(text).Select(match => match.Groups[1].Value)
                    .Where(key => !local.Contains(key) && !defined.Contains(key))
                    .Select(key => $"{key} ({Path.GetRelativePath(root, file)})");
            })).Distinct().ToList();

        Assert.Empty(missing);
    }

    /// <summary>Every resource key that the C# of the program (ZalroNo.Section.WPF) and the parts it uses (ZalroNo.UI, ZalroNo.Desktop, ZalroNo.Section.Core) finds with
    /// FindResource (or DomainColors as a token) is defined as the XAML's are (a code-behind's own XAML counts as its file); a missing one throws
    /// where the code reads it, e.g. the What's-new window's constructor.</summary>
    [Fact]
    public void EveryResourceTheProgramsCodeFindsIsDefined()
    {
        var root = Root();
        var defined = Defined(root);
        var missing = new[] { "ZalroNo.Section.WPF", "ZalroNo.UI", "ZalroNo.Desktop", "ZalroNo.Section.Core" }
            .SelectMany(part => Sources(root, part, "*.cs"))
            .SelectMany(file =>
            {
                var xaml = file.EndsWith(".xaml.cs") ? file[..^3] : "";
                var local = File.Exists(xaml) ? Keyed.Matches(File.ReadAllText(xaml)).Select(match => match.Groups[1].Value).ToHashSet() : [];
                return FoundInCode.Matches(File.ReadAllText(file)).Select(match => match.Groups["key"].Value)
                    .Where(key => !local.Contains(key) && !defined.Contains(key))
                    .Select(key => $"{key} ({Path.GetRelativePath(root, file)})");
            }).Distinct().ToList();

        Assert.Empty(missing);
    }

    /// <summary>The keys the dictionaries App.xaml merges define and those the theme code writes.</summary>
    private static HashSet<string> Defined(string root)
    {
        var app = Path.Combine(root, "ZalroNo.Section.WPF", "src", "App.xaml");
        return Merged.Matches(File.ReadAllText(app))
            .SelectMany(source => Keyed.Matches(File.ReadAllText(Path.Combine(Path.GetDirectoryName(app)!, source.Groups[1].Value))))
            .Concat(new[] { Path.Combine("ZalroNo.UI", "src", "ZalroNoTheme.cs"), Path.Combine("ZalroNo.Section.WPF", "src", "Themes", "DomainColors.cs") }
                .SelectMany(file => WrittenByTheme.Matches(File.ReadAllText(Path.Combine(root, file)))))
            .Select(match => match.Groups[1].Value)
            .ToHashSet();
    }

    /// <summary>A part's source files of the pattern that its project compiles (the ones it removes are left out).</summary>
    private static IEnumerable<string> Sources(string root, string part, string pattern)
    {
        var project = Directory.GetFiles(Path.Combine(root, part), "*.csproj").Single();
        var leftOut = LeftOut.Matches(File.ReadAllText(project))
            .Select(match => Path.GetFullPath(Path.Combine(root, part, match.Groups[1].Value.Replace('\\', '/'))))
            .ToHashSet();
        return Directory.EnumerateFiles(Path.Combine(root, part, "src"), pattern, SearchOption.AllDirectories)
            .Where(file => !leftOut.Contains(file));
    }

    private static readonly Regex Supplied = new(@"HostFallback\.SupplyMissing\(this,\s*(\w+),([^;]+)\);");
    private static readonly Regex Quoted = new("\"([^\"]+)\"");

    /// <summary>Every key a control asks HostFallback to supply is defined in the dictionary its pack URI names, and that
    /// dictionary is compiled into the assembly the URI names (HostFallback throws on a missing dictionary or key).</summary>
    [Fact]
    public void EveryKeyTheHostFallbacksSupplyIsInTheDictionaryTheirUriNames()
    {
        var root = Root();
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

    // SegmentedChoiceBinding's Bind and BindWithNone, called or used as an extension, with the group, the none segment's
    // constant, and the property path of the value shown (the explicit type argument, where given, names the enum).
    private static readonly Regex EnumBound = new(@"(?:SegmentedChoiceBinding\.Bind(?:<(?<type>\w+)>)?\(\s*(?<group>[\w.]+),|SegmentedChoiceBinding\.BindWithNone\(\s*(?<group>[\w.]+),\s*(?<none>\w+),|(?<group>[\w.]+?)!?\.Bind(?:<(?<type>\w+)>)?\()\s*(?:this|RefusedEditBinding)\.WhenAnyValue\((?:\w+,\s*)?\w+\s*=>\s*\w+\.(?:ViewModel!?\.)?(?<path>[\w.]+)\)");
    private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

    /// <summary>Every segmented group the program (ZalroNo.Section.WPF) binds to an enum declares its segments inline, each valued with a
    /// member of that enum (or the none segment's value); SegmentedChoiceBinding throws as the view activates otherwise.</summary>
    [Fact]
    public void EverySegmentedGroupBoundToAnEnumDeclaresSegmentsNamingItsMembers()
    {
        var root = Root();
        var xamls = Sources(root, "ZalroNo.Section.WPF", "*.xaml").ToDictionary(file => file, XDocument.Load);
        var program = Assembly.Load("ZalroNo.Section.WPF");
        var types = program.GetReferencedAssemblies().Where(name => name.Name!.StartsWith("ZalroNo.")).Select(Assembly.Load).Prepend(program)
            .SelectMany(BindingWalker.Loadable).ToList();
        var calls = Sources(root, "ZalroNo.Section.WPF", "*.xaml.cs").SelectMany(file => EnumBound.Matches(File.ReadAllText(file))
            .Select(call => (File: file, Group: call.Groups["group"].Value, Type: call.Groups["type"].Value, None: call.Groups["none"].Value, Path: call.Groups["path"].Value)))
            .ToList();
        var faults = calls.SelectMany(call =>
        {
            var own = xamls[call.File[..^3]];
            var name = call.Group.Split('.')[^1];
            var groups = (call.Group.Contains('.') ? xamls.Values.ToList() : [own]).SelectMany(xaml => xaml.Descendants())
                .Where(element => element.Name.LocalName == "SegmentedRadioGroup" && (string?)element.Attribute(X + "Name") == name).ToList();
            var shown = call.Type != "" ? types.Single(type => type.IsEnum && type.Name == call.Type)
                : call.Path.Split('.').Aggregate(types.Single(type => type.Name == ((string)own.Root!.Attribute(X + "TypeArguments")!).Split(':')[^1]),
                    (type, property) => type.GetProperty(property)!.PropertyType);
            var members = Enum.GetNames(Nullable.GetUnderlyingType(shown) ?? shown);
            var none = call.None == "" ? null : Regex.Match(File.ReadAllText(call.File), $@"\b{call.None} = ""([^""]+)""").Groups[1].Value;
            var at = $"{call.Group} ({Path.GetRelativePath(root, call.File)})";
            return groups.Count == 0 ? [$"{at}: no such group"] : groups.SelectMany(group =>
            {
                var values = group.Elements().Where(item => item.Name.LocalName == "SegmentedItem").Select(item => (string?)item.Attribute("Value")).ToList();
                return values.Count == 0 ? [$"{at}: no segments"]
                    : values.Where(value => value != none && !members.Contains(value)).Select(value => $"{at}: {value} is no {shown.Name} member");
            });
        }).ToList();

        Assert.Empty(faults);
    }

    // A code-behind setting a group's value (to the statement's end) or reading it back (a WhenAnyValue on it or its
    // UserSelectionChanged, to the subscription's end), and code filling a group's segments itself.
    private static readonly Regex StringValued = new(@"(?<group>\w+)\.SelectedValue\s*=(?!=)(?<set>[^;]*)|(?<group>\w+)(?:\.SelectedValue\)|(?:\.Events\(\))?\.UserSelectionChanged)(?<read>[\s\S]*?)(?:\.DisposeWith\(|\n\s*\};)");
    private static readonly Regex Compared = new(@"[!=]=\s*""([^""]*)""");
    private static readonly Regex Filled = new(@"\b(?!SegmentedChoiceBinding\.)(?<group>\w+)\.(?:ItemsSource|BindOptions)\b|BindOptions<[^>]+>\(\s*(?:[\w.]+\.)?(?<group>\w+),");
    private static readonly Regex Comment = new(@"^\s*//.*$", RegexOptions.Multiline);

    /// <summary>Every segmented group of the program (ZalroNo.Section.WPF) and its controls (ZalroNo.UI) that no code fills and whose value a
    /// code-behind sets or reads as a string declares its segments inline (an empty group offers nothing to pick), and
    /// each string the code sets it to or compares its value with is a declared segment value.</summary>
    [Fact]
    public void EverySegmentedGroupItsCodeValuesAsAStringDeclaresTheSegmentsTheCodeNames()
    {
        var root = Root();
        var (xamls, codes) = XamlAndCode(root);
        var filled = codes.Values.SelectMany(code => Filled.Matches(code)).Select(match => match.Groups["group"].Value).ToHashSet();
        // The groups valued by the view model's rows (the strand pattern's alternatives and rungs, the section panel's
        // property columns), which nothing hands to them as segments: left out.
        string[] fromRows = ["StrandAlternatives", "StrandRungs", "PropertyColumnChoice"];

        var touches = codes.SelectMany(code => StringValued.Matches(code.Value).Select(touch =>
        {
            var name = touch.Groups["group"].Value;
            var strings = touch.Groups["set"].Success ? Quoted.Matches(touch.Groups["set"].Value) : Compared.Matches(touch.Groups["read"].Value);
            return (Name: name, At: Path.GetRelativePath(root, code.Key), Strings: strings.Select(match => match.Groups[1].Value),
                Groups: GroupsNamed(xamls, code.Key, name));
        })).Where(touch => touch.Groups.Count > 0 && !filled.Contains(touch.Name) && !fromRows.Contains(touch.Name)).ToList();
        var faults = touches.SelectMany(touch => touch.Groups.SelectMany(group =>
        {
            var values = group.Elements().Where(item => item.Name.LocalName == "SegmentedItem").Select(item => (string?)item.Attribute("Value")).ToList();
            return values.Count == 0 ? [$"{touch.Name} ({touch.At}): no segments"]
                : touch.Strings.Where(value => !values.Contains(value)).Select(value => $"{touch.Name} ({touch.At}): {value} is no segment");
        })).Distinct().ToList();

        Assert.Empty(faults);
    }

    private static readonly XNamespace D = "http://schemas.microsoft.com/expression/blend/2008";
    private static readonly Regex BindsViewModel = new(@"WhenAnyValue\(\w+ => \w+\.ViewModel\)\s*\.BindTo\(this, \w+ => \w+\.DataContext\)");

    /// <summary>Every binding path of the program's views (ZalroNo.Section.WPF) names a property chain of its data context's type, as
    /// BindingWalker walks them from each view's own context: its design-time context, or its view model where its
    /// code-behind binds that to its DataContext (WPF shows nothing for a path no property answers, and throws on a
    /// read-only one a target writes back to).</summary>
    [Fact]
    public void EveryViewBindingNamesAPropertyOfItsDataContext()
    {
        var root = Root();
        var views = Sources(root, "ZalroNo.Section.WPF", "*.xaml").ToDictionary(file => file, file => XDocument.Load(file).Root!);
        var walker = new BindingWalker(Assembly.Load("ZalroNo.Section.WPF"), views);
        var roots = views.ToDictionary(view => view.Key, view => (string?)view.Value.Attribute(D + "DataContext") is { } design
            ? walker.TypeOf(view.Value, Regex.Match(design, @"DesignInstance\s+(?:Type=)?([\w:]+)").Groups[1].Value)
            : (string?)view.Value.Attribute(X + "TypeArguments") is { } model && File.Exists(view.Key + ".cs") && BindsViewModel.IsMatch(File.ReadAllText(view.Key + ".cs"))
                ? walker.TypeOf(view.Value, model) : null);
        var faults = walker.Faults(roots);
        // Bound paths no member holds (the member drawing's no-load label, the drawing key's open state and crack
        // source, the elevation's and the η chart's markers, the plan's readouts, the pickers' open and folded states):
        // WPF leaves them empty.
        string[] unheld = ["Drawing.NoLoadActsLabel", "IsDrawingKeyOpen", "Drawing.CrackSource.Method", "Drawing.DepartureSections",
            "Drawing.ArrivalSections", "Drawing.TendonLayout.Freedom", "Drawing.TendonLayout.Stage", "Selection.Load", "Drawing.EtaChart", "CanCutBlockAt", "RequestCheck", "SectionPicking",
            "Near.Section", "Selection.EffectivePrestress", "Generation.ConcreteAge", "Strength", "Drawing.ReadingAxes",
            "Drawing.PickedCuts", "Drawing.PickedCutBlocks", "Drawing.Inspector.RemoveToolTip", "Selection.Load.IsOpen",
            "Selection.Chrome.FoldReason", "Selection.Chrome.Folded", "Drawing.UnmappedReadings"];

        Assert.Empty(faults.Where(fault => !unheld.Contains(fault.Split(':')[0])));
    }

    /// <summary>Every segmented group of the program (ZalroNo.Section.WPF) and its controls (ZalroNo.UI) that its XAML or a code-behind fills
    /// through ItemsSource values its segments: a SelectedValuePath on the group or set where it is filled, or set by
    /// SegmentedChoiceBinding.BindOptions for the groups it fills; a segment without a value can be neither shown nor picked.
    /// A group valued by a member of its items (a path other than ".") shows them through an item template, or its segments
    /// read as the records' text.</summary>
    [Fact]
    public void EverySegmentedGroupFilledThroughItemsSourceHasAValuePath()
    {
        var root = Root();
        var (xamls, codes) = XamlAndCode(root);
        var fills = codes.SelectMany(code => Filled.Matches(code.Value).Select(fill => (Name: fill.Groups["group"].Value,
                ByShared: fill.Value.Contains("BindOptions"), Code: code.Value, Groups: GroupsNamed(xamls, code.Key, fill.Groups["group"].Value))))
            .Concat(xamls.Values.SelectMany(xaml => xaml.Descendants()).Where(group => group.Name.LocalName == "SegmentedRadioGroup" && group.Attribute("ItemsSource") is not null)
                .Select(group => (Name: (string)group.Attribute(X + "Name")!, ByShared: false, Code: "", Groups: new List<XElement> { group })))
            .Where(fill => fill.Groups.Count > 0).ToList();
        var faults = fills.Where(fill => !(fill.ByShared || fill.Code.Contains($"{fill.Name}.SelectedValuePath =")
                || fill.Groups.All(group => group.Attribute("SelectedValuePath") is not null)))
            .Select(fill => fill.Name).Distinct().ToList();
        var untemplated = fills.SelectMany(fill => fill.Groups).Where(group => (string?)group.Attribute("SelectedValuePath") is { } path && path != "."
                && !group.Elements().Any(child => child.Name.LocalName == "SegmentedRadioGroup.ItemTemplate"))
            .Select(group => (string?)group.Attribute(X + "Name")).ToList();

        Assert.Empty(faults);
        Assert.Empty(untemplated);
    }

    /// <summary>The XAML of the program (ZalroNo.Section.WPF) and its controls (ZalroNo.UI), and their code-behinds with comments left out.</summary>
    private static (Dictionary<string, XDocument> Xamls, Dictionary<string, string> Codes) XamlAndCode(string root)
    {
        var parts = new[] { "ZalroNo.Section.WPF", "ZalroNo.UI" };
        return (parts.SelectMany(part => Sources(root, part, "*.xaml")).ToDictionary(file => file, XDocument.Load),
            parts.SelectMany(part => Sources(root, part, "*.xaml.cs")).ToDictionary(file => file, file => Comment.Replace(File.ReadAllText(file), "")));
    }

    /// <summary>The segmented groups of that name in a code-behind's own XAML, or else in any of them.</summary>
    private static List<XElement> GroupsNamed(Dictionary<string, XDocument> xamls, string code, string name)
    {
        IEnumerable<XElement> In(XDocument? xaml) => xaml?.Descendants()
            .Where(element => element.Name.LocalName == "SegmentedRadioGroup" && (string?)element.Attribute(X + "Name") == name) ?? [];
        var own = In(xamls.GetValueOrDefault(code[..^3])).ToList();
        return own.Count > 0 ? own : xamls.Values.SelectMany(In).ToList();
    }

    private static string Root() => Path.GetFullPath(Path.Combine(HereDirectory(), "..", ".."));

    private static string HereDirectory([CallerFilePath] string path = "") => Path.GetDirectoryName(path)!;
}

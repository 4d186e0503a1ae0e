using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SharedTests;

namespace BeamEC2.WPF.Tests;

public class ViewTests
{
    private static readonly Regex Created = new(@"(?:GetService<|new )(?<type>[\w.]+)");
    private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

    /// <summary>Every binding path of the views (BeamEC2.WPF) names a property of its data context by reflection, as
    /// BindingWalker walks them from the contexts the code names: a DataTemplate's DataType in MainView for the view it
    /// holds, a view model the code-behind sets as DataContext. WPF shows nothing for a path no member answers.</summary>
    [Fact]
    public void EveryViewBindingNamesAPropertyOfItsDataContext()
    {
        var src = Path.GetFullPath(Path.Combine(HereDirectory(), "..", "..", "BeamEC2.WPF", "src"));
        var program = typeof(AppBootstrapper).Assembly;
        var views = Directory.EnumerateFiles(src, "*.xaml", SearchOption.AllDirectories).Select(file => (File: file, Root: XDocument.Load(file).Root!))
            .Where(view => view.Root.Attribute(X + "Class") is not null)
            .ToDictionary(view => view.File, view => view.Root);
        var walker = new BindingWalker(program, views);
        string ClassOf(XElement view) => ((string)view.Attribute(X + "Class")!).Split('.')[^1];
        var templated = views.Values.Single(view => ClassOf(view) == "MainView").Descendants().Where(element => element.Name.LocalName == "DataTemplate" && element.Attribute("DataType") is not null)
            .ToDictionary(template => template.Elements().Single().Name.LocalName,
                template => walker.TypeOf(template, Regex.Match((string)template.Attribute("DataType")!, @"x:Type\s+([\w:]+)").Groups[1].Value));
        Type? ContextOf(string file)
        {
            var code = File.Exists(file + ".cs") ? File.ReadAllText(file + ".cs") : "";
            var value = Regex.Match(code, @"\bDataContext = (?<value>[^;{]+);").Groups["value"].Value.Trim();
            var created = Created.Match(Regex.IsMatch(value, @"^\w+$") ? Regex.Match(code, $@"\b{value} = [^;]+").Value : value);
            // The type the code names, as C# finds it: in the file's namespace, the ones around it, or a namespace it uses.
            var space = Regex.Match(code, @"^namespace ([\w.]+)", RegexOptions.Multiline).Groups[1].Value.Split('.');
            var spaces = space.Select((_, count) => string.Join('.', space[..(count + 1)]))
                .Concat(Regex.Matches(code, @"^using ([\w.]+);", RegexOptions.Multiline).Select(use => use.Groups[1].Value));
            return created.Success ? spaces.Select(space => program.GetType($"{space}.{created.Groups["type"].Value}")).OfType<Type>().Single()
                : templated.GetValueOrDefault(ClassOf(views[file]));
        }

        Assert.Empty(walker.Faults(views.Keys.ToDictionary(file => file, ContextOf)));
    }

    private static string HereDirectory([CallerFilePath] string path = "") => Path.GetDirectoryName(path)!;
}

using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace BeamEC2.WPF.Tests;

public class ViewTests
{
    private static readonly Regex Bound = new(@"^\{Binding\s*(?:Path=)?(?:(?<path>[\w.]+)(?=[\s,}]))?(?<rest>.*)\}$");
    private static readonly Regex Created = new(@"(?:GetService<|new )(?<type>[\w.]+)");
    private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

    /// <summary>Every binding path of the views (013) whose data context the code names (a DataTemplate's DataType in
    /// MainView, a view model the code-behind sets as DataContext) names a property of that type by reflection, and so do
    /// the paths of the views they hold that take their context, of the templates, columns and item styles of their lists
    /// (on the list's items), of templates with a DataType, of a BindingProxy's Data and of DataContext on a named element
    /// or an ancestor. WPF shows nothing for a path no member answers.</summary>
    [Fact]
    public void EveryViewBindingNamesAPropertyOfItsDataContext()
    {
        var src = Path.GetFullPath(Path.Combine(HereDirectory(), "..", "..", "013_BeamEC2WPF", "src"));
        var program = typeof(AppBootstrapper).Assembly;
        Type TypeOf(XElement at, string name)
        {
            var clr = Regex.Match(at.GetNamespaceOfPrefix(name.Split(':')[0])!.NamespaceName, "clr-namespace:([^;]+)(?:;assembly=(.+))?");
            var assembly = clr.Groups[2].Success ? Assembly.Load(clr.Groups[2].Value) : program;
            return assembly.GetType($"{clr.Groups[1].Value}.{name.Split(':')[1]}", true)!;
        }
        Type DataType(XElement template) => TypeOf(template, Regex.Match((string)template.Attribute("DataType")!, @"x:Type\s+([\w:]+)").Groups[1].Value);
        var views = Directory.EnumerateFiles(src, "*.xaml", SearchOption.AllDirectories).Select(file => (File: file, Root: XDocument.Load(file).Root!))
            .Where(view => view.Root.Attribute(X + "Class") is not null)
            .ToDictionary(view => ((string)view.Root.Attribute(X + "Class")!).Split('.')[^1]);
        var templated = views["MainView"].Root.Descendants().Where(element => element.Name.LocalName == "DataTemplate" && element.Attribute("DataType") is not null)
            .ToDictionary(template => template.Elements().Single().Name.LocalName, DataType);
        Type? ContextOf(string name)
        {
            var code = File.Exists(views[name].File + ".cs") ? File.ReadAllText(views[name].File + ".cs") : "";
            var value = Regex.Match(code, @"\bDataContext = (?<value>[^;{]+);").Groups["value"].Value.Trim();
            var created = Created.Match(Regex.IsMatch(value, @"^\w+$") ? Regex.Match(code, $@"\b{value} = [^;]+").Value : value);
            // The type the code names, as C# finds it: in the file's namespace, the ones around it, or a namespace it uses.
            var space = Regex.Match(code, @"^namespace ([\w.]+)", RegexOptions.Multiline).Groups[1].Value.Split('.');
            var spaces = space.Select((_, count) => string.Join('.', space[..(count + 1)]))
                .Concat(Regex.Matches(code, @"^using ([\w.]+);", RegexOptions.Multiline).Select(use => use.Groups[1].Value));
            return created.Success ? spaces.Select(space => program.GetType($"{space}.{created.Groups["type"].Value}")).OfType<Type>().Single()
                : templated.GetValueOrDefault(name);
        }
        var contexts = views.Keys.ToDictionary(name => name, ContextOf);

        var faults = new List<string>();
        void Check(string name, Type context, Type? items)
        {
            var view = views[name].Root;
            Type? Resolve(Type? at, string path, string rest, List<(XElement Element, Type? Context)> ancestors)
            {
                if (rest.Contains("Source={StaticResource Proxy}") && path.StartsWith("Data."))
                {
                    (at, path) = (context, path["Data.".Length..]);
                }
                // The DataContext of a named element or an ancestor of a type (the view itself where none is found).
                else if (Regex.Match(rest, @"(?:ElementName=|AncestorType=(?:\{x:Type\s+)?(?:\w+:)?)(\w+)") is { Success: true } other && path.StartsWith("DataContext."))
                {
                    var named = other.Groups[1].Value;
                    at = ancestors.LastOrDefault(up => up.Element.Name.LocalName == named || (string?)up.Element.Attribute(X + "Name") == named, ancestors[0]).Context;
                    path = path["DataContext.".Length..];
                }
                else if (rest.Contains("ElementName=") || rest.Contains("Source=") || rest.Contains("RelativeSource") || path == "")
                {
                    return null;
                }
                // "." names the item itself.
                return path.Split('.', StringSplitOptions.RemoveEmptyEntries).Aggregate(at, (type, member) =>
                {
                    if (type is null || type == typeof(object)) return null;
                    var property = type.GetProperty(member) ?? type.GetInterfaces().Select(face => face.GetProperty(member)).FirstOrDefault(found => found is not null);
                    if (property is null) faults.Add($"{name}: {path}: {type.Name} has no {member}");
                    return property is null || Loaded(property) is not { } found ? null : Nullable.GetUnderlyingType(found) ?? found;
                });
            }
            // The templates a list takes from the resources by key, and those of a selector it takes so.
            IEnumerable<XElement> Keyed(XElement holder) => holder.Attributes().Where(attribute => attribute.Name.LocalName.Contains("Template"))
                .Select(attribute => Regex.Match(attribute.Value, @"^\{StaticResource (\w+)\}$").Groups[1].Value)
                .SelectMany(key => view.Descendants().Where(resource => (string?)resource.Attribute(X + "Key") == key))
                .SelectMany(resource => resource.DescendantsAndSelf().Where(template => template.Name.LocalName == "DataTemplate").Concat(Keyed(resource)));
            void Walk(XElement element, Type? at, Type? items, List<(XElement Element, Type? Context)> ancestors)
            {
                var local = element.Name.LocalName;
                // A list's templates, columns and item styles bind to its items; a template with a DataType to that type;
                // other templates (resources, selectors) to what their user gives them.
                if (local == "DataTemplate")
                {
                    at = element.Attribute("DataType") is not null ? DataType(element)
                        : element.Parent!.Name.LocalName.EndsWith("Template") && element.Parent.Name.LocalName.Contains('.') ? items : null;
                }
                else if (local.EndsWith(".ItemContainerStyle") || Regex.IsMatch(local, @"^DataGrid\w*Column$"))
                {
                    at = items;
                }
                // An element's bound DataContext is read in its parent's context and is the context of its other bindings.
                var bindings = element.Attributes().Select(attribute => (Name: attribute.Name.LocalName, Match: Bound.Match(attribute.Value)))
                    .Where(binding => binding.Match.Success).OrderBy(binding => binding.Name != "DataContext");
                foreach (var (attribute, match) in bindings)
                {
                    var type = Resolve(at, match.Groups["path"].Value, match.Groups["rest"].Value, ancestors);
                    at = attribute == "DataContext" ? type : at;
                    if (attribute != "ItemsSource") continue;
                    items = type?.GetInterfaces().Append(type).FirstOrDefault(face => face.IsGenericType && face.GetGenericTypeDefinition() == typeof(IEnumerable<>))?.GetGenericArguments()[0];
                    // A list's shown and selected member paths name properties of its items.
                    foreach (var member in new[] { "DisplayMemberPath", "SelectedValuePath" }.Select(path => (string?)element.Attribute(path)).OfType<string>())
                    {
                        Resolve(items, member, "", ancestors);
                    }
                }
                ancestors = [.. ancestors, (element, at)];
                foreach (var template in Keyed(element))
                {
                    template.Elements().ToList().ForEach(child => Walk(child, items, null, ancestors));
                }
                // A view of the program placed here without a context of its own takes this one.
                if (element != view && at is not null && contexts.TryGetValue(local, out var own) && own is null)
                {
                    Check(local, at, items);
                }
                foreach (var child in element.Elements())
                {
                    Walk(child, at, items, ancestors);
                }
            }
            Walk(view, context, items, []);
        }
        foreach (var (name, context) in contexts)
        {
            if (context is not null) Check(name, context, null);
        }

        Assert.Empty(faults.Distinct());
    }

    /// <summary>A property's type; WPF's own types (brushes, elements) do not load where WPF is not installed, and
    /// paths through them are not followed.</summary>
    private static Type? Loaded(PropertyInfo property)
    {
        try
        {
            return property.PropertyType;
        }
        catch (FileNotFoundException)
        {
            return null;
        }
    }

    private static string HereDirectory([CallerFilePath] string path = "") => Path.GetDirectoryName(path)!;
}

using System.Collections;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace SharedTests;

/// <summary>Walks a program's views (XAML file → root element) and checks by reflection that every binding path names a
/// property chain of its data context's type: a view's own context (its root, as its test gives it) or the one it is
/// placed in where it has none, an element's bound DataContext, a template's DataType, the items of the list its
/// ItemsSource binds (in the XAML, or to a view-model member by OneWayBind) for the list's templates, columns and item
/// styles and the keyed templates and selectors it takes, a BindingProxy's Data, and DataContext on a named element or an
/// ancestor (the view where none is found). A list's source is a list, and a target that writes back by default names a
/// property with a public setter. Paths through another element, a source, a template whose context is unknown, a
/// property typed object or a type that needs WPF to load are not followed.</summary>
internal sealed class BindingWalker(Assembly program, IReadOnlyDictionary<string, XElement> views)
{
    // A binding's path (Path= or the first argument) and the rest of its arguments.
    private static readonly Regex Bound = new(@"^\{Binding\s*(?:Path=)?(?:(?<path>[\w.]+)(?=[\s,}]))?(?<rest>.*)\}$");
    private static readonly Regex ItemsBound = new(@"OneWayBind\(\s*(?:this\.)?ViewModel,\s*\w+ => \w+\.([\w.]+),\s*\w+ => \w+\.(\w+)\.ItemsSource\)");
    private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

    /// <summary>The type a XAML name (prefix:Name) names through its prefix's clr-namespace, or null where it needs WPF to load.</summary>
    public Type? TypeOf(XElement at, string name)
    {
        var clr = Regex.Match(at.GetNamespaceOfPrefix(name.Split(':')[0])!.NamespaceName, "clr-namespace:([^;]+)(?:;assembly=(.+))?");
        try { return (clr.Groups[2].Success ? Assembly.Load(clr.Groups[2].Value) : program).GetType($"{clr.Groups[1].Value}.{name.Split(':')[1]}", true)!; }
        catch (FileNotFoundException) { return null; }
    }

    /// <summary>The faults of every view, each walked from its root context (null where it names none).</summary>
    public List<string> Faults(IReadOnlyDictionary<string, Type?> roots)
    {
        var faults = new List<string>();
        var classes = views.Where(view => view.Value.Attribute(X + "Class") is not null).ToDictionary(view => (string)view.Value.Attribute(X + "Class")!, view => view.Key);
        void Check(string file, Type? context, Type? items)
        {
            var view = views[file];
            var code = File.Exists(file + ".cs") ? File.ReadAllText(file + ".cs") : "";
            var model = (string?)view.Attribute(X + "TypeArguments") is { } argument ? TypeOf(view, argument) : null;
            // The lists the code-behind fills from its view model's members, by element name, with their item types.
            var filled = model is null ? [] : ItemsBound.Matches(code).ToDictionary(bound => bound.Groups[2].Value,
                bound => ItemType(bound.Groups[1].Value.Split('.').Aggregate((Type?)model, (type, name) => type?.GetProperty(name)?.PropertyType)));
            var at = Path.GetFileName(file);
            Type? Resolve(Type? type, string path, string rest, List<(XElement Element, Type? Context)> ancestors, bool writes = false)
            {
                if (rest.Contains("Source={StaticResource Proxy}") && path.StartsWith("Data."))
                {
                    (type, path) = (context, path["Data.".Length..]);
                }
                else if (Regex.Match(rest, @"(?:ElementName=|AncestorType=(?:\{x:Type\s+)?(?:\w+:)?)(\w+)") is { Success: true } other && path.StartsWith("DataContext."))
                {
                    var named = other.Groups[1].Value;
                    type = ancestors.LastOrDefault(up => up.Element.Name.LocalName == named || (string?)up.Element.Attribute(X + "Name") == named, (Element: view, Context: context)).Context;
                    path = path["DataContext.".Length..];
                }
                else if (rest.Contains("ElementName=") || rest.Contains("Source=") || path == "")
                {
                    return null;
                }
                // "." names the item itself.
                var names = path.Split('.', StringSplitOptions.RemoveEmptyEntries);
                return names.Aggregate(type, (type, name) =>
                {
                    if (type is null || type == typeof(object)) return null;
                    // A list declared over a base class may hold kinds that add the property.
                    var property = type.GetProperty(name) ?? type.GetInterfaces().Concat(Loadable(type.Assembly).Where(kind => kind != type && kind.IsAssignableTo(type)))
                        .Select(face => face.GetProperty(name)).FirstOrDefault(found => found is not null);
                    if (property is null) faults.Add($"{path}: {type.Name} has no {name} ({at})");
                    else if (writes && name == names[^1] && property.SetMethod is not { IsPublic: true } && !rest.Contains("OneWay")) faults.Add($"{path}: {name} is read-only ({at})");
                    return property is null || Loaded(property) is not { } found ? null : Nullable.GetUnderlyingType(found) ?? found;
                });
            }
            // The templates a list takes from the resources by key, and those of a selector it takes so.
            IEnumerable<XElement> Keyed(XElement holder) => holder.Attributes().Where(attribute => attribute.Name.LocalName.Contains("Template"))
                .Select(attribute => Regex.Match(attribute.Value, @"^\{StaticResource (\w+)\}$").Groups[1].Value)
                .SelectMany(key => view.Descendants().Where(resource => (string?)resource.Attribute(X + "Key") == key))
                .SelectMany(resource => resource.DescendantsAndSelf().Where(template => template.Name.LocalName == "DataTemplate").Concat(Keyed(resource)));
            void Walk(XElement element, Type? context, Type? items, List<(XElement Element, Type? Context)> ancestors)
            {
                var local = element.Name.LocalName;
                // A list's templates, columns and item styles bind to its items; a template with a DataType to that type;
                // other templates (resources, selectors) to what their user gives them.
                if (local == "DataTemplate")
                {
                    (context, items) = ((string?)element.Attribute("DataType") is { } type ? TypeOf(element, Regex.Match(type, @"^(?:\{x:Type\s+)?([\w:]+)").Groups[1].Value)
                        : element.Parent!.Name.LocalName.EndsWith("Template") && element.Parent.Name.LocalName.Contains('.') ? items : null, null);
                }
                else if (local.EndsWith(".Columns") || local.EndsWith(".ItemContainerStyle"))
                {
                    context = items;
                }
                items = (string?)element.Attribute(X + "Name") is { } named && filled.TryGetValue(named, out var bound) ? bound : items;
                // An element's bound DataContext is read in its parent's context and is the context of its other bindings.
                var bindings = element.Attributes().Select(attribute => (Name: attribute.Name.LocalName, Match: Bound.Match(attribute.Value)))
                    .Where(binding => binding.Match.Success).OrderBy(binding => binding.Name != "DataContext");
                foreach (var (name, match) in bindings)
                {
                    var type = Resolve(context, match.Groups["path"].Value, match.Groups["rest"].Value, ancestors, name is "IsOpen" or "IsChecked" or "SelectedValue" or "SelectedIndex");
                    context = name == "DataContext" ? type : context;
                    if (name != "ItemsSource") continue;
                    if (type is not null && type != typeof(object) && !type.IsAssignableTo(typeof(IEnumerable))) faults.Add($"{match.Groups["path"].Value}: {type.Name} is no list ({at})");
                    items = ItemType(type);
                    // A list's shown and selected member paths name properties of its items.
                    foreach (var member in new[] { "DisplayMemberPath", "SelectedValuePath" }.Select(path => (string?)element.Attribute(path)).OfType<string>())
                    {
                        Resolve(items, member, "", ancestors);
                    }
                }
                ancestors = [.. ancestors, (element, context)];
                foreach (var template in Keyed(element))
                {
                    template.Elements().ToList().ForEach(child => Walk(child, items, null, ancestors));
                }
                // A view of the program placed here without a context of its own takes this one.
                if (element != view && context is not null && classes.GetValueOrDefault($"{Regex.Match(element.Name.NamespaceName, "clr-namespace:([^;]+)").Groups[1].Value}.{local}") is { } placing
                    && roots.GetValueOrDefault(placing) is null)
                {
                    Check(placing, context, items);
                }
                foreach (var child in element.Elements())
                {
                    Walk(child, context, items, ancestors);
                }
            }
            Walk(view, context, items, []);
        }
        foreach (var file in views.Keys)
        {
            Check(file, roots.GetValueOrDefault(file), null);
        }
        return faults.Distinct().ToList();
    }

    /// <summary>The item type of a list.</summary>
    private static Type? ItemType(Type? list) => list?.GetInterfaces().Append(list)
        .FirstOrDefault(face => face.IsGenericType && face.GetGenericTypeDefinition() == typeof(IEnumerable<>))?.GetGenericArguments()[0];

    /// <summary>An assembly's types that load without WPF.</summary>
    public static Type[] Loadable(Assembly assembly)
    {
        try { return assembly.GetTypes(); }
        catch (ReflectionTypeLoadException e) { return e.Types.OfType<Type>().ToArray(); }
    }

    /// <summary>A property's type; WPF's own types (brushes, elements) do not load where WPF is not installed, and
    /// paths through them are not followed.</summary>
    private static Type? Loaded(PropertyInfo property)
    {
        try { return property.PropertyType; }
        catch (FileNotFoundException) { return null; }
    }
}

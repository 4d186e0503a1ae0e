using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ZalroNo.Agent;

/// <summary>What an unnamed control means to its user: the text beside it. A <see cref="Slider"/>
/// between a "Thickness" label and a "mm" readout must answer to thickness, or the model has to go
/// looking for it where it isn't.</summary>
public static class Labels
{
    /// <summary>The name a control answers to: what a screen reader would be told, else the text
    /// it carries itself, else what the user sees next to it, else its tooltip, else the fallback.</summary>
    public static string Of(FrameworkElement control, string fallback)
    {
        // An explicit automation name always wins, even over a visible label beside the control.
        var named = AutomationProperties.GetName(control);
        if (!string.IsNullOrEmpty(named)) return named;

        // A LabeledBy target counts only when it yields text; an empty label falls through to the
        // next source.
        var labeller = AutomationProperties.GetLabeledBy(control);
        var fromLabeller = labeller is null ? null : ElementTree.TextOf(labeller);
        if (fromLabeller is { Length: > 0 }) return fromLabeller;

        // A button or expander carries its own label in its content - a headered content control's
        // header lives in the header, not in its visual children.
        if (control is ButtonBase or HeaderedContentControl)
        {
            // A header that is not a string, such as a TextBlock, falls back to the text of the
            // whole control; buttons always use their own text.
            var carried = control is HeaderedContentControl h ? h.Header as string ?? ElementTree.TextOf(control) : ElementTree.TextOf(control);
            if (carried.Length > 0) return carried;
        }

        var beside = Beside(control, before: true);
        if (beside is { Length: > 0 }) return beside;

        // Only a string tooltip is used; a ToolTip object or other content leads to the fallback.
        var tip = control.ToolTip as string;
        return tip is { Length: > 0 } ? ElementTree.Collapse(tip) : fallback;
    }

    /// <summary>The unit shown after an input, where one is: "55.5 mm" names a number box as "mm".
    /// Found only where the control stands in a grid or a panel of its own - the unit is about the
    /// control, not the whole form.</summary>
    public static string? UnitBeside(FrameworkElement control)
    {
        var unit = Beside(control, before: false);
        // Anything longer than a unit label is an ending, not a unit - "buckets" names nothing,
        // "%" and "mm" name something.
        if (unit is not { Length: > 0 and <= 8 } || unit.Any(char.IsNumber) || unit.Any(char.IsWhiteSpace) || !unit.Any(c => char.IsLetter(c) || c is '%' or '°' or '‰') || unit == "project")
            return null;
        // What passes is one to eight characters, with no digit or space, and at least one letter
        // or %, ° or ‰. So "mm" and "%" pass, but "55.5", "per day" and "project" do not.
        return unit;
    }

    private static string? Beside(FrameworkElement control, bool before)
    {
        // In a grid this takes the nearest visible TextBlock in the same row, on the requested
        // side. Only start cells are compared; row and column spans are ignored.
        if (control.Parent is Grid grid)
        {
            var row = Grid.GetRow(control);
            var column = Grid.GetColumn(control);
            var candidates = grid.Children.OfType<TextBlock>()
                .Where(t => Grid.GetRow(t) == row && (before ? Grid.GetColumn(t) < column : Grid.GetColumn(t) > column) && t.Visibility == Visibility.Visible);
            // Before means the highest column left of the control; after means the lowest column
            // right of it.
            var text = before
                ? candidates.OrderByDescending(Grid.GetColumn).FirstOrDefault()
                : candidates.OrderBy(Grid.GetColumn).FirstOrDefault();
            // A match ends the search even if its text is empty, and the caller then treats it as
            // no label.
            if (text != null) return ElementTree.TextOf(text);
        }
        // Grid is itself a Panel, so a grid with no same-row text also gets this scan by child
        // order.
        if (control.Parent is Panel stack)
        {
            var index = stack.Children.IndexOf(control);
            var step = before ? -1 : 1;
            // This looks at most two children away in the requested direction, passing over hidden
            // and non-text children; the first visible TextBlock or Label wins.
            for (var i = index + step; i >= 0 && i < stack.Children.Count && Math.Abs(i - index) <= 2; i += step)
                if (stack.Children[i] is TextBlock or Label && stack.Children[i].Visibility == Visibility.Visible)
                    return ElementTree.TextOf(stack.Children[i]);
        }
        return null;
    }

    /// <summary>LaTeX reaches the model with its backslashes stripped to something it reads as plain.</summary>
    public static string Plain(string latex)
    {
        // \mathrm{...} and \text{...} name real things ("Weight_{fill volume}"); everything else
        // formats the number around them.
        var named = Regex.Replace(latex, @"\\(?:mathrm|text|mathit)\{([^}]*)\}", "$1");
        // Spacing commands must become spaces before the backslashes go, or a stray ';' and ','
        // would be left behind. For example, "\mathrm{Weight}_{fill\,volume}" becomes "Weight_fill
        // volume".
        var stripped = named.Replace("\\;", " ").Replace("\\,", " ").Replace(@"\", "").Replace("{", "").Replace("}", "");
        return Regex.Replace(stripped, @"\s+", " ").Trim();
    }

    /// <summary>The text an item is shown with: a string as it is, an enum by its name, a number
    /// invariantly, else the first of its text properties that holds something.</summary>
    public static string ItemText(object? item) => item switch
    {
        null => "",
        string text => text,
        Enum value => value.ToString(),
        IFormattable number => number.ToString(null, CultureInfo.InvariantCulture),
        _ => TextProperties
                .Select(p => item.GetType().GetProperty(p, BindingFlags.Instance | BindingFlags.Public))
                .Where(p => p?.PropertyType == typeof(string))
                .Select(p => p!.GetValue(item) as string)
                .FirstOrDefault(s => s is { Length: > 0 })
            ?? item.ToString() ?? "",
    };

    /// <summary>The properties that may carry an item's human text, in order of preference.</summary>
    private static readonly string[] TextProperties =
        { "Label", "DisplayName", "DisplayText", "Display", "Text", "Title", "Caption", "Header", "Name", "Description" };

    /// <summary>A value as a person reads it, for telling two controls apart.</summary>
    public static string Format(object? value) => value switch
    {
        null => "(empty)",
        double d => d.ToString("0.######", CultureInfo.InvariantCulture),
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => ItemText(value),
    };

    /// <summary>Whether two texts read the same once collapsed, ignoring case.</summary>
    public static bool Matches(string? text, string wanted) =>
        string.Equals(ElementTree.Collapse(text), ElementTree.Collapse(wanted), StringComparison.OrdinalIgnoreCase);

    /// <summary>The items that answer to what was asked for: the single one whose text matches,
    /// else the single one with a matching name, else all those whose text matches, else all those
    /// with a matching name.</summary>
    public static IReadOnlyList<object> Pick(IReadOnlyList<object> items, string wanted)
    {
        var byText = items.Where(i => Matches(ItemText(i), wanted)).ToList();
        if (byText.Count == 1) return byText;
        var byName = items.Where(i => Names(i).Any(n => Matches(n, wanted))).ToList();
        // A unique name match beats several text matches: with two items reading "Steel" and one
        // named "Steel", only the named one is returned. Otherwise several text matches are
        // returned as they are, and with no text match the name matches are returned, possibly
        // none.
        return byName.Count == 1 || byText.Count == 0 ? byName : byText;
    }

    private static IEnumerable<string> Names(object? item)
    {
        if (item is null) yield break;
        // An enum value answers to its own name; other objects to the values of their public
        // string and enum properties.
        if (item is Enum value) yield return value.ToString();
        // Enums are value types, so an enum's name must be yielded before this exit; strings and
        // other values yield nothing.
        if (item is string or ValueType) yield break;
        foreach (var property in item.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
        {
            // Indexers are skipped because reading one needs arguments.
            if (property.GetIndexParameters().Length != 0) continue;
            if (property.PropertyType != typeof(string) && !property.PropertyType.IsEnum) continue;
            if (property.GetValue(item) is { } propertyValue && propertyValue.ToString() is { Length: > 0 } name)
                yield return name;
        }
    }

    /// <summary>What a choice list is wrong about, said the way it is usually meant.</summary>
    public static string NoMatch(string value, IReadOnlyList<string> choices, int count) =>
        count == 0
            ? $"'{value}' is not one of: {string.Join(" | ", choices)}"
            : $"'{value}' matches {count} choices";

    /// <summary>Reads the word the model typed into the field's declared type; refuses, in words
    /// truthful about the failure, where the word is not a valid instance of that type.</summary>
    public static bool TryConvert(string value, Type type, out object? converted, out string? refusal)
    {
        // Both outputs are set before any return. A cleared nullable returns true with converted
        // left null.
        refusal = null;
        converted = null;
        // An empty word is "no value" for the types that have one - a nullable number box is
        // cleared with "empty". Anywhere else it falls through to the parse below.
        if (Nullable.GetUnderlyingType(type) is { } && (value.Length == 0 || value.Equals("empty", StringComparison.OrdinalIgnoreCase))) return true;
        var target = Nullable.GetUnderlyingType(type) ?? type;
        try
        {
            // A comma is read as a decimal point, so "2,5" converts to 2.5 under the invariant
            // culture. String and object targets take the word unchanged.
            converted = target == typeof(string) || target == typeof(object) ? value :
                target.IsEnum ? ParseEnum(target, value) :
                target == typeof(bool) ? bool.Parse(value) :
                Convert.ChangeType(value.Replace(',', '.'), target, CultureInfo.InvariantCulture);
            return true;
        }
        catch (Exception e) when (e is FormatException or InvalidCastException or ArgumentException or OverflowException)
        {
            // The refusal names the underlying type, so "abc" for a double? reads "'abc' is not a
            // Double".
            refusal = $"'{value}' is not a {target.Name}";
            return false;
        }
    }

    /// <summary>Parses an enum word, refusing a number that is neither a named value nor made of named flags.</summary>
    private static object ParseEnum(Type target, string value)
    {
        var parsed = Enum.Parse(target, value, ignoreCase: true);
        // A value with no name prints as a bare number.
        var name = parsed.ToString() ?? "";
        if (name.Length == 0 || char.IsDigit(name[0]) || name[0] == '-')
            throw new ArgumentException($"'{value}' is not a {target.Name}");
        return parsed;
    }
}

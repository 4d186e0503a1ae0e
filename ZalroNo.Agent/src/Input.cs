using System.Text;

namespace ZalroNo.Agent;

/// <summary>One thing the engineer can set, under the view-model path it writes to.</summary>
public abstract record Input(string Path, string Label, InputKind Kind, string? Value, string? Unit,
    IReadOnlyList<string> Choices, bool Enabled, string? Menu)
{
    /// <summary>Sets the value as the engineer would; null when it took, else why not.</summary>
    public abstract string? Set(string value);

    /// <summary>One line of the inputs listing: path, value and unit, label, kind, choices, state, menu.</summary>
    public string Line()
    {
        var line = new StringBuilder($"{Path} = {Value ?? "(empty)"}");
        if (Unit is not null) line.Append(' ').Append(Unit);
        line.Append($"  \"{Label}\" {Kind.ToString().ToLowerInvariant()}");
        if (Choices.Count > 0) line.Append($" [{string.Join(" | ", Choices)}]");
        if (!Enabled) line.Append(" disabled");
        if (Menu is not null) line.Append($" (in {Menu})");
        return line.ToString();
    }
}

using System.Reflection;
using System.Text;
using System.Windows.Controls.Primitives;

namespace ZalroNo.Agent;

/// <summary>A button the engineer can press, under the path of the command it runs or its label.</summary>
public sealed record Pressable(string Path, string Label, bool Enabled, string? Menu, ButtonBase Button)
{
    /// <summary>
    /// OnClick is what a mouse click ends in: a toggle flips, Click is raised and the command runs.
    /// </summary>
    static readonly MethodInfo Click = typeof(ButtonBase).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic)!;

    /// <summary>Presses the button as a click would; null when it was pressed, else why not.</summary>
    public string? Press()
    {
        if (!Button.IsEnabled) return $"{Label} is disabled";
        Click.Invoke(Button, null);
        return null;
    }

    /// <summary>One line of the buttons listing: path, label, state, menu.</summary>
    public string Line()
    {
        var line = new StringBuilder($"{Path}  \"{Label}\"");
        if (!Enabled) line.Append(" disabled");
        if (Menu is not null) line.Append($" (in {Menu})");
        return line.ToString();
    }
}

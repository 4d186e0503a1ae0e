/*
 * Renders a titled list of calculation steps as one LaTeX string: a bold title, then each step's
 * LaTeX, separated by \\ line breaks.
 */
namespace ZalroNo.Section.DomainObjects.Expressions;

public record CalculationSection(string Title, IReadOnlyList<CalculationStep> Steps)
{
    public string ToLaTeX()
    {
        return string.Join(" \\\\ ", [$"\\textbf{{{Title}}}", .. Steps.Select(s => s.ToLaTeX())]);
    }

    public string ToLaTeX(UnitPreferences prefs) => string.Join(" \\\\ ", [$"\\textbf{{{Title}}}", .. Steps.Select(s => s.ToLaTeX(prefs))]);
}

namespace ZalroNo.UI.Models;

/// <summary>
/// A single calculation step with its description and LaTeX expression.
/// </summary>
public sealed record CalculationStep(string Description, string LaTeX, bool IsFirstSection = false);

namespace ZalroNo.Section.Core.ViewModels.LoadCases;

using ZalroNo.Section.DomainObjects.LoadCases;

/// <summary>
/// UI-layer option for load case limit state selection.
/// Presentation concern: bundles a LimitState with its display description and subtitle.
/// The display code comes from the LimitState DisplayName extension method.
/// </summary>
public record LimitStateOption(LimitState Value, string Description, string Subtitle)
{
    public string Code => Value.DisplayName();

    /// <summary>
    /// Controls that render items through ToString show the short code as the label.
    /// </summary>
    public override string ToString() => Code;
}

/*
 * Builds the choices for the ageing source picker: Offered lists the two sources in picker order,
 * and each option pairs a source with its selected state, taking its label from LabelOf.
 */
using System.Collections.Immutable;
using ProjectionAgeingSource = ZalroNo.Section.Core.PrecastElement.AgeingSource;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>One offer in the Ageing source picker: <i>From inputs</i> or <i>Typed</i>.</summary>
public sealed record AgeingSourceOption(ProjectionAgeingSource Source, bool IsSelected) : IChoiceOption
{
    public static ImmutableArray<ProjectionAgeingSource> Offered { get; } =
        [ProjectionAgeingSource.FromInputs, ProjectionAgeingSource.Typed];

    public string Label => LabelOf(Source);

    /// <summary>
    /// With no default arm, any source other than these two throws a SwitchExpressionException
    /// instead of yielding a label.
    /// </summary>
    public static string LabelOf(ProjectionAgeingSource source) => source switch
    {
        ProjectionAgeingSource.FromInputs => "From inputs",
        ProjectionAgeingSource.Typed => "Typed",
    };
}

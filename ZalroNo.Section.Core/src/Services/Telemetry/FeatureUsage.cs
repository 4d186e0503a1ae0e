/*
 * Turns user edits into feature-usage records for telemetry. Classify drops edits that the user
 * did not cause, splits the edit name on dots to find a feature key and its route, and keeps only
 * keys in a fixed allow-list. For example, "AI.Geometry.move" maps to Geometry via AI, and
 * "Concrete.grade" maps to Concrete via Manual.
 */
using ZalroNo.Section.Core.State;
using System.Collections.Immutable;

namespace ZalroNo.Section.Core.Services.Telemetry;

public readonly record struct FeatureUsage(string Feature, EditRoute Via);

public static class FeatureUsageClassifier
{
    private const string AiSegment = "AI";

    /// <summary>
    /// Uses ordinal comparison, so keys match case-sensitively, and an unlisted or mis-cased name
    /// makes Classify return null.
    /// </summary>
    public static readonly ImmutableSortedSet<string> KnownFeatures = ImmutableSortedSet.Create(StringComparer.Ordinal,
    [
        "BasicLoad",
        "Concrete",
        "ConcreteRate",
        "CreepShrinkage",
        "Design",
        "DesignCheckSettings",
        "DesignCode",
        "Envelope",
        "Exposure",
        "Forces",
        "Geometry",
        "LoadCombo",
        "Prestressing",
        "Preview",
        "Reinforcement",
        "ReinforcementEditor",
        "ShearReinf",
        "SlabCover",
        "SlabPrestress",
        "SlabReinf",
        "Steel",
        "Stirrup",
    ]);

    public static FeatureUsage? Classify(EditDescriptor edit)
    {
        if (edit.Cause != EditCause.UserEdit) return null;

        var (feature, via) = Parse(edit.Name);
        if (!KnownFeatures.Contains(feature)) return null;

        return new FeatureUsage(feature, via);
    }

    private static (string Feature, EditRoute Via) Parse(string descriptorName)
    {
        var segments = descriptorName.Split('.');
        // A bare "AI" name has only one segment and falls through as feature "AI" via Manual,
        // which the allow-list then rejects.
        return segments.Length > 1 && segments[0] == AiSegment
            // "AI.<Feature>.<tool>" — one key regardless of which tool applied the edit.
            ? (segments[1], EditRoute.AI)
            : (segments[0], EditRoute.Manual);
    }
}

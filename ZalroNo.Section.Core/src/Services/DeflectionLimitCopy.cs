using System.Globalization;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// The labels, hints and field names for the two serviceability deflection limits, and the
/// <c>span/n</c> text written for a limit.
/// </summary>
public static class DeflectionLimitCopy
{
    public const string SagLabel = "Sag or camber limit";

    /// <summary>
    /// The entered number is the denominator: with 250, a 10 m span fails above 40 mm.
    /// </summary>
    public const string SagHint =
        "EN 1992-1-1 7.4.1(4): a member that sags or cambers under the quasi-permanent load by more than its span over this fails";

    public const string MovementLabel = "Movement limit";

    public const string MovementHint =
        "EN 1992-1-1 7.4.1(5): a member that moves by more than its span over this once the finishes are on fails";

    /// <summary>
    /// Limit writes the same ratio without the space: 250 gives "span/250", 312.5 gives
    /// "span/312.5".
    /// </summary>
    public const string SpanOver = "span /";
    public const string SagField = "Sag or camber limit, span over";
    public const string MovementField = "Movement limit, span over";

    /// <summary>
    /// Writes a span ratio as <c>span/n</c> in the invariant culture, with up to three decimals.
    /// </summary>
    public static string Limit(double spanRatio) =>
        string.Create(CultureInfo.InvariantCulture, $"span/{spanRatio:0.###}");
}

using System;
using System.Collections.Generic;

using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Formatting;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The words a control point's card prints, in one place.
/// </summary>
public static class ControlPointCopy
{
    /// <summary>
    /// Explanation returns this for TensionTip, the point that Name labels "Pure tension".
    /// </summary>
    public const string TensionTipExplanation =
        "Concrete carries no tension, so the whole force is in the reinforcement at its design yield strength.";

    /// <summary>
    /// Explanation returns this for TendonDecompression. The second sentence keeps a point on the
    /// ultimate envelope from being read as the result of a check on the service load combinations.
    /// </summary>
    public const string TendonDecompressionExplanation =
        "Concrete beside the bonded tendon furthest from the compression face is at zero strain at failure. "
        + "This is a state on the ultimate resistance envelope, not the EC2 7.3.1 decompression check on your service load combinations.";

    /// <summary>
    /// Explanation returns this for TruncationExtreme, which Name labels "Slice limit".
    /// SliceLimitNote gives the held value at which the curve is cut.
    /// </summary>
    public const string TruncationExtremeExplanation =
        "This curve end is not the section's axial limit.";

    /// <summary>
    /// Counterpart of AccompanyingMomentNote for a force that acts through the elastic centroid, so
    /// there are no accompanying moment components to name.
    /// </summary>
    public const string ConcentricNote =
        "Moments are measured about the elastic centroid, and this force acts through it, so it carries no moment at all.";

    /// <summary>
    /// What a point is called in the UI and in your records.
    /// </summary>
    public static string Name(EnvelopeControlPointKind kind) => kind switch
    {
        EnvelopeControlPointKind.CompressionTip => "Pure compression",
        EnvelopeControlPointKind.Balanced => "Balanced",
        EnvelopeControlPointKind.PureBending => "Pure bending",
        EnvelopeControlPointKind.TensionTip => "Pure tension",
        EnvelopeControlPointKind.TendonDecompression => "Tendon decompression",
        EnvelopeControlPointKind.TruncationExtreme => "Slice limit",
        _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(kind),
    };

    /// <summary>
    /// The section's own wording for what has run out in the slice a cut is taken at.
    /// </summary>
    public static string SliceLimitNote(string heldName, string heldValue) =>
        $"The curve is cut at {heldName} = {heldValue}, which the section cannot carry in any bending "
        + "direction past this point. The squash and pure tension points carry no moment, so they are not on this curve.";

    /// <summary>
    /// The card's line for a pure-axial value where the reinforcement is not placed
    /// symmetrically about the elastic centroid: it gives both the fully plastic resistance and
    /// the marked resistance with the accompanying moment taken out.
    /// </summary>
    public static string AxialTipDisclosure(double markedResistance_kN, double fullyPlasticResistance_kN, string axialUnit) =>
        "A hand calculation with every fibre at its design strength gives "
        + $"{DisplayFormat.AsDesignValue(Math.Abs(fullyPlasticResistance_kN))} {axialUnit}, but the reinforcement is "
        + "not placed symmetrically about the elastic centroid, so that force also applies a moment. "
        + "With that moment taken out the section takes "
        + $"{DisplayFormat.AsDesignValue(Math.Abs(markedResistance_kN))} {axialUnit}, the value marked.";

    /// <summary>
    /// What the card prints beside each point, in full. A point with nothing worth saying gets
    /// an empty explanation, and the card shows none.
    /// </summary>
    public static string Explanation(EnvelopeControlPointKind kind) => kind switch
    {
        EnvelopeControlPointKind.CompressionTip =>
            "",
        EnvelopeControlPointKind.Balanced =>
            "",
        EnvelopeControlPointKind.PureBending =>
            "",
        EnvelopeControlPointKind.TensionTip =>
            TensionTipExplanation,
        EnvelopeControlPointKind.TendonDecompression =>
            TendonDecompressionExplanation,
        EnvelopeControlPointKind.TruncationExtreme =>
            TruncationExtremeExplanation,
        _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(kind),
    };

    /// <summary>
    /// The card's note when a force does not act through the elastic centroid because the bars
    /// are not placed symmetrically about it. The sentence names the accompanying moment
    /// components it is given.
    /// </summary>
    public static string AccompanyingMomentNote(
        System.Collections.Generic.IReadOnlyList<string> accompanying) =>
        "Moments are measured about the elastic centroid, and this force does not act through that point: "
        + "the bars are not placed symmetrically about it, so it also applies "
        + string.Join(" and ", accompanying) + ".";
}

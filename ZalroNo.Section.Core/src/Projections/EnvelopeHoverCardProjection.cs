using System;
using System.Collections.Generic;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DomainObjects.Formatting;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The capacity envelope's hover card as data &#8212; the pressed point's own facts, laid out by
/// <see cref="EnvelopeHoverCard"/>.
/// </summary>
public static class EnvelopeHoverCardProjection
{
    private const string NeutralAxisLabel = "Neutral axis $x_{u}$";
    internal const string ConcreteStrainLabel = "Concrete strain $\\varepsilon_{c}$";
    internal const string SteelStrainLabel = "Steel strain $\\varepsilon_{s}$";
    private const string FailureModeLabel = "Failure mode";

    /// <summary>The card for one envelope point: its capacity rows, plus its envelope branch
    /// when it has one.</summary>
    public static EnvelopeHoverCard For(EnvelopeCurvePoint point, EnvelopeChartAxes axes)
    {
        // Rows returns a read-only list, so it is copied into a List before the branch row is
        // appended. The card then has six rows, or seven with a branch.
        var rows = new List<EnvelopeHoverRow>(Rows(axes.X, point.X, axes.Y, point.Y, point.State));
        // A point without a branch gets no branch row at all, not an empty one.
        if (point.Branch is { } branch)
            rows.Add(new EnvelopeHoverRow("Envelope branch", EnvelopeBranchCopy.Name(branch), "", ""));

        return new EnvelopeHoverCard("Capacity boundary", rows);
    }

    /// <summary>The capacity rows shared by every section-force envelope point &#8212; the
    /// coordinates in design units, the neutral axis in whole mm, the strains in permille and
    /// the failure mode.</summary>
    public static IReadOnlyList<EnvelopeHoverRow> Rows(
        EnvelopeChartAxis x, double x_value, EnvelopeChartAxis y, double y_value,
        EnvelopePointState state) =>
        [
            new(x.Label, Coordinate(x_value), x.Unit, ""),
            new(y.Label, Coordinate(y_value), y.Unit, ""),
            NeutralAxis(NeutralAxisLabel, state.DepthNA_mm),
            Strain(ConcreteStrainLabel, state.ConcreteStrainAtExtremeFibre),
            Strain(SteelStrainLabel, BarAtItsLimitElseMostTensileStrain(state)),
            new(FailureModeLabel, FailureMode(state), "", ""),
        ];

    /// <summary>At a <see cref="BendingFailureMode.SteelStrainLimit"/> boundary the bar sits
    /// exactly at its ε<sub>su</sub> limit, so report that strain. Elsewhere report the most
    /// tensile bar.</summary>
    private static double BarAtItsLimitElseMostTensileStrain(EnvelopePointState state) =>
        state.FailureMode is BendingFailureMode.SteelStrainLimit capped
            ? capped.ExtremeTensionReinforcement.Strain
            : state.SteelStrainAtExtremeBar;

    /// <summary>The axial envelope's per-end card: the pressed end's coordinates plus whichever
    /// capacity rows that end's resolution genuinely carries. An at-depth tip has a resolved NA
    /// and concrete strain (the steel strain only when the extreme bar has one); a plateau tip
    /// has no finite NA, and each sign of tip names which limit state the plateau reads as.</summary>
    public static IReadOnlyList<EnvelopeHoverRow> Rows(
        EnvelopeChartAxis x, double x_value,
        EnvelopeChartAxis y, double y_value,
        AxialTipState tip)
    {
        // Five is the most any tip adds: two coordinate rows plus three capacity rows.
        var rows = new List<EnvelopeHoverRow>(5)
        {
            new(x.Label, Coordinate(x_value), x.Unit, ""),
            new(y.Label, Coordinate(y_value), y.Unit, ""),
        };
        // There is no default arm, so a tip of another kind, or a null tip, leaves just the two
        // coordinate rows rather than throwing.
        switch (tip)
        {
            case AxialTipState.AtDepth atDepth:
                // A non-finite depth still reads as "None …" through NeutralAxis, so this arm
                // needs no check of its own.
                rows.Add(NeutralAxis(NeutralAxisLabel, atDepth.DepthNA.Millimeters));
                rows.Add(Strain(ConcreteStrainLabel, atDepth.ConcreteStrainAtExtremeFibre));
                // With no extreme-bar strain the steel row is left out, giving four rows in all.
                if (atDepth.SteelStrainAtExtremeBar is { } steel)
                    rows.Add(Strain(SteelStrainLabel, steel));
                break;
            case AxialTipState.CompressionPlateau plateau:
                // This text matches what NeutralAxis prints for any non-finite depth other than
                // negative infinity; keep the two wordings in step.
                rows.Add(new EnvelopeHoverRow(NeutralAxisLabel, "None (fully compressed)", "", ""));
                rows.Add(Strain(ConcreteStrainLabel, plateau.ConcreteUltimateStrain));
                // The steel row reuses the concrete ultimate strain: with the section fully
                // compressed, the bars share that strain.
                rows.Add(Strain(SteelStrainLabel, plateau.ConcreteUltimateStrain));
                break;
            case AxialTipState.TensionPlateau:
                // This matches NeutralAxis's text for a negative-infinite depth.
                rows.Add(new EnvelopeHoverRow(NeutralAxisLabel, "None (fully in tension)", "", ""));
                // The tension plateau carries no numbers, so all three of its capacity rows are
                // fixed text.
                rows.Add(new EnvelopeHoverRow(ConcreteStrainLabel, "Not counted (EC2 3.1.7)", "", ""));
                rows.Add(new EnvelopeHoverRow(SteelStrainLabel, "At or beyond yield", "", ""));
                break;
        }

        return rows;
    }

    /// <summary>A coordinate in design units.</summary>
    private static string Coordinate(double value) => DisplayFormat.AsDesignValue(value);

    /// <summary>Where the strain profile pivots, as a depth below the compressed top fibre —
    /// a whole millimetre, to match the formatted inputs. A non-finite depth places the
    /// neutral axis outside the cross-section.</summary>
    internal static EnvelopeHoverRow NeutralAxis(string label, double depth_mm) =>
        ZalroNo.Section.Core.Services.UnboundedDepth.IsUnbounded_mm(depth_mm)
            ? new(label, depth_mm < 0
                ? "None (fully in tension)" : "None (fully compressed)", "", "")
            : new(label, DisplayFormat.AsWholeDimension(depth_mm), "mm", "");

    /// <summary>A strain in permille ("‰"), signed through compression and tension rather
    /// than carrying a minus sign. The branch is on the true signed value, so a true-zero
    /// strain reads plain "‰", while the magnitude formatted for display keeps a tiny
    /// negative value from printing with a minus sign.</summary>
    internal static EnvelopeHoverRow Strain(string label, double compressionPositiveStrain) =>
        new(label, DisplayFormat.AsPermille(Math.Abs(compressionPositiveStrain)),
            compressionPositiveStrain switch { > 0 => "‰ compression", < 0 => "‰ tension", _ => "‰" }, "");

    /// <summary>The failure mode by EC2 term; a point with no mode reads whether any bar is in
    /// tension there.</summary>
    private static string FailureMode(EnvelopePointState state) => state.FailureMode switch
    {
        BendingFailureMode.OverReinforced => "Over-reinforced (brittle)",
        BendingFailureMode.Balanced => "Balanced",
        BendingFailureMode.Ductile => "Ductile",
        BendingFailureMode.StrandAnchorage => "Strand anchorage",
        BendingFailureMode.SteelStrainLimit => "Steel strain limit",
        null when state.SteelStrainAtExtremeBar >= 0d => "No bar in tension here",
        null => "Not classified at this point",
        // An unrecognised failure mode needs its own arm here.
        _ => throw new InvalidOperationException(
            $"Unhandled bending failure mode '{state.FailureMode.GetType().Name}'; add its arm here."),
    };
}

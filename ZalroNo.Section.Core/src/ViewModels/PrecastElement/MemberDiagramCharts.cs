using ZalroNo.Section.Core.Charts;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// The four line charts the result drawer plots — the moment, shear, axial and deflection diagrams — together with the hover data read under a cursor.
/// </summary>
public sealed record MemberDiagramCharts(
    ChartSpec Moment,
    ChartSpec Shear,
    ChartSpec Axial,
    ChartSpec Deflection,
    bool ShearPeakGoverns,
    MemberDiagramHover Hover)
{
    public bool DeflectionIsBeyondReach { get; init; }

    public QuantityStanding MomentStanding { get; init; }

    public QuantityStanding ShearStanding { get; init; }

    /// <summary>
    /// Unset, this stays null, as in None, and the moment cursor then gets a null symbol.
    /// </summary>
    public string MomentSymbol { get; init; }

    public string ShearSymbol { get; init; }

    /// <summary>
    /// A state with no charts: three empty charts, no deflection chart and no hover data.
    /// </summary>
    public static MemberDiagramCharts None { get; } = new(
        ChartSpec.Empty,
        ChartSpec.Empty,
        ChartSpec.Empty,
        null,
        false,
        MemberDiagramHover.None);

    /// <summary>
    /// The hover readings under a cursor at the given span coordinate, or <see cref="MemberDiagramReadings.None"/> when there is no coordinate.
    /// </summary>
    public MemberDiagramReadings ReadingsAt(double? x_m)
    {
        // With no coordinate there is nothing to read, so every reading is left empty.
        if (x_m is not { } x)
            return MemberDiagramReadings.None;

        var units = Hover.Units;

        var moment = MemberDiagrams.Cursor(Hover.Moment, x, units.MomentLabel, MomentSymbol, Moment);
        var shear = MemberDiagrams.Cursor(Hover.Shear, x, units.ForceLabel, ShearSymbol, Shear);
        var axial = MemberDiagrams.Cursor(Hover.Axial, x, units.ForceLabel, null, Axial);
        // Deflection is null in None, so an empty chart stands in and the cursor still gets a
        // chart to read.
        var deflection = MemberDiagrams.Cursor(Hover.Deflection, x, "mm", null, Deflection ?? ChartSpec.Empty);

        // When an envelope is present, the standard moment, shear and deflection readings come
        // from the envelope at the section rather than from the single diagrams.
        var momentStandard = Hover.Envelope is { } env
            ? MemberDiagrams.EnvelopeAtSection(env.Moment, x, units.MomentLabel)
            : MemberDiagrams.ReadingAt(Hover.Moment, x, units.MomentLabel);
        var shearStandard = Hover.Envelope is { } env2
            ? MemberDiagrams.EnvelopeAtSection(env2.Shear, x, units.ForceLabel)
            : MemberDiagrams.ReadingAt(Hover.Shear, x, units.ForceLabel);
        // Axial has no envelope branch, so its standard reading always comes from the axial
        // diagram.
        var axialStandard = MemberDiagrams.ReadingAt(Hover.Axial, x, units.ForceLabel);
        var deflectionStandard = Hover.Envelope is { } env3
            ? MemberDiagrams.EnvelopeAtSection(env3.Deflection, x, "mm")
            : MemberDiagrams.ReadingAt(Hover.Deflection, x, "mm");

        return new MemberDiagramReadings(
            moment,
            shear,
            axial,
            deflection,
            momentStandard,
            shearStandard,
            axialStandard,
            deflectionStandard);
    }
}

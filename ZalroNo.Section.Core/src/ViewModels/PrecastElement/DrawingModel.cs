using System.Collections.Immutable;

using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>A single reading of one check at a position along the member, for a given stage.</summary>
public sealed record ProbeReading(string Check, Stage Stage, double X_m, string Eta);

/// <summary>
/// A stretch of the member where the link spacing holds, with the spacing kept in its own field.
/// </summary>
public sealed record ElevationLinkZone(double From_m, double To_m, double Spacing_mm, string Name, string? Cage);

/// <summary>
/// One check's utilization at a position along the member.
/// <paramref name="Eta"/> is the engine's positional string; <paramref name="Utilization"/> is its parsed form.
/// </summary>
public sealed record EtaPoint(double X_m, double Ratio, string Check, string Eta, RowUtilization Utilization, bool Fails)
{
    /// <summary>
    /// Rebuilt on every read, like Cursor and Card, with X_m as the peak position.
    /// </summary>
    public ImmutableArray<TextPart> Peak => MemberDrawingCopy.EtaPeak(Check, Eta, X_m);

    /// <summary>Short text for this check's zone at the cursor.</summary>
    public ImmutableArray<TextPart> Cursor => MemberDrawingCopy.ZoneShort(Check, Eta);

    /// <summary>The hover card for this point: check, ratio and utilization at <see cref="X_m"/>.</summary>
    public EnvelopeHoverCard Card => MemberDrawingCopy.EtaCard(X_m, Check, Eta, Utilization);
}

/// <summary>
/// A failing zone of the member, shaped for a context menu.
///
/// <c>Governs</c>: this is the reading the envelope returned. <c>HoldsTheMember</c>: the reading governs the whole member.
/// The menu words its label according to both.
/// </summary>
public sealed record FailZone(double From_m, double To_m, double Peak_m, string Check, Stage Stage, string Eta, bool Governs, bool HoldsTheMember)
{
    /// <summary>
    /// With Governs set, the label takes the governing wording: plain Short text when the reading
    /// holds the whole member, else with the peak position. Without it, the label matches Away.
    /// </summary>
    public ImmutableArray<TextPart> Label => Governs ? (HoldsTheMember ? MemberDrawingCopy.Governing(Short) : MemberDrawingCopy.GoverningAt(Check, Eta, Peak_m)) : (HoldsTheMember ? Short : MemberDrawingCopy.ZoneAt(Check, Eta, Peak_m));

    /// <summary>
    /// Same wording as Label with Governs ignored. Member-wide readings drop the position, since
    /// Peak_m does not narrow them.
    /// </summary>
    public ImmutableArray<TextPart> Away => HoldsTheMember ? Short : MemberDrawingCopy.ZoneAt(Check, Eta, Peak_m);

    /// <summary>
    /// Built from Check and Eta alone, so it reads the same as EtaPoint.Cursor for that check and
    /// string.
    /// </summary>
    public ImmutableArray<TextPart> Short => MemberDrawingCopy.ZoneShort(Check, Eta);
}

/// <summary>One labelled block of the elevation: where it runs and whether it is refused.</summary>
public sealed record ElevationBlock(double From_m, double To_m, string Label, bool IsRefused);

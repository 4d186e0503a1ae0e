using System;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.PrefabCatalog;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The reading behind the standing of a value next to the figure the manufacturer publishes for the same slab carrying its own weight.
/// </summary>
public static class PublishedResistanceProjection
{
    /// <summary>
    /// Both the published figure and the difference are labelled with this unit, so the two moment
    /// readings line up.
    /// </summary>
    private static readonly string MomentUnit = PerMetreUnits.Total.MomentLabel;

    /// <summary>
    /// The shear comparison, or <c>null</c> while the capacity is a truss result or has no reported resistance, while web shear
    /// does not govern, while the cross-section is not uncracked, while there is no comparable published row for the section, or
    /// while the profile's published shear method disagrees.
    /// </summary>
    public static PublishedResistanceComparison? ForShear(ApplicationState state, ShearCapacityResult? capacity)
    {
        ArgumentNullException.ThrowIfNull(capacity);
        // A truss result, or a capacity with no reported resistance, has nothing to set against
        // the published V_u. Otherwise `ours` carries the computed figure and its derivation.
        if (capacity is ShearCapacityResult.Truss || capacity.ReportedResistance is not CalcValue<UnitsNet.Force> ours)
            return null;
        if (capacity.GoverningMechanism != ShearGoverningMechanism.ConcreteOnly)
            return null;
        if (capacity.Regime is not CrackedUncrackedRegime.Uncracked)
            return null;
        if (ComparableRowFor(state) is not (var profile, var published))
            return null;
        // Any recorded disagreement over the profile's published shear method declines the
        // comparison, even when the row itself matches.
        if (profile.PublishedShearMethodDisagreement is not null)
            return null;
        var designShear = UnitsNet.Force.FromKilonewtons(published.V_u_kN);
        var figure = Expr.Var("V_u", designShear, UnitsNet.Units.ForceUnit.Kilonewton) with { Label = "published shear resistance" };
        var computed = ours.Value;
        // A positive difference means ours is higher. For example, 312.4 kN against 298.0 kN gives
        // +14.4 kN, and 14.4 / 298.0 ≈ 0.048 of the published figure.
        var difference = computed.Kilonewtons - designShear.Kilonewtons;
        // Which divergence note is used depends on whether a transfer position for α_l was stated.
        return Build(Transcribed(figure), Computed(ours.Expr, ours.Symbol, ours.ResultPlainText),
            Difference(Expr.Named("ΔV", Expr.Var("V_Rd", computed, UnitsNet.Units.ForceUnit.Kilonewton) with { Label = "design shear resistance" } - figure), difference, "kN"),
            difference / designShear.Kilonewtons, published.ShearMethod,
            capacity.AlphaLTransferPosition is null
                ? "Ours takes $\\alpha_{\\mathrm{l}} = 1$, prestress fully transferred; their $V_{\\mathrm{u}}$ does not move with the tensioning force, so it is read at a distance from the member end their table does not print. Ours is the higher figure for that reason. EN 1992-1-1 §6.2.2(2)."
                : "Ours evaluates $\\alpha_{\\mathrm{l}}$ at the stated distance from the member end; theirs is read at a distance from the member end their table does not print. EN 1992-1-1 §6.2.2(2).",
            published.Citation);
    }

    /// <summary>
    /// The moment comparison, or <c>null</c> while the governing action is not plain sagging, otherwise that of
    /// <see cref="ForReportedMoment"/>.
    /// </summary>
    public static PublishedResistanceComparison? ForMoment(
        ApplicationState state, CalcValue<UnitsNet.Torque> ours, UlsDesignActions governing)
    {
        ArgumentNullException.ThrowIfNull(governing);
        // Any axial force, a minor-axis moment, or a zero or hogging major-axis moment returns
        // null before the catalogue is read.
        return IsPlainSagging(governing) ? AgainstPublishedMoment(state, ours) : null;
    }

    /// <summary>
    /// The moment comparison, or <c>null</c> while there is no standing-valid profile and rung for the shape, or while the design
    /// axial force is not zero. The table's last column transcribes the pure-flexural <c>M_Rd</c>, and only a pure-flexural design
    /// moment meets it; an axial force beneath the section meets a compression zone the table does not carry.
    /// </summary>
    /// <remarks>
    /// The design axial force arrives from the caller rather than as part of <paramref name="ours"/> because this assembly cannot see
    /// the caller's loads.
    /// </remarks>
    public static PublishedResistanceComparison? ForReportedMoment(
        ApplicationState state, CalcValue<UnitsNet.Torque> ours, UnitsNet.Force axialForce)
    {
        // This is an exact test, so any non-zero axial force, however small, declines the
        // comparison.
        return axialForce.Kilonewtons != 0.0 ? null : AgainstPublishedMoment(state, ours);
    }

    /// <summary>
    /// The comparison against the moment the manufacturer publishes for the same slab, or <c>null</c> while there is no
    /// standing-valid profile and rung for the shape.
    /// </summary>
    private static PublishedResistanceComparison? AgainstPublishedMoment(
        ApplicationState state, CalcValue<UnitsNet.Torque> ours)
    {
        // The profile is dropped here. Unlike shear, the moment comparison does not look at any
        // method disagreement.
        if (ComparableRowFor(state) is not (_, var published))
            return null;
        var designMoment = UnitsNet.Torque.FromKilonewtonMeters(published.M_u_kNm);
        var figure = Expr.Var("M_u", designMoment.KilonewtonMeters, MomentUnit) with { Label = "published moment resistance" };
        // For example, 145.0 kN·m against 138.2 kN·m gives +6.8 kN·m, a fraction of about 0.049.
        var difference = ours.Value.KilonewtonMeters - designMoment.KilonewtonMeters;
        return Build(Transcribed(figure), Computed(ours.Expr, ours.Symbol, ours.ResultPlainText),
            Difference(Expr.Named("ΔM", Expr.Var("M_Rd", ours.Value.KilonewtonMeters, MomentUnit) with { Label = "design moment resistance" } - figure), difference, MomentUnit),
            difference / designMoment.KilonewtonMeters, published.MomentMethod,
            null, published.Citation);
    }

    /// <summary>
    /// The two or three rows the standing line carries, with the difference figure joined in.
    /// </summary>
    public static (string Line1, string Line2, string? Line3) Lines(PublishedResistanceComparison comparison)
    {
        ArgumentNullException.ThrowIfNull(comparison);
        // The fraction is shown as a percentage, so 0.049 reads "+4.9%".
        var asserted = ProjectionCopy.PublishedResistance(comparison.Published.Symbol, comparison.Published.Display,
            comparison.Difference.Display, Signed(comparison.DifferenceFraction * 100, "%"));
        return (asserted, ProjectionCopy.PublishedResistanceSource(comparison.Basis, comparison.Method, comparison.Citation), comparison.Divergence);
    }

    /// <summary>The profile and its rung's row, or <c>null</c> while either is unknown.</summary>
    private static (HollowCoreProfile Profile, PublishedCapacity Row)?
        ComparableRowFor(ApplicationState state)
    {
        ArgumentNullException.ThrowIfNull(state);
        // Each check below can only decline the comparison. A row is returned only when geometry,
        // strand pattern, rung and concrete grade all trace back to the same catalogued profile.
        if (state.MemberType != MemberType.HollowCoreSlab || state.IsSlab)
            return null;
        if (state.Geometry is not HollowCoreGeometryState geometry)
            return null;
        if (GeometryOriginStandings.For(geometry) != CatalogOriginStanding.AsPublished)
            return null;
        if (StrandPatternStandings.PublishedStanding(state.Prestressing) != CatalogOriginStanding.AsPublished)
            return null;
        if (state.Prestressing.StrandPattern is not StrandPatternOrigin.Published published)
            return null;
        var profile = GeometryOriginStandings.CitedProfile(state.Geometry);
        if (profile is null)
            return null;
        // The strand pattern must cite this very profile. A rung with the same name taken from
        // another profile does not compare.
        if (!string.Equals(published.ProfileId, profile.Id, StringComparison.Ordinal))
            return null;
        var rung = profile.PublishedCapacityFor(published.Rung);
        if (rung is null)
            return null;
        // A rung whose grade has no published f_ck is never compared, whatever grade is on file.
        if (StandardMaterials.Concrete.PublishedFck(rung.ConcreteGrade) is null)
            return null;
        // The grade on file must equal the rung's named grade exactly.
        if (state.Concrete.Grade != StandardMaterials.Concrete.Named(rung.ConcreteGrade))
            return null;
        // Only the first basis case yields a comparable row; the other gives null.
        return rung.Basis.Match<(HollowCoreProfile, PublishedCapacity)?>(
            () => (profile, rung),
            () => null);
    }

    /// <summary>
    /// Whether the governing action is plain sagging: no axial force, no minor-axis moment and a positive major-axis moment.
    /// </summary>
    private static bool IsPlainSagging(UlsDesignActions governing) =>
        governing.N.Kilonewtons == 0 && governing.My.KilonewtonMeters == 0 && governing.Mx.KilonewtonMeters > 0;

    /// <summary>A manufacturer-published figure, as a compared quantity.</summary>
    private static ComparedQuantity Transcribed(Var figure) =>
        new(figure, figure.ToSymbol(), figure.ResultPlainText);

    /// <summary>
    /// A computed value, with its derivation.
    /// </summary>
    private static ComparedQuantity Computed(Expr expr, string symbol, string display) => new(expr, symbol, display);

    /// <summary>The signed difference, built as a re-playable subexpression whose rendering is the assertion's rendering verbatim.</summary>
    private static ComparedQuantity Difference(NamedExpr expr, double value, string unit) => new(expr, expr.ToSymbol(), Signed(value, unit));

    /// <summary>
    /// The basis text is the same for shear and moment, because both published figures are per slab
    /// with self-weight included.
    /// </summary>
    private static PublishedResistanceComparison Build(
        ComparedQuantity published, ComparedQuantity ours, ComparedQuantity difference,
        double differenceFraction, string method, string? divergence, string citation) =>
        new()
        {
            Published = published,
            Ours = ours,
            Difference = difference,
            DifferenceFraction = differenceFraction,
            Method = method,
            Divergence = divergence,
            Basis = "Per slab, self-weight included",
            Citation = citation
        };

    /// <summary>"+1.4", "-2.6", "0" - an unsigned form strands the direction of a disagreement on the page.</summary>
    private static string Signed(double value, string unit) =>
        DisplayFormat.WithUnit(value.ToString("+0.#;-0.#;0", System.Globalization.CultureInfo.InvariantCulture), unit);
}

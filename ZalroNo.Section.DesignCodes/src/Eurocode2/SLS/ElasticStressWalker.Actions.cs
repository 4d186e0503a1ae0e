using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

internal sealed partial class ElasticStressWalker
{
    /// <summary>Whether the actions carry an axial force that shows at the forces page's precision.</summary>
    private bool CarriesAxialForce => !ForcesPagePrecision.ShowsAsZero(_n.Kilonewtons);

    /// <summary>Whether the actions carry a moment that shows at the forces page's precision.</summary>
    private bool CarriesMoment =>
        !ForcesPagePrecision.ShowsAsZero(_mx.KilonewtonMeters) || !ForcesPagePrecision.ShowsAsZero(_my.KilonewtonMeters);

    /// <summary>N_Ed — the axial force, tension positive, one leaf for the walk.</summary>
    private Var AxialForce() => _axialForce ??= Listed(Expr.Var("N_Ed", _n.Kilonewtons, _units.ForceLabel) with
    {
        Label = "design axial force",
        Explanation = "Tension positive.",
    });

    /// <summary>
    /// M — the actions' moment about the axis parallel to the neutral axis, positive where it compresses the
    /// compression face: M_x·n_y + M_y·n_x with n the unit normal toward that face.
    /// </summary>
    private Var MomentAboutTheFibre(CompressionFrame frame) => _moment ??= Listed(Expr.Var("M_Ed",
        _mx.KilonewtonMeters * frame.NormalY + _my.KilonewtonMeters * frame.NormalX, _units.MomentLabel) with
    {
        Label = "design moment",
        Explanation = frame.BendsAboutTheHorizontalAxis ? null : "Resolved about the inclined neutral axis.",
    });

    /// <summary>
    /// The force balance that fixes a cracked neutral axis: the concrete's compression M_NA·S_c/I_II against
    /// the steel's tension M_NA·Σα·A·(d − x)/I_II, their difference the axial force and the prestress.
    /// </summary>
    private IReadOnlyList<Expr> ForceBalance(ElasticSectionState.Cracked c, Expr moment)
    {
        var concrete = Expr.Step("F_c", moment * ConcreteFirstMoment(c) / CrackedSecondMoment(c),
            "Compression in the concrete", UnitConversion.KilonewtonMetrePerMm_to_kN);
        if (c.SteelInTension.Count == 0)
            return [concrete];
        Expr depth = NeutralAxisDepth(c);
        Expr? firstMoment = null;
        int index = 0;
        foreach (var layer in c.SteelInTension)
        {
            int? number = c.SteelInTension.Count > 1 ? ++index : null;
            Expr term = RatioOf(layer.Steel) * AreaOf(SymbolDef.Natural(layer.Steel is ElasticSteel.Bars ? "A_s,t" : "A_p,t").Indexed(number),
                "steel area in tension", layer.Area, null)
                * (Depth(SymbolDef.Natural("d_t").Indexed(number), "depth of the steel in tension", layer.CentroidDepth,
                    "The depth of the steel's centroid.") - depth);
            firstMoment = firstMoment is null ? term : firstMoment + term;
        }
        var steel = Expr.Step("F_s", moment * firstMoment! / CrackedSecondMoment(c),
            "Tension in the steel", UnitConversion.KilonewtonMetrePerMm_to_kN);
        return [concrete, steel];
    }
}

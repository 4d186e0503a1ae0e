using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DesignCodes.Eurocode2.Anchorage;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using System.Collections.Immutable;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Prestress;

/// <summary>
/// Anchorage of a beam end, and the reinforcement a member places in the bottom chord.
///
/// A member bar lies in the same bottom chord as the strands, so it can do the anchoring part of
/// their job: Eurocode 2 Figure 8.3 shows bars run to the support. But it only counts for the
/// stress it can develop at the section.
/// </summary>
internal static class EC2BeamEndAnchorage
{
    /// <summary>
    /// Moment and shear added together, because both pull the chord in the one direction:
    ///
    ///   F_Ed = M_Ed / j_b + V_Ed
    ///
    /// They pull in the same direction, so the tying force is their sum. Designing each alone
    /// leaves the chord short of force where they act together.
    /// </summary>
    public static StepExpr BendingAndShear(Torque moment, StepExpr lever, Expr shear)
    {
        // Hogging moment does not tension the bottom chord, so it is floored at zero and F_Ed is
        // then the shear alone; -50 kNm counts as 0.
        Var m_Ed = Expr.Var("M_Ed", Math.Max(moment.KilonewtonMeters, 0), "kNm")
                       with { Label = "design moment tensioning the bottom chord" };

        // kNm divided by a lever arm in mm gives kNm/mm, so the step converts to kN; 300 kNm / 600
        // mm = 500 kN.
        StepExpr fromMoment = Expr.Step("F_Ed,M", m_Ed / lever, "Chord force from bending",
                                        UnitConversion.KilonewtonMetrePerMm_to_kN);

        return Expr.Step("F_Ed,V", fromMoment + shear, "Chord force from bending and shear", UnitConversion.Kilonewtons);
    }

    public static BeamEndAnchorageResult Check(
        StepExpr local,
        PeakChord peak,
        Force axial,
        ImmutableArray<StepExpr> caps,
        ImmutableArray<Area> strandAreas,
        Pressure f_pd,
        BeamEndSteel steel,
        double gamma_s)
    {
        // With a capped peak the force here is the lesser of the local and peak chord forces; past
        // the resistance the local force is used in full.
        Expr chord = peak switch
        {
            PeakChord.Capped { Force: var force } => Expr.Min(local, force),
            PeakChord.PastItsResistance => local,
        };
        // Only tension adds to the chord force; axial compression is never subtracted.
        if (axial > Force.Zero)
            chord = chord + (Expr.Var("N_Ed", axial, ForceUnit.Kilonewton)
                                 with { Label = "design axial tension" });

        // Tension force to be anchored: EN 1992-1-1 6.2.3(7) and 9.2.1.4(2).
        StepExpr tensionForce = Expr.Step("F_td", chord, "Tension force to anchor", UnitConversion.Kilonewtons)
            with
            {
                EurocodeRef = ClauseCitation.Reference("6.2.3(7), 9.2.1.4(2)"),
                Explanation = peak is PeakChord.PastItsResistance
                                  ? "Not capped at the chord force at the peak moment: the section there is past its bending resistance, so the force here is taken in full." : null
            };

        Var strandStrength = Expr.Var("f_pd", f_pd, PressureUnit.Megapascal) with { Label = "design tendon strength" };

        Expr T_strands = new Const(0);

        for (int i = 0; i < strandAreas.Length; i++)
        {
            // Empty strand entries are skipped, but the index still comes from the position in
            // strandAreas, and caps must line up with strandAreas by index.
            if (strandAreas[i] <= Area.Zero)
                continue;
            var a_pt = Expr.Var(SymbolDef.Natural("A_p,t").Indexed(strandAreas.Length == 1 ? null : i + 1),
                                 strandAreas[i], AreaUnit.SquareMillimeter)
                               with { Label = "tendon area in the bottom chord" };
            // Each strand counts for the lesser of its own stress cap and f_pd.
            T_strands = T_strands + a_pt * Expr.Min(caps[i], strandStrength);

        }
        StepExpr anchoredByStrands = Expr.Step("F_p,anch", T_strands, "Force the strands anchor",
                                                UnitConversion.Newtons_to_kN)
                                        with { EurocodeRef = ClauseCitation.Reference("8.10.2.3") };

        // Only bars that reach this section count.
        var membersBars = steel.MemberBars.Where(set => Reaches(set, steel)).ToList();
        var endBars = steel.EndBars.Where(set => Reaches(set, steel)).ToList();

        // The end grade is always passed so its f_yd exists even where no end bar reaches; YieldOf
        // would otherwise find no grade.
        var bands = new AnchoredBars(steel, gamma_s, [.. membersBars, .. endBars], [steel.EndF_yk]);

        Expr anchoredByBars = anchoredByStrands;
        if (membersBars.Count > 0)
            anchoredByBars = anchoredByBars + bands.MemberForce(membersBars);

        Expr f_yd = bands.YieldOf(steel.EndF_yk).Expr;
        // A surplus of anchored force gives zero, not a negative area; 400 kN to anchor with 250
        // kN anchored and f_yd = 435 MPa needs 150 kN / 435 MPa ≈ 345 mm².
        StepExpr required = Expr.Step("A_s,req",
                         Expr.Max(tensionForce - anchoredByBars, new Const(0)) / f_yd,
                         "Required end reinforcement",
                         UnitConversion.KilonewtonPerMegapascal_to_SquareMm);

        // With no end bars, a zero area times f_yd keeps the step in the output.
        Expr fromEndBars = endBars.Count > 0
                ? bands.ForceOf(endBars, "A_s", "provided end reinforcement")
                : (Expr.Var("A_s", Area.Zero, AreaUnit.SquareMillimeter) with { Label = "provided end reinforcement" }) * f_yd;

        StepExpr anchoredByEnd = Expr.Step("F_s,Rd", fromEndBars, "Force the end bars anchor",
                                          UnitConversion.Newtons_to_kN)
                                        with
            {
                Explanation = endBars.Any(set => set.Development is BarDevelopment.LoopOrWelded) ? "A loop or a welded end anchors the end bars, so they carry $f_{yd}$ at the section." : null
            };

        StepExpr anchored = Expr.Step("F_Rd", anchoredByBars + anchoredByEnd, "Total anchored force", UnitConversion.Kilonewtons);

        return new BeamEndAnchorageResult(tensionForce, anchoredByStrands, anchored, required.AsCalcValue<Area>());
    }

    /// <summary>
    /// What the member's bottom bars that reach the section anchor:
    ///
    ///   F_s,m = Σ A_s,m,i · f_s,i
    ///
    /// Each grade is taken at its own design yield strength. Null where no member bar reaches
    /// the section.
    /// </summary>
    public static StepExpr? MemberBarForce(BeamEndSteel steel, double gamma_s)
    {
        var bars = steel.MemberBars.Where(set => Reaches(set, steel)).ToList();

        // A fresh instance with no extra grades, so grade and straight-bar numbering start over
        // for this call.
        return bars.Count == 0 ? null : new AnchoredBars(steel, gamma_s, bars, []).MemberForce(bars);
    }

    /// <summary>
    /// Whether the set counts at the section: it must have an area, and a straight bar, which
    /// stops one cover short of the beam end, must lie further from the end than that cover.
    /// </summary>
    private static bool Reaches(BeamBarSet set, BeamEndSteel steel)
    {
        if (set.Area <= Area.Zero) return false;

        // Bars with any other development always reach; a straight bar needs a positive length x -
        // c.
        return set.Development is not BarDevelopment.Straight { Bond.Cover: var c } || steel.FromBeamEnd > c;

    }

    private static Expr StraightBarStress(
        BarDevelopment.Straight bar, CalcValue<Pressure> f_yd, BeamEndSteel steel, int? number) {

        StepExpr cover = bar.Bond.ClearSpacing is { } spacing
            ? EC2BarAnchorage.CoverDimension(bar.Bond.Cover, spacing, number)
            : EC2BarAnchorage.CoverDimension(bar.Bond.Cover, number);

        CalcValue<Length> anchorage = EC2BarAnchorage.For(bar.Diameter, f_yd, steel.F_ctd, bar.Bond.Condition, cover, number).Tension;

        // The bar's length between this section and where it stops, and the stress that length
        // can develop against its anchorage length.

        var x = Expr.Var("x", steel.FromBeamEnd, LengthUnit.Millimeter)
                                 with { Label = "distance from the beam end" };

        Var c = Expr.Var(SymbolDef.Natural("c").Indexed(number), bar.Bond.Cover, LengthUnit.Millimeter)
                             with { Label = "end cover" };

        // x = 200 mm with c = 40 mm leaves l_x = 160 mm to develop stress against the anchorage
        // length.
        StepExpr length = Expr.Step(SymbolDef.Natural("l_x").Indexed(number), x - c,
                                    "Bar length between the section and the beam end", UnitConversion.Millimeters)
                                  with { Explanation = "A straight bar stops one cover short of the beam end." };

        return EC2BarAnchorage.TensionCap(length, f_yd, anchorage, number).Expr;
    }

    /// <summary>
    /// The bars anchored at one beam end.
    ///
    /// Every distinct grade gets its own design yield strength, numbered where there is more than
    /// one, and straight bars are numbered in the order their stresses are built, where there is
    /// more than one.
    /// </summary>
    private sealed class AnchoredBars
    {
        private readonly BeamEndSteel _steel;
        private readonly List<double> _grades;
        private readonly List<CalcValue<Pressure>> _yields;

        /// <summary>How many straight bar sets there are: see <see cref="StraightBarStress"/>.</summary>
        private readonly int _straight;
        /// <summary>
        /// Advanced each time a straight bar's stress is built, so numbers follow the order of
        /// ForceOf calls. Passing the same straight set through ForceOf twice would number past
        /// _straight.
        /// </summary>
        private int _numbered;

        /// <summary>
        /// <paramref name="otherGrades"/> are grades that need a design yield strength even where
        /// no set carries them.
        /// </summary>
        public AnchoredBars(BeamEndSteel steel, double gamma_s, IReadOnlyList<BeamBarSet> sets, IReadOnlyList<Pressure> otherGrades)
        {
            _steel = steel;

            // Every distinct grade, from the sets and the others.
            _grades = sets.Select(set => set.F_yk.Megapascals).Concat(otherGrades.Select(f_yk => f_yk.Megapascals)).Distinct().ToList();

            // Grades are matched by exact megapascal value; YieldOf relies on the same list order,
            // and a grade not found here gives index -1.
            _yields = _grades.Select((f_yk, i) => MaterialExprs.Fyd(Pressure.FromMegapascals(f_yk), gamma_s, _grades.Count == 1 ? null : i + 1)).ToList();
            _straight = sets.Count(set => set.Development is BarDevelopment.Straight);
        }

        public CalcValue<Pressure> YieldOf(Pressure f_yk) => _yields[_grades.IndexOf(f_yk.Megapascals)];

        /// <summary>The force the member's bottom bars anchor: the part of F_Rd that is theirs.</summary>
        public StepExpr MemberForce(IReadOnlyList<BeamBarSet> sets) =>
            Expr.Step("F_s,m", ForceOf(sets, "A_s,m", "member bars in the bottom chord"),
                      "Force the member's bottom bars anchor", UnitConversion.Newtons_to_kN)
                with { EurocodeRef = ClauseCitation.Reference("9.2.1.4(2)") };

        /// <summary>Σ A_s,i · f_s,i, each set at the stress it develops at the section.</summary>
        public Expr ForceOf(IReadOnlyList<BeamBarSet> sets, [NaturalNotation] string symbol, string label)
        {
            Expr sum = new Const(0);
            for (int i = 0; i < sets.Count; i++)
            {
                // The subscript is the position within the list passed in, not within the beam's
                // sets.
                sum += (Expr.Var(SymbolDef.Natural(symbol).Indexed(sets.Count == 1 ? null : i + 1), sets[i].Area, AreaUnit.SquareMillimeter)
                    with { Label = label }) * StressOf(sets[i]);

            }
            return sum;
        }

        private Expr StressOf(BeamBarSet set) => set.Development switch
        {
            BarDevelopment.LoopOrWelded => YieldOf(set.F_yk).Expr,
            BarDevelopment.Stated { Anchorage.TensionCap: var stress } => stress.Expr,
            BarDevelopment.Straight bar => StraightBarStress(bar, YieldOf(set.F_yk), _steel, _straight == 1 ? null : ++_numbered),
        };
    }

}

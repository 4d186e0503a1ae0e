using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ZalroNo.DesignCodes;
using ZalroNo.DesignCodes.Eurocode2;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using static ZalroNo.Section.DomainObjects.Expressions.PopupVerification;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

// Re-walks the converged ULS state into the optimizer's native verification types, driving the derivation through the same analysis
// helpers the solver uses and building Expr trees instead of numbers. The walk proves itself first: its M_Rd must agree with the
// reported M_Rd, or it is withheld.
public static partial class FailureStateWalk
{
    /// <summary>
    /// This tolerance is relative to the reported M_Rd. At 500 kNm it allows 0.05 kNm of divergence
    /// before the walk is withheld.
    /// </summary>
    private const double MomentAgreementRel = 1e-4;
    private const double ForceAgreementRel = 1e-6;
    private const double StrainAgreementRel = 1e-9;
    private const double SymbolAgreementRel = 1e-9;
    private const double RectangleRel = 1e-7;
    private const double LayerDepthStep_m = 1e-6;
    private const double LayerInputAgreementRel = 1e-6;
    private const double DecompressionStrainFloor = 1e-12;
    private const double HoleRadiusAllowance = 1.1;

    // The walk's verification family for a converged ultimate state, or null where the walk cannot be trusted
    public static SolvedState? For(
        ConcreteSection section,
        UltimateBendingResults state,
        Angle theta,
        SymbolDef momentSymbol,
        double reportedMomentKnm,
        PerMetreUnits units,
        FinalPrestressLosses? prestressLosses,
        IReadOnlySet<Guid> barsInTheLinksBend,
        Serilog.ILogger? log)
    {
        // The negated comparisons also reject NaN, because every comparison with NaN is false;
        // this also guarantees that the division below never divides by zero.
        if (!(state.depth_NA.Value > 0) || !double.IsFinite(state.depth_NA.Value) || !(reportedMomentKnm > 0))
            return null; // a degenerate or non-compressive state has nothing to walk
        var terms = section.GetUltimateStateTerms(state, theta);
        var loadTerm = terms.Concrete;
        if (terms.HasMeshedReinforcement || loadTerm == null)
            return null; // meshed reinforcement cannot be an anchored root yet
        var walk = Walker.Run(section, terms, loadTerm, momentSymbol, units, prestressLosses, barsInTheLinksBend, log);
        // A null walk is passed on without a warning here; only a moment disagreement is logged.
        if (walk == null)
            return null;
        // Only the magnitude is compared, so a walk whose moment comes out with the opposite sign
        // still agrees.
        var walkKnm = Math.Abs(walk.MomentResistance.Evaluate());
        // The check is relative to the reported value. For example, with 250 kNm reported, a walk
        // giving 250.03 kNm differs by 1.2e-4 and is withheld, while 250.02 kNm passes.
        var disagreement = Math.Abs(walkKnm - reportedMomentKnm) / reportedMomentKnm;
        if (disagreement > MomentAgreementRel)
        {
            // a divergence past the response's own rounding is a walk bug and never a design fact: withhold with a reason
            log?.Warning("Failure-state walk M_Rd ({Walk:F3} kNm) differs from the reported M_Rd ({Reported:F3} kNm) by {Rel:E2}; the walk is withheld.", walkKnm, reportedMomentKnm, disagreement);
            return null;
        }
        // The roots are returned only after their M_Rd has matched the reported value.
        return new SolvedState(walk.Roots, "Verification: failure state (EC2 §6.1)");
    }

    // The walk: the optimizer's roots with M_Rd as their product
    private sealed record Walk(IReadOnlyList<Expr> Roots, StepExpr MomentResistance);

    // The evaluation key of a reinforcement grade's strain law
    private static object LawKey(StressStrainProfile profile) => profile switch
    {
        StrandDesignCurve strand => strand.Parameters,
        SteelInclinedHardening inclined when inclined.Eurocode2 is { } eurocode2 => (eurocode2, inclined.Branch),
        SteelElasticPlastic elasticPlastic when elasticPlastic.Eurocode2 is { } eurocode2 => eurocode2,
        _ => profile
    };

    // A grade's strand curve - either the registered record or the brittle profile's carrier - or null for any other law
    private static StrandDesignCurve? Curve(StressStrainProfile profile)
        => (profile is AnchorageCappedStrandProfile brittle ? brittle.Law : profile) as StrandDesignCurve;

    // The tag plus the operand-parent suffix the optimizer keys the group's fixed inputs on
    private static string Tag(string steel, int? index) => index is { } i
        ? string.Create(CultureInfo.InvariantCulture, $"{steel},{i}")
        : steel;

    /// <summary>
    /// Tag(steel, i) always equals steel + Suffix(i), so keep the two formats identical. The
    /// invariant culture keeps the index's digits independent of the user's locale.
    /// </summary>
    private static string Suffix(int? index) => index is { } i
        ? string.Create(CultureInfo.InvariantCulture, $",{i}")
        : "";

    // Agreement within a relative tolerance of the reference, or an absolute floor
    private static bool Agrees(double value, double reference, double relative = 1e-9, double absolute = 0d)
        => Math.Abs(value - reference) <= Math.Max(relative * Math.Abs(reference), absolute);

    // The distinct concrete stress-strain profiles behind the section's groups, by reference; non-Concrete groups contribute none
    private static List<StressStrainProfile> ConcreteProfiles(ConcreteSection section)
        => section.ConcreteGeometries
            .Select(g => g.Material is DomainObjects.Materials.Concrete c ? c.UltimateStressStrainProfile : null)
            .Distinct(ReferenceEqualityComparer.Instance)
            .Cast<StressStrainProfile>()
            .ToList();

    // The ultimate concrete strain symbol for the section's single concrete law, or the generic one
    private static string UltimateStrainSymbol(ConcreteSection section)
        => ConcreteProfiles(section) is { Count: 1 } profiles
            ? profiles[0] switch
            {
                RectangularStressBlock => "ε_cu3",
                ParabolicRectangularProfile => "ε_cu2",
                _ => "ε_cu"
            }
            : "ε_cu";

    private sealed record Hole(Length Depth, Area Area);

    private sealed record NetSection(
        Var Modulus,
        Var Area,
        Var SecondMoment,
        Var Eccentricity,
        Point Centroid);

    private sealed record RectangleZone(
        Var Width,
        Var Eta,
        Var Lambda,
        StepExpr DesignStrength,
        Length Depth)
    {
        /// <summary>
        /// The block stress is η times the design strength. For example, η = 1.0 with 20 MPa gives
        /// 20 MPa.
        /// </summary>
        public Expr BlockStress => Eta * DesignStrength;
        /// <summary>
        /// The bound is strict, so a depth exactly equal to the zone depth falls outside it.
        /// </summary>
        public bool Holds(Length depth) => depth < Depth;
    }

    // One main grade's evaluation key: its strain law and the operand-parent tag the optimizer keys the group's fixed inputs on
    private sealed partial record Grade;
}

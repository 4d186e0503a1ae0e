/*
 * Builds the EC2 longitudinal chord adequacy check as a chain of labelled expression steps that
 * ends in demand, resistance and utilisation. Check unpacks the ChordAddends case into the shear
 * and torsion data and two flags. It sums the tension-chord demand from the bending chord force,
 * half of a tensile N_Ed, the shear's additional tension and the torsion share, then compares that
 * with A_sl times the design yield. TorsionShares splits each torsion sub-section's longitudinal
 * force between the two chords by lever arm. CompressionChord checks the steel outside A_sl
 * against the compression-chord share, less the compressive force already available in that chord.
 */
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using System.Globalization;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>
/// EC2 6.2.3(7): checks the longitudinal reinforcement for the additional chord force from
/// shear and torsion. The addends to include are chosen at the caller through
/// <see cref="ChordAddends"/>. The tension chord is checked against its steel at f_yd; where
/// torsion is present, the steel outside the tension chord is checked against the compression
/// chord's share of the torsion force.
/// </summary>
internal static class EC2LongitudinalChordCalculator
{
    /// <summary>
    /// Attached only where the addends shift and N_Ed is negative. A compressive N_Ed never enters
    /// the sums, because only N_Ed &gt; 0 builds F_N.
    /// </summary>
    private const string CompressiveNTakenAsZero = "Compressive $N_{Ed}$ taken as zero (safe-side)";

    /// <summary>
    /// For the tension chord the result carries demand, resistance, A_sl and utilisation, plus a
    /// nested compression-chord check when torsion is present. For OppositeTheStrands with torsion,
    /// the compression-chord figures take the tension chord's place. M_Ed and T_Ed enter as
    /// absolute values; which chord is tensioned comes from geom.Band.
    /// </summary>
    public static LongitudinalChordAdequacyResult Check(
            ConcreteSection section,
            ChordAddends addends,
            SectionShearGeometry geom,
            Torque M_Ed, Force N_Ed, double gamma_s,
            PerMetreUnits units)
    {
        // governs3DStyle decides whether the shear's ΔF_td joins the tension-chord sum and whether
        // stirrups are required. shifts decides whether flexure and N_Ed enter at all. A subtype
        // not listed here makes the switch throw at runtime.
        var (shear, torsion, governs3DStyle, shifts) = addends switch
        {
            ChordAddends.OffPeak          o => (o.Shear, o.Torsion, true, true),
            ChordAddends.AtPeakMoment     a => (a.Shear, a.Torsion, false, true),
            ChordAddends.TorsionAlone     t => (t.Shear, t.Torsion, false, false),
            ChordAddends.OppositeTheStrands o => (o.Shear, o.Torsion, false, false),
            ChordAddends.CappedAlongTheMember c => (c.Shear, c.Torsion, true, true),
        };

        var stirrups = shear.Capacity.HasProvidedStirrups;
        if (governs3DStyle && !stirrups)
        {
            // Without stirrups the additional chord tension follows the a_l = d shift rule,
            // which is a separate check.
            throw new InvalidOperationException(
                "Longitudinal chord adequacy is defined only for a stirruped (truss-model) section: "
                + "without stirrups the additional chord tension follows the a_l = d shift rule, a "
                + "separate scoped check (ADR-0081). Gate on the capacity subtype before calling.");
        }

        // Both evaluated cot θ values go to OneStrutAngle.RefuseMismatch, so that the single cot
        // chosen below serves shear and torsion alike.
        if (stirrups && torsion is not null)
            OneStrutAngle.RefuseMismatch(shear.Capacity.CotTheta.Evaluate(), torsion.Capacity.CotTheta.Evaluate());

        // Where torsion is present its cot θ is used, otherwise the shear's.
        Expr cot = torsion?.Capacity.CotTheta ?? shear.Capacity.CotTheta;
        // Resolved before any step is built, so a section without EC2 bars throws here.
        var f_yk = ResolveCharacteristicYield(section);

        Var M_var = Expr.Var("M_Ed", Math.Abs(M_Ed.KilonewtonMeters), units.MomentLabel)
            with { Label = "design bending moment" };
        StepExpr z_var = geom.Partition.ZNode;
        StepExpr? deltaFN = null;

        Expr moment = M_var;
        // Only a tensile (positive) N_Ed builds F_N. For zero or compressive N_Ed, deltaFN stays
        // null and the moment is M_Ed alone.
        if (N_Ed > Force.Zero)
        {
            Var N_var = Expr.Var("N_Ed", N_Ed, ForceUnit.Kilonewton) with { Label = "design axial force" };
            deltaFN = Expr.Step("F_N",
                    new Const(0.5) * N_var,
                    "Half of $N_{Ed}$ on each chord", units.ForceKn)
                with { EurocodeRef = "EN 1992-1-1:2023 Eq. (8.51)" };
            // Eq. 8.51 adds N/2 to each chord; where the centroid lies off mid-z, the moment of
            // N_Ed about mid-z is added to the bending moment.
            if (AxialMomentAboutMidZ(section, geom, N_var, z_var, units) is { } couple)
                moment = M_var + couple;
        }

        // Example: M_Ed = 200 kNm and z = 400 mm give 200 / 0.4 m = 500 kN.
        var flexure = Expr.Step("F_Ed,M", moment / z_var,
                "Chord force from bending", units.ForceFromKnmPerMm)
            with { EurocodeRef = deltaFN is null ? "EC2 6.2.3(7)" : "EN 1992-1-1:2023 Eq. (8.51)" };

        // The additional tensile force comes from resolving V_Ed into the truss model's
        // diagonals, so it exists only where stirrups are provided.
        StepExpr? deltaFtd;
        if (!stirrups)
            deltaFtd = null;
        else
        {
            // Example: V_Ed = 300 kN with cot θ = 2.5 gives ΔF_td = 0.5 × 300 × 2.5 = 375 kN.
            deltaFtd = Expr.Step("Δ F_td", new Const(0.5) * shear.V_Ed.Expr * cot,
                    "Additional longitudinal tensile force", units.ForceKn)
                with { EurocodeRef = "EC2 Eq. 6.18" };
            deltaFtd = deltaFtd with { Explanation = $"Vertical stirrups ($\\alpha$ = 90°), so $\\cot\\alpha = 0$" };
        }

        // V_Ed and T_Ed share one cot.
        (StepExpr deltaFtp, StepExpr deltaFcp)? torsionShares = torsion is null ? null
            : TorsionShares(torsion, cot, geom, z_var, units);

        Expr chordForceExpr;
        // Example for OffPeak: flexure 500, F_N 50 and ΔF_td 375 give 925 kN before the torsion
        // share. For CappedAlongTheMember the shifted value is instead the lesser of F_Ed,V and
        // F_Ed,max. AtPeakMoment shifts but leaves out ΔF_td.
        if (shifts)
        {
            chordForceExpr = flexure;
            if (deltaFN is not null) chordForceExpr += deltaFN;
            if (governs3DStyle && deltaFtd is not null)
            {
                // Along the member, the shifted chord force is capped at the force at the peak moment.
                chordForceExpr = addends is ChordAddends.CappedAlongTheMember capped
                    ? Expr.Min(Shifted(chordForceExpr, deltaFtd, units), PeakCap(capped.Peak, units))
                    : chordForceExpr + deltaFtd;
            }
            if (torsionShares is var (deltaFtp, _))
                chordForceExpr += deltaFtp;
        }
        else
            chordForceExpr = torsionShares!.Value.deltaFtp;

        var undecidedSignOfN = shifts && N_Ed < Force.Zero
            ? CompressiveNTakenAsZero
            : null;

        var chordForce = Expr.Step("F_Ed,chord", chordForceExpr, "Total tension-chord demand", units.ForceKn)
            with { EurocodeRef = "EC2 6.2.3(7)", Annotation = undecidedSignOfN };

        var f_yd = Expr.Var("f_yk", f_yk, PressureUnit.Megapascal) with { Label = "characteristic yield strength" };
        var gammaS = Expr.Var("γ_s", gamma_s) with { Label = "partial factor for reinforcement" };
        StepExpr designYield = MaterialExprs.DesignYield(f_yd, gammaS, "f_yd");
        var chordSteel = Expr.Var("A_sl", geom.A_sl, AreaUnit.SquareMillimeter) with { Label = "longitudinal bars in the tension chord" };
        // A_sl f_yd: the tension-chord resistance, at the design strength.
        var chordResistance = Expr.Step("F_Rd,chord", chordSteel * designYield,
                "Tension-chord resistance", units.Force)
            with { EurocodeRef = "EC2 6.2.3(7)" };

        // The compressive force available in the compression chord: the flexural chord force less
        // the shear's additional tension and the axial share. Present only where the addends shift.
        Expr? requiredTornsion = null;
        // Example: 500 − 375 − 50 = 75 kN available in the compression chord. A negative result
        // marks that chord as being in tension. Cases that do not shift leave this null, so the
        // compression-chord demand is the whole torsion share.
        if (shifts)
        {
            requiredTornsion = deltaFtd is null ? flexure : flexure - deltaFtd;
            if (deltaFN is not null) requiredTornsion -= deltaFN;    // the chord's share of N_Ed
        }

        var compressionChord = torsion is not null && torsionShares is var (_, deltaFcp)
            ? CompressionChord(section, geom, deltaFcp, requiredTornsion, undecidedSignOfN, designYield, units, torsion.Capacity.Clauses)
            : null;

        // No CompressionChord is nested here, because its figures become the main result.
        if (addends is ChordAddends.OppositeTheStrands && compressionChord is { } shared)
        {
            // Here the compression-chord check is the whole check.
            return new LongitudinalChordAdequacyResult(
                shared.Demand, shared.Capacity, addends, geom.z, shared.A_sl, shared.Utilization,
                CompressionChord: null);
        }

        // RatioCheck.For derives the utilisation from the demand and resistance steps.
        return new LongitudinalChordAdequacyResult(
            chordForce.AsCalcValue<Force>(),
            chordResistance.AsCalcValue<Force>(),
            addends, geom.z, geom.A_sl,
            RatioCheck.For(chordForce, chordResistance),
            compressionChord);
    }

    // The steel outside the tension chord must resist the compression chord's share of the
    // torsion force beyond the compressive force already available in that chord.
    private static CompressionChordCheck CompressionChord(
            ConcreteSection section, SectionShearGeometry geom,
            StepExpr torsionShare, Expr? requiredTornsion, string? compressiveNIgnored,
            StepExpr f_yd, PerMetreUnits units, TorsionClauses clauses)
    {
        // Without an available force (non-shifting cases), the demand is the torsion share
        // unchanged.
        Expr required = torsionShare;
        // A negative available force means the chord is in tension.
        var chordIsInTension = requiredTornsion is not null && requiredTornsion.Evaluate() <= -1e-10;
        if (requiredTornsion is not null)
        {
            var inTension = chordIsInTension ? "The chord is in tension; this adds to its steel demand." : null;
            var chordForceToResist = Expr.Step("F_cd", requiredTornsion,
                    "Compressive force available in the chord", units.ForceKn)
                with
                {
                    EurocodeRef = "EN 1992-1-1:2023 Eq. (8.52)",
                    Explanation = clauses.AvailableChordForceSource,
                    Annotation = inTension is not null && compressiveNIgnored is not null
                        ? $"{inTension} {compressiveNIgnored}."
                        : inTension ?? compressiveNIgnored,
                };
            // The compression chord's demand is its torsion share less the compressive force
            // already available in it.
            required = torsionShare - chordForceToResist;
        }

        var chordForce = Expr.Step("F_Ed,c",
                Expr.Clamp(required, new Const(0.0)),
                "Compression-chord steel demand", units.ForceKn)
            with { EurocodeRef = clauses.CompressionChord };

        // All bars and bonded strands not counted in the tension chord's A_sl.
        var chordSteel = CompressionChordSteel(section, geom);
        var chordSteelExpr = Expr.Var("A_sl,c", chordSteel, AreaUnit.SquareMillimeter)
            with { Label = "longitudinal bars outside the tension chord",
                   Explanation = "Every longitudinal bar outside the tension chord's $A_{sl}$." };
        var chordResistance = Expr.Step("F_Rd,c", chordSteelExpr * f_yd,
                "Compression-chord steel resistance", units.Force)
            with { EurocodeRef = clauses.CompressionChord };

        return new CompressionChordCheck(
            chordForce.AsCalcValue<Force>(), chordResistance.AsCalcValue<Force>(),
            chordSteel, RatioCheck.For(chordForce, chordResistance), chordIsInTension);
    }

    private static Area CompressionChordSteel(ConcreteSection section, SectionShearGeometry geom)
    {
        // Example: 3000 mm² of bars plus 500 mm² of strands, less A_sl = 2000 mm², gives 1500 mm².
        // Anything below 1e-6 mm², negative included, is reported as zero.
        double outside = section.LumpedReinforcementGeometries.Sum(r => r.Geom.Area.SquareMillimeters)
            + section.BondedStrandGeometries.Sum(s => s.Geom.Area.SquareMillimeters)
            - geom.A_sl.SquareMillimeters;
        return Area.FromSquareMillimeters(outside < 1e-6 ? 0 : outside);
    }

    // The torsion force's chord shares, split by each sub-section's lever arm z_k about the
    // compression chord.
    private static (StepExpr deltaFtp, StepExpr deltaFcp) TorsionShares(ChordTorsion torsion, Expr cot,
            SectionShearGeometry geom, Expr z_var, PerMetreUnits units)
    {
        Var T_Ed_var = Expr.Var("T_Ed", UnitsNet.Torque.FromKilonewtonMeters(Math.Abs(torsion.T_Ed.KilonewtonMeters)), TorqueUnit.KilonewtonMeter)
            with { Label = "design torsional moment" };
        // d − z, only where d exceeds z. CompressionFaceToCentroid adds that same offset to y_k,
        // and z_k subtracts it again. Example: d = 450, z = 400 and chord-to-centroid 250 give y_k
        // = 300 and z_k = 250.
        var d_var = geom.d > geom.z ? Expr.Var("d", geom.d, LengthUnit.Millimeter) with { Label = "effective depth" } - z_var : null;
        var clauses = torsion.Capacity.Clauses;

        var deltaFtps = new List<Expr>();
        var deltaFcps = new List<Expr>();
        // index can be null, in which case ChordShare returns the share without its own step or
        // clamp.
        foreach (var (rectangle, index, term) in torsion.Capacity.LongitudinalForces(T_Ed_var, cot))
        {
            var y_k  = Expr.Var(TorsionSubSectionGeometries.Suffix("y_k", index), CompressionFaceToCentroid(geom, rectangle.Rectangle), LengthUnit.Millimeter)
                with { Label = "depth of the thin-walled centroid",
                       Explanation = "Depth of the thin-walled centroid below the compression face." };

            var z_k = Expr.Step(TorsionSubSectionGeometries.Suffix("z_k", index),
                    (d_var is null ? y_k : y_k - d_var),
                    "Lever arm of the torsion force about the compression chord",
                    UnitConversion.Millimeters);
            // Example: term = 200 kN, z_k = 250 and z = 400 give a tension share of 125 kN and a
            // compression share of 75 kN. The two add up to the term unless a negative share is
            // clamped.
            deltaFtps.Add(ChordShare(term * z_k / z_var, "Δ F_td,T",
                "Tension-chord", index, units, clauses));
            deltaFcps.Add(ChordShare(term * (z_var - z_k) / z_var, "Δ F_cd,T",
                "Compression-chord", index, units, clauses));
        }

        // Sum reads terms[0], so LongitudinalForces must yield at least one sub-section.
        StepExpr deltaFtp = Expr.Step("Δ F_td,T", Sum(deltaFtps),
                $"Tension-chord share of the torsion force", units.ForceKn)
                with { EurocodeRef = clauses.ChordShare };
        StepExpr deltaFcp = Expr.Step("Δ F_cd,T", Sum(deltaFcps),
                $"Compression-chord share of the torsion force", units.ForceKn)
                with { EurocodeRef = clauses.ChordShare };
        return (deltaFtp, deltaFcp);
    }

    private static Expr ChordShare(Expr share, [NaturalNotation] string symbol,
            string chord, int? index, PerMetreUnits units, TorsionClauses clauses)
    {
        // An unindexed share stays a plain expression inside the summed step.
        if (index is null)
            return share;

        // A sub-section's share is clamped at zero.
        return Expr.Step(TorsionSubSectionGeometries.Suffix(symbol, index),
                Expr.Max(share, new Const(0.0)),
                $"{chord} share of the sub-section's torsion force", units.ForceKn)
            with { EurocodeRef = clauses.ChordShare };
    }

    /// <summary>
    /// The uncapped shifted chord force, which is passed to Expr.Min against PeakCap in the capped
    /// case.
    /// </summary>
    private static StepExpr Shifted(Expr chord, StepExpr deltaFtd, PerMetreUnits units)
        => Expr.Step("F_Ed,V", chord + deltaFtd,
                $"Chord force with the shear's additional tension", units.ForceKn)
            with { EurocodeRef = "EC2 Eq. 6.18" };

    /// <summary>
    /// Example: a peak moment of 300 kNm with z_max = 400 mm gives 750 kN. The position is printed
    /// with two decimals in the invariant culture, so it reads the same under any locale.
    /// </summary>
    internal static StepExpr PeakCap(ChordPeak capped, PerMetreUnits units)
    {
        var M_max = Expr.Var("M_Ed,max", Math.Abs(capped.Peak.Moment.KilonewtonMeters), units.MomentLabel)
            with { Label = "peak moment tensioning this chord",
                   Explanation = "The largest moment along the member, in the same combination, of the sign that tensions this chord." };
        var z_max = Expr.Var("z_max", capped.Z, LengthUnit.Millimeter) with { Label = "lever arm at the peak",
                Explanation = $"Solved at x = {capped.Peak.At.Meters.ToString("0.00", CultureInfo.InvariantCulture)} m, where the peak moment acts." };
        return Expr.Step("F_Ed,max", M_max / z_max, "Chord force at the peak moment", units.ForceFromKnmPerMm)
            with { EurocodeRef = "EC2 Eq. 6.18" };
    }

    /// <summary>
    /// Left fold with +; an empty list throws on terms[0].
    /// </summary>
    private static Expr Sum(List<Expr> terms) => terms.Skip(1).Aggregate(terms[0], (acc, t) => acc + t);

    private static StepExpr? AxialMomentAboutMidZ(ConcreteSection section, SectionShearGeometry geom,
            Expr N_Ed_var, Expr z_var, PerMetreUnits units)
    {
        // The elastic centroid's coordinate along the bending axis.
        var toward = geom.Axis switch
        {
            ShearAxis.Vy => section.ElasticCentroid.Y,
            ShearAxis.Vx => section.ElasticCentroid.X,
        };
        // Distance from the compression chord to the centroid, signed so that it grows toward the
        // tension chord.
        var a = CompressionChordTo(geom, toward);
        // A centroid at mid-z gives N_Ed no moment about it.
        if (LengthPrecision.ShowsAsZero(a - geom.z / 2)) return null;

        var a_c = Expr.Var("a_c", a, LengthUnit.Millimeter) with { Label = "compression chord to centroid",
            Explanation = "Distance from the compression chord to the elastic centroid." };
        // Example: a_c = 250 and z = 400 give e_N = 50 mm. With N_Ed = 100 kN, M_N = 5000 kNmm = 5
        // kNm. A centroid nearer the compression chord gives a negative e_N, which reduces the
        // moment.
        var e_N = Expr.Step("e_N", a_c - new Const(0.5) * z_var,
                $"Eccentricity of $N_{{Ed}}$ from mid-z, toward the tension chord", UnitConversion.Millimeters)
            with { EurocodeRef = "EN 1992-1-1:2023 Fig. 8.9" };
        return Expr.Step("M_N", N_Ed_var * e_N, "Moment of $N_{Ed}$ about mid-z", units.MomentFromKnMm)
                with { EurocodeRef = "EN 1992-1-1:2023 Fig. 8.9" };
    }

    private static Length CompressionFaceToCentroid(SectionShearGeometry geom, TorsionSubSection rectangle)
    {
        // The sub-section's mid-point along the bending axis.
        var coordinate = geom.Axis switch
        {
            ShearAxis.Vy => rectangle.MinY + rectangle.Height / 2,
            ShearAxis.Vx => rectangle.MinX + rectangle.Width / 2,
        };
        // d - z where d exceeds z, plus the distance from the compression chord to the
        // sub-section's centroid.
        return (geom.d > geom.z ? geom.d - geom.z : Length.Zero) + CompressionChordTo(geom, coordinate);
    }

    /// <summary>
    /// Oriented by which fibre is in compression, so the distance is positive from the chord toward
    /// the tension side. Example: Chord = 500 and coordinate = 300 with compression at the max
    /// fibre give 200 mm.
    /// </summary>
    private static Length CompressionChordTo(SectionShearGeometry geom, Length coordinate)
        => geom.Band.CompressionAtMaxFibre
            ? geom.Band.Chord - coordinate
            : coordinate - geom.Band.Chord;

    private static Pressure ResolveCharacteristicYield(ConcreteSection section)
    {
        // Only lumped bars with an EC2 steel profile are considered; strands are not. The smallest
        // f_yk governs, so bars of 500 and 400 MPa give 400 MPa.
        var yields = section.LumpedReinforcementGeometries
            .Select(r => r.Material.StressStrainProfile)
            .OfType<SteelStressStrainProfile>()
            .Where(p => p.Eurocode2 is not null)
            .Select(p => p.Eurocode2!.F_yk)
            .ToList();
        if (yields.Count == 0)
            throw new InvalidOperationException(
                "Longitudinal chord adequacy requires reinforcement carrying an EC2 characteristic yield strength (f_yk); the section has no such bars.");
        return yields.Min();
    }
}

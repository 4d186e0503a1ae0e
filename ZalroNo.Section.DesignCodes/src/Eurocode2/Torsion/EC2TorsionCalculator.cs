using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.CompilerServices;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Versions;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.DomainObjects.Geometry;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

using Expr = ZalroNo.Section.DomainObjects.Expressions.Expr;

/// <summary>
/// Eurocode 2 torsion calculator.
/// </summary>
/// <remarks>
/// <para>
/// The concrete's torsion capacity (<see cref="EC2TorsionCalculator.CalculateTorsionCapacity"/>) gives the
/// crushing limit <c>T_Rd,max</c> and the cracking moment <c>T_Rd,c</c>; the closed links are then checked
/// against the design torsional moment together with the shear they also carry
/// (<see cref="EC2TorsionCalculator.CheckTorsionLinks"/>).
/// </para>
/// <para>
/// The concrete outline is decomposed into sub-sections (EC2 6.3.1(3)) and the design moment is shared
/// between them in proportion to their torsion constants (EC2 6.3.1(4)). Where the whole moment is placed
/// on one sub-section, the links of the other sub-sections are not counted.
/// </para>
/// </remarks>
public class EC2TorsionCalculator
{
    private readonly IEurocode2Version _version;
    private readonly IEurocode2NationalAnnex _nationalAnnex;
    private readonly double _gamma_c;
    private readonly double _gamma_s;

    internal const string NoSubSectionDecompositionMessage =
        "The concrete outline has no EC2 6.3.1(3) rectangle decomposition (sloped edge, void, or more than one concrete polygon), so no torsion resistance can be stated for it.";

    public EC2TorsionCalculator(
        IEurocode2Version version,
        IEurocode2NationalAnnex nationalAnnex,
        double gamma_c,
        double gamma_s)
    {
        _version = version;
        _nationalAnnex = nationalAnnex;
        _gamma_c = gamma_c;
        _gamma_s = gamma_s;
    }

    /// <summary>
    /// Weighs the design torsional moment against the concrete's torsional capacity.
    /// </summary>
    /// <param name="TEd">The design torsional moment.</param>
    /// <param name="capacity">
    /// The concrete's torsional capacity, whose <see cref="TorsionCapacityResult.TRdmax"/> and
    /// <see cref="TorsionCapacityResult.TRdc"/> the moment is weighed against.
    /// </param>
    public static TorsionDesignResult CheckTorsionDesign(Torque TEd, TorsionCapacityResult capacity)
    {
        return TorsionDesignResult.For(TEd, capacity);
    }

    /// <summary>
    /// Checks the closed links against <paramref name="T_Ed"/> and, with it, the shear
    /// <paramref name="shear"/> the same links carry.
    /// </summary>
    /// <param name="T_Ed">The design torsional moment; its magnitude is used.</param>
    /// <param name="link">
    /// The closed links checked. <c>null</c> where none are detailed, so the links resist nothing.
    /// </param>
    /// <param name="shear">
    /// The shear each arm of the links carries; the worst arm governs. Empty where no shear acts,
    /// in which case the torsion term alone is checked.
    /// </param>
    /// <remarks>
    /// For each arm the shear ratio <c>V_Ed/V_Rd,s</c> is added to <c>T_Ed/T_Rd,s</c>. An arm whose shear
    /// capacity has no tension chord is given an infinite utilization; one resisted by concrete only is refused.
    /// </remarks>
    public TorsionLinksResult CheckTorsionLinks(
        Torque T_Ed,
        TorsionCapacityResult capacity,
        ClosedLink link,
        IReadOnlyList<TorsionLinksShear> shear)
    {
        RefuseAnotherStrutAngle(capacity, shear);

        Torque T_Edm = Torque.FromKilonewtonMeters(Math.Abs(T_Ed.KilonewtonMeters));

        StepExpr T_Rdc_used = LinkResistance(capacity, link);
        Expr torsionTerm = Expr.Var("T_Ed", T_Edm, TorqueUnit.KilonewtonMeter) with { Label = "design torsional moment" } / T_Rdc_used;

        GoverningRatio<TorsionLinksShear> governing = RatioCheck.WorstArmAlone(shear.Count != 0 ? shear.ToArray() : [null],
            axis => axis is null
                ? torsionTerm
                : axis.Capacity switch
                  {
                      ShearCapacityResult.Truss truss => axis.V_Ed.Expr / truss.V_Rds.Expr + torsionTerm,
                      ShearCapacityResult.NoTensionChord nc => EC2ShearStrengthCalculator.MissingChordUtilization(double.PositiveInfinity, nc.Reason),
                      ShearCapacityResult.ConcreteOnly => throw new InvalidOperationException("Torsion links require shear reinforcement when shear acts."),
                      _ => throw new SwitchExpressionException(axis.Capacity),
                  });

        return new TorsionLinksResult(T_Edm, T_Rdc_used.AsCalcValue<Torque>(), governing.Governing, governing.Eta, governing.Ratio);
    }

    /// <summary>
    /// Refuses shear capacities whose strut angle differs from the torsion capacity's, since the links
    /// are checked for both at one angle.
    /// </summary>
    private static void RefuseAnotherStrutAngle(TorsionCapacityResult capacity, IReadOnlyList<TorsionLinksShear> shear)
    {
        foreach (TorsionLinksShear axis in shear)
            OneStrutAngle.RefuseMismatch(axis.Capacity.CotTheta.Evaluate(), capacity.CotTheta.Evaluate());
    }

    /// <summary>
    /// The resistance the links of <paramref name="link"/> give: with no <paramref name="link"/>, from a zero
    /// area and wall thickness; with one sub-section, from its <c>A_k</c> and <c>t_ef</c>; otherwise from
    /// those of the sub-section the link closes around, whose links then carry the whole <c>T_Ed</c>.
    /// </summary>
    private StepExpr LinkResistance(TorsionCapacityResult capacity, ClosedLink link)
    {
        TorsionReinforcement method = capacity.Reinforcement;

        if (link is null)
            return method.LinkResistance(SymbolDef.Natural("T_Rd,s"), new Const(0), new Const(0), capacity.CotTheta, null, _gamma_s);

        ImmutableArray<TorsionSubSectionGeometry> subSections = capacity.SubSections;

        if (subSections.Length == 1)
            return method.LinkResistance(SymbolDef.Natural("T_Rd,s"), subSections[0].A_k.Expr, subSections[0].t_ef.Expr, capacity.CotTheta, link.Leg, _gamma_s);

        int i = link.SubSectionIndex;
        StepExpr T_Rds = method.LinkResistance(TorsionSubSectionGeometries.Suffix("T_Rd,s", i + 1), subSections[i].A_k.Expr, subSections[i].t_ef.Expr, capacity.CotTheta, link.Leg, _gamma_s);

        return T_Rds with { Annotation = "Closed links in the other sub-sections are not counted, so these links carry the whole $T_{Ed}$." };
    }

    /// <summary>
    /// The share of <paramref name="T_Ed"/> one sub-section takes: EC2 6.3.1(4)'s
    /// <c>T_Ed,i = T_Ed · C_i / ΣC</c>, in proportion to the sub-section's torsion constant.
    /// </summary>
    internal static StepExpr SubSectionTorque(Expr T_Ed, TorsionSubSectionGeometry subSection, CalcValue<AreaMomentOfInertia> ΣC, int index, TorsionClauses clauses)
    {
        return Expr.Step(TorsionSubSectionGeometries.Suffix("T_Ed", index), T_Ed * subSection.C.Expr / ΣC.Expr, "Torque carried by the sub-section", conversion: UnitConversion.KilonewtonMeters)
                   with
                   {
                       EurocodeRef = clauses.StiffnessShare,
                   };
    }

    /// <summary>
    /// The sub-section decomposition of <paramref name="section"/> (EC2 6.3.1(3)), with the sum of the
    /// sub-sections' torsion constants the clause 6.3.1(4) shares are a proportion of – or <c>null</c> where it has none.
    /// </summary>
    public SectionTorsionGeometry? ExtractTorsionGeometry(ConcreteSection section, Length? coverToLinks, LinkCageOutline? cage)
    {
        if (section.ConcreteGeometries.Count != 1)
            return null;

        ImmutableArray<TorsionSubSection>? rectangles = TorsionSubSections.Of(section.ConcreteGeometries[0], section.ReinforcementCentroids, cage);

        if (rectangles is null)
            return null;

        List<Point> bars = section.LumpedReinforcementGeometries.Select(r => r.Centroid).ToList();
        bool single = rectangles.Value.Length == 1;

        ImmutableArray<TorsionSubSectionGeometry> subSections = rectangles.Value.Select((rectangle, i) => TorsionSubSectionGeometries.Build(rectangle, single ? null : i + 1, bars, _version.TorsionClauses, _version.TorsionSpalling, coverToLinks)).ToImmutableArray();

        // EC2 6.3.1(4): the sum over the sub-sections of their stiffness.
        Expr ΣC_expr = subSections.Skip(1).Aggregate(subSections[0].C.Expr, (acc, s) => acc + s.C.Expr);
        StepExpr ΣC = Expr.Step("Σ C", ΣC_expr, "Sum of the sub-sections' torsion constants", conversion: UnitConversion.MillimetersToTheFourth)
                      with
                      {
                          EurocodeRef = _version.TorsionClauses.StiffnessShare,
                      };

        return new SectionTorsionGeometry(subSections, ΣC.AsCalcValue<AreaMomentOfInertia>());
    }

    /// <summary>
    /// The torsion capacity of <paramref name="section"/>, as <see cref="CalculateTorsionCapacityOutcome"/>
    /// states it.
    /// </summary>
    /// <exception cref="ArgumentException">Thrown if the mean axial stress is not below <c>f_cd</c>.</exception>
    public TorsionCapacityResult CalculateTorsionCapacity(ConcreteSection section, SectionTorsionGeometry geom, TorqueDistribution distribution, TorsionCalculationOptions options)
    {
        return CalculateTorsionCapacityOutcome(section, geom, distribution, options) switch
        {
            TorsionCapacityOutcome.Stated stated => stated.Capacity,
            TorsionCapacityOutcome.AxialStressNotBelowFcd refused => throw new ArgumentException($"σ_cp ({refused.Sigma_cp.Megapascals:F2} MPa) must be less than f_cd ({refused.F_cd})"),
            var other => throw new SwitchExpressionException(other),
        };
    }

    /// <summary>
    /// EC2 6.3.1(3):
    /// Takes the section's sub-sections with their torsion geometry (A_k, t_ef,i, C), and gives the crushing
    /// resistance T_Rd,max and the cracking resistance T_Rd,c, each governed by the weakest sub-section's share (EC2 6.3.1(4)).
    /// </summary>
    /// <param name="section">
    /// The concrete section. Its mean axial stress enters the crushing limit through <c>α_cw</c> and, for an
    /// uncracked section, the cracking resistance.
    /// </param>
    /// <param name="geom">
    /// The sub-section decomposition (EC2 6.3.1(3)) — its torsion constants and wall thicknesses.
    /// </param>
    /// <param name="distribution">
    /// How the torsional moment is read against this decomposition: in proportion to each sub-section's
    /// torsion constant, or whole on one sub-section.
    /// </param>
    /// <param name="options">
    /// Torsion calculation options. Required fields: CharacteristicConcreteStrength.
    /// </param>
    /// <returns>
    /// A <see cref="TorsionCapacityOutcome"/>: either the <c>Stated</c> capacity (T_Rd,max and T_Rd,c with the
    /// sub-sections that govern them) or the <c>AxialStressNotBelowFcd</c> refusal.
    /// </returns>
    /// <exception cref="ArgumentException">Thrown if <see cref="TorsionCalculationOptions.CharacteristicConcreteStrength"/> is not provided</exception>
    /// <exception cref="ArgumentOutOfRangeException">Thrown if the distribution names a sub-section the decomposition does not have</exception>
    public TorsionCapacityOutcome CalculateTorsionCapacityOutcome(ConcreteSection section, SectionTorsionGeometry geom, TorqueDistribution distribution, TorsionCalculationOptions options)
    {
        if (distribution is TorqueDistribution.WholeOn whole
            && (whole.SubSectionIndex < 0 || whole.SubSectionIndex >= geom.SubSections.Length))
            throw new ArgumentOutOfRangeException(nameof(distribution),
                $"Sub-section {whole.SubSectionIndex} does not exist; the outline divides into {geom.SubSections.Length}.");

        if (options.CharacteristicConcreteStrength is not { } f_ck)
            throw new ArgumentException("CharacteristicConcreteStrength must be provided in TorsionCalculationOptions. Example: new TorsionCalculationOptions(CharacteristicConcreteStrength: 40.Megapascals())", nameof(options));

        Pressure f_cd_mpa = EC2Formulas.Fcd(_version, f_ck, _nationalAnnex, _gamma_c);

        Expr cotTheta = options.SharedStrutAngle
                        ?? StrutInclination.CotTheta(
                            _version.StrutAngleRange,
                            _nationalAnnex,
                            section is PrestressedSection,
                            options.StrutAngle,
                            options.StrutAngleActions,
                            SectionAxialStress.GrossConcreteArea(section),
                            section.ConcreteCharacteristicTensileStrength,
                            options.LinkDuctility,
                            StrutAngleReader.TorsionOrBoth);

        double cotVal = cotTheta.Evaluate();
        double thetaDeg = Math.Atan(1.0 / cotVal) * 180.0 / Math.PI;

        Var f_cd_e = MaterialExprs.FcdLeaf(f_cd_mpa);

        // A shared axial stress from the combined check is reused; otherwise it is found for this section.
        SectionAxialStress.Nodes axialNodes = options.SharedAxialStress ?? SectionAxialStress.NodesFor(section, options.AppliedAxialForce, options.TransferPosition, SectionAxialStress.GrossConcreteArea(section), f_cd_e);

        NamedExpr? σ_cp = axialNodes.SigmaCp;
        if (σ_cp is not null && σ_cp.Evaluate() >= f_cd_mpa.Megapascals)
            return new TorsionCapacityOutcome.AxialStressNotBelowFcd(UnitsNet.Pressure.FromMegapascals(σ_cp.Evaluate()), f_cd_mpa);

        CalcValue<Pressure> f_ctd = MaterialExprs.Fctd(
            section.ConcreteCharacteristicTensileStrength,
            _gamma_c,
            _nationalAnnex.AlphaCT);

        CrackedUncrackedRegime regime = options.EffectiveRegime;
        TorsionCrushing crushing = _version.TorsionCrushing;
        TorsionClauses clauses = _version.TorsionClauses;
        TorsionCrushing.SharedLeaves crushingLeaves = crushing.LeavesFor(f_ck, axialNodes.AlphaCw, f_cd_e, cotTheta, options.WallSteel, _gamma_s);
        Expr σ_cp_expr = (Expr?)σ_cp ?? Expr.Var("σ_cp", Pressure.Zero, PressureUnit.Megapascal) with { Label = "mean axial stress, compression positive" };
        Var f_ck_e = Expr.Var("f_ck", f_ck, PressureUnit.Megapascal) with { Label = "characteristic concrete strength" };
        bool single = geom.SubSections.Length == 1;
        SymbolDef SubSectionSymbol(
            [NaturalNotation]
            string symbol,
            int i)
            => TorsionSubSectionGeometries.Suffix(symbol, single ? null : i + 1);

        (TorsionSubSectionGeometry Section, NamedExpr Resistance, NamedExpr Cracking) SubSectionResistances(TorsionSubSectionGeometry s, int i)
            => (s, crushing.T_Rdmax(SubSectionSymbol("T_Rd,max", i), s.A_k.Expr, s.t_ef.Expr, crushingLeaves),
                regime is CrackedUncrackedRegime.Cracked
                    ? CalculateT_Rdc_Cracked(SubSectionSymbol("T_Rd,c", i), s.A_k, s.t_ef, f_ctd, clauses)
                    : CalculateT_Rdc_Uncracked(SubSectionSymbol("T_Rd,c", i), s.J_t, f_ck_e, f_ctd, σ_cp_expr, clauses));

        List<(TorsionSubSectionGeometry Section, NamedExpr Resistance, NamedExpr Cracking)> perSubSection
            = geom.SubSections.Select(SubSectionResistances).ToList();

        (NamedExpr Resistance, TorsionSubSectionGeometry Section) GoverningResistance(string? annotation)
        {
            (NamedExpr governing, TorsionSubSectionGeometry governingSection) = Governing("T_Rd,max", "Maximum torsional resistance", perSubSection.Select(p => (p.Section, p.Resistance)).ToList(), geom.StiffnessSum, clauses);

            return (governing with { Annotation = annotation }, governingSection);
        }

        // Whole on one sub-section, only that sub-section's links carry T_Ed, so its own resistance governs;
        // shared by stiffness, the weakest share governs.
        (NamedExpr Resistance, TorsionSubSectionGeometry Section) resistance = single
            ? (perSubSection[0].Resistance, perSubSection[0].Section)
            : distribution switch
            {
                TorqueDistribution.ByStiffness => GoverningResistance(null),
                TorqueDistribution.ByStiffnessCageRefused refused => GoverningResistance(refused.Refusal.StiffnessShareAnnotation(clauses)),
                TorqueDistribution.WholeOn onOne => (perSubSection[onOne.SubSectionIndex].Resistance with
                                                    {
                                                        Annotation = "Closed links in the other sub-sections are not counted, so this sub-section carries the whole $T_{Ed}$.",
                                                    }, perSubSection[onOne.SubSectionIndex].Section),
                _ => throw new SwitchExpressionException(distribution),
            };

        (NamedExpr Resistance, TorsionSubSectionGeometry Section) cracking = single
            ? (perSubSection[0].Cracking, perSubSection[0].Section)
            : Governing("T_Rd,c", "Torsional cracking resistance", perSubSection.Select(p => (p.Section, p.Cracking)).ToList(), geom.StiffnessSum, clauses);
        NamedExpr T_Rdmax = resistance.Resistance;
        NamedExpr T_Rdc = cracking.Resistance;

        CalcValue<Torque> T_Rdmax_calc = T_Rdmax.AsCalcValue<Torque>();
        CalcValue<Torque> T_Rdc_calc = T_Rdc.AsCalcValue<Torque>();

        string message =
            $"EC2 Torsion: $T_{{Rd,c}}$ = {T_Rdc_calc.KilonewtonMeters:F1} kNm, " +
            $"$T_{{Rd,max}}$ = {T_Rdmax_calc.KilonewtonMeters:F1} kNm, " +
            $"$\\theta$ = {thetaDeg:F1}°, " +
            $"cot $\\theta$ = {cotVal:F2}, " +
            $"Section state: {(regime.IsCracked ? "cracked" : "uncracked")}";

        return new TorsionCapacityOutcome.Stated(
            new TorsionCapacityResult(
                T_Rdc_calc,
                T_Rdmax_calc,
                geom.SubSections,
                geom.StiffnessSum,
                resistance.Section,
                cracking.Section,
                thetaDeg,
                cotTheta,
                regime.IsCracked,
                message,
                crushing,
                _version.TorsionReinforcement,
                clauses,
                distribution));
    }

    /// <summary>
    /// The section resistance the weakest sub-section allows: each sub-section's resistance scaled by
    /// <c>ΣC / C_i</c> (EC2 6.3.1(4)), the least of them, and the sub-section it comes from.
    /// </summary>
    private static (NamedExpr, TorsionSubSectionGeometry) Governing(
        [NaturalNotation]
        string symbol,
        string description,
        IReadOnlyList<(TorsionSubSectionGeometry Section, NamedExpr Resistance)> parts,
        CalcValue<AreaMomentOfInertia> ΣC,
        TorsionClauses clauses)
    {
        List<(TorsionSubSectionGeometry Section, Expr Distributed)> distributed = parts.Select(p => (p.Section, p.Resistance * ΣC.Expr / p.Section.C.Expr)).ToList();
        Expr governingExpr = distributed.Skip(1).Aggregate(distributed[0].Distributed, (acc, s) => Expr.Min(acc, s.Distributed));
        TorsionSubSectionGeometry section = distributed.MinBy(s => s.Distributed.Evaluate()).Section;
        NamedExpr named = Expr.Step(symbol, governingExpr, description, conversion: UnitConversion.KilonewtonMeters)
                          with
                          {
                              EurocodeRef = clauses.StiffnessShare,
                          };

        return (named, section);
    }

    private static NamedExpr CalculateT_Rdc_Cracked(
        SymbolDef symbol,
        CalcValue<Area> A_k,
        CalcValue<Length> t_ef,
        CalcValue<Pressure> f_ctd_calc,
        TorsionClauses clauses)
    {
        return Expr.Step(symbol, f_ctd_calc.Expr * 2 * A_k.Expr * t_ef.Expr, "Torsional cracking resistance", conversion: UnitConversion.NewtonMm_to_kNm)
                   with
                   {
                       EurocodeRef = clauses.Cracking,
                   };
    }

    /// <summary>
    /// EC2 6.3.2(3): for uncracked sections,
    /// <c>T_Rd,c = J_t · f_ctd · sqrt(1 + 10 · sigma_cp / f_ck)</c>
    /// where J_t is the sub-section's torsion modulus.
    /// </summary>
    /// <remarks>
    /// <see cref="UnitConversion.NewtonMm_to_kNm"/>: J_t in mm³ × f_ctd in MPa = N·mm, /10⁶ to kNm.
    /// </remarks>
    private static NamedExpr CalculateT_Rdc_Uncracked(
        SymbolDef symbol,
        CalcValue<Volume> J_t,
        Var f_ck_e,
        CalcValue<Pressure> f_ctd_calc,
        Expr σ_cp,
        TorsionClauses clauses)
    {
        Expr J_tot = J_t.Expr;

        // The radicand is clamped at zero, so a large tensile σ_cp cannot leave the root undefined.
        Expr radicand = Expr.Max(1 + ((Expr)10 * σ_cp) / f_ck_e, 0);
        Expr rootExpr = Expr.Sqrt(radicand);
        Expr denominator = J_tot * f_ctd_calc.Expr * rootExpr;

        NamedExpr T_Rdc = Expr.Step(symbol, denominator, "Torsional cracking resistance (uncracked)", conversion: UnitConversion.NewtonMm_to_kNm)
                               with
                               {
                                   EurocodeRef = clauses.CrackingUncracked,
                               };

        return T_Rdc;
    }

    /// <summary>
    /// Combined shear-torsion check for a single section.
    /// Where the neglect gate is offered and EC2 Eq. 6.31 (<c>T_Ed/T_Rd,c + V_Ed/V_Rd,c ≤ 1</c>) holds, torsion is
    /// neglected and only the shear ratio <c>V_Ed/V_Rd,max</c> is taken; otherwise the version's shear-torsion
    /// interaction of <c>T_Ed/T_Rd,max</c> and <c>V_Ed/V_Rd,max</c> is.
    ///
    /// Without <paramref name="VRdc"/> while shear acts, the Eq. 6.31 ratio is infinite. Without
    /// <paramref name="VRdmax"/>, the shear ratio is zero for zero shear and infinite otherwise; a shear capacity
    /// with no tension chord (<paramref name="missingShearChord"/>) then gives the utilization its reason.
    /// </summary>
    public static CombinedShearTorsionResult CheckCombinedShearTorsion(
        Torque TEd,
        CalcValue<Torque> TRdmax,
        CalcValue<Torque> TRdc,
        CalcValue<Force> VEdValue,
        CalcValue<Force>? VRdmax,
        CalcValue<Force>? VRdc,
        IEurocode2Version version,
        CrackedUncrackedRegime regime,
        TorsionNeglectGateApplicability neglectGate,
        double cotTheta,
        double strutAngle_deg,
        ShearCapacityResult.NoTensionChord? missingShearChord = null)
    {
        Force VEd = VEdValue;
        Torque TRd_max = TRdmax.Value;
        Force? VRd_max = VRdmax?.Value;
        Torque TRd_c = TRdc.Value;
        Force? VRd_c = VRdc?.Value;

        bool shearActs = ShearDemands.Carries(VEd);

        bool shearIsZero = VEd.Newtons == 0;

        double ratio63RdcBased = shearActs && VRdc is null
            ? double.PositiveInfinity
            : ShearTorsionNeglectGateResult.GateRatio(TEd, TRdc, VRdc is { } rdc ? Eq631ShearTerm.For(VEdValue, rdc) : null);

        bool torsionContributes = neglectGate switch
        {
            TorsionNeglectGateApplicability.Offered => ratio63RdcBased > 1.0,
            TorsionNeglectGateApplicability.Withheld or TorsionNeglectGateApplicability.NotStated => true,
            _ => throw new SwitchExpressionException(neglectGate),
        };

        Expr VEdRatioExpr = VEdValue.Expr;
        Var TEdVar = Expr.Var("T_Ed", TEd, TorqueUnit.KilonewtonMeter) with { Label = "design torsional moment" };

        double TEdRatioVal = TEd.NewtonMeters / TRd_max.NewtonMeters;

        // A zero shear has utilization 0 even where V_Rd,max is undefined – the one defined case of a zero expression combined with a positive one.
        double VEdRatioVal = VRd_max is { } max ? VEd.Newtons / max.Newtons : shearIsZero ? 0 : double.PositiveInfinity;

        Expr? VEdRatioExprOrNull = VRdmax is not null ? VEdRatioExpr / VRdmax.Value.Expr : null;

        Expr combinedExpr;
        double combinedValue;
        if (!torsionContributes)
        {
            combinedExpr = VEdRatioExprOrNull ?? new Const(VEdRatioVal);
            combinedValue = VEdRatioVal;
        }
        else
        {
            Expr torsionTerm = TEdVar / TRdmax.Expr;
            if (VEdRatioExprOrNull is not null)
            {
                CalcExpr combined = version.ShearTorsionInteraction(torsionTerm, VEdRatioExprOrNull);
                combinedExpr = combined.Expr;
                combinedValue = combined.Value;
            }
            else
            {
                combinedExpr = shearIsZero ? torsionTerm : new Const(VEdRatioVal);
                combinedValue = combinedExpr.Evaluate();
            }
        }

        NamedExpr utilization = !VRdmax.HasValue && shearActs && missingShearChord is not null
                                    ? EC2ShearStrengthCalculator.MissingChordUtilization(combinedValue, missingShearChord.Reason)
                                    : combinedExpr.Utilization();

        bool isOk = combinedValue <= 1.0;

        string reason63Full = neglectGate is TorsionNeglectGateApplicability.Withheld withheld ? $"{withheld.Reason} " : "";

        string reason63Explanation = torsionContributes
            ? $"{ClauseCitation.Reference(version.TorsionClauses.InteractionRow)}: $(T_{{Ed}}/T_{{Rd,max}}) + (V_{{Ed}}/V_{{Rd,max}})$ = " +
              $"({TEd.KilonewtonMeters:F1}/{TRd_max.KilonewtonMeters:F1}) + ({VEd.Kilonewtons:F1}/{VRd_max?.Kilonewtons:F1}) = {combinedValue:F2} " +
              (isOk ? "≤ 1.0 ✓" : "> 1.0 ✗")
            : $"EC2 6.3.2(5) Eq. 6.31: $T_{{Ed}}/T_{{Rd,c}} + V_{{Ed}}/V_{{Rd,c}}$ = " +
              $"({TEd.KilonewtonMeters:F1}/{TRd_c.KilonewtonMeters:F1}) + ({VEd.Kilonewtons:F1}/{VRd_c?.Kilonewtons:F1}) = {ratio63RdcBased:F2} ≤ 1.0. " +
              "Torsion neglected (minimum reinforcement only), $\\eta = V_{Ed}/V_{Rd,max}$";

        string reasonCommon = reason63Full +
                              (VRdmax is null && shearIsZero
                                   ? $"{ClauseCitation.Reference(version.TorsionClauses.InteractionRow)}: $T_{{Ed}}/T_{{Rd,max}}$ = " +
                                     $"({TEd.KilonewtonMeters:F1}/{TRd_max.KilonewtonMeters:F1}) = {combinedValue:F2}."
                                   : VRdmax is null
                                   ? missingShearChord?.Reason ?? string.Empty
                                   : reason63Explanation);

        return !torsionContributes
                   ? new TorsionNotContributingResult(
                       TEd,
                       TRdmax,
                       VEdValue,
                       VRdmax,
                       utilization,
                       VEdRatioVal,
                       combinedValue,
                       isOk,
                       reasonCommon,
                       TRdc,
                       VRdc,
                       ratio63RdcBased,
                       neglectGate,
                       regime,
                       cotTheta,
                       strutAngle_deg) { MissingShearChord = missingShearChord }
                   : new TorsionContributingResult(
                       TEd,
                       TRdmax,
                       VEdValue,
                       VRdmax,
                       utilization,
                       TEdRatioVal,
                       VEdRatioVal,
                       combinedValue,
                       isOk,
                       reasonCommon,
                       TRdc,
                       VRdc,
                       ratio63RdcBased,
                       neglectGate,
                       regime,
                       cotTheta,
                       strutAngle_deg) { MissingShearChord = missingShearChord };
    }
}

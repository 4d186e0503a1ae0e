/*
 * Builds EN 1168 web shear checks for hollow core units as traced expressions, each ending in a
 * result that sets a design shear, or stress, against a resistance. Check picks one of three
 * untopped readings and may take the torque's equivalent shear off the result. CheckFire scales
 * the simplified resistance by r, and the two filled-core checks add the cores' own resistance.
 * CheckTopped compares stresses at the unit's centroid instead. UncrackedStrength supplies φ, the
 * clamped radicand, the optional k_h and the transfer record to the simplified, fire, filled and
 * topped paths, and ToppedTerms gathers what the two topped checks share. The only state is the
 * national annex and γ_c, both fixed at construction.
 */
using ZalroNo.DesignCodes.Eurocode2;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.EN1168;

/// <summary>
/// EN 1168 shear design of a hollow core unit's webs, building on Eurocode 2. Untopped, §4.3.3.2.2.3
/// gives two readings: the simplified <c>V_Rd,c</c> with the first section checked at least 0,5h from a
/// member end, and Eq. 6.4 at the section's centroid; either is taken net of the torque's equivalent
/// shear of §4.3.3.2.2.4. Topped, Annex F.2.2: the stress at the unit's centroidal axis against
/// <c>τ_Rd = φ·√(f_ctd² + β·α_l·σ_cp·f_ctd)</c>. Filled, Annex F.3: <c>V_Rdt = V_Rd,c + V_Rd,fill</c>.
/// </summary>
internal sealed class HollowCoreWebShearCalculator
{
    /// <summary>
    /// Supplies α_ct for both the unit's f_ctd and the fill's f_ctd, and is handed to the general
    /// reading.
    /// </summary>
    private readonly IEurocode2NationalAnnex _nationalAnnex;
    /// <summary>
    /// Partial factor γ_c that divides every tensile strength built here; it is also passed to the
    /// general reading so all readings share it.
    /// </summary>
    private readonly double _gammaC;

    public HollowCoreWebShearCalculator(IEurocode2NationalAnnex nationalAnnex, double gamma_c)
    {
        _nationalAnnex = nationalAnnex;
        _gammaC = gamma_c;
    }

    // Web shear reduction factor φ and prestress effectiveness factor β. [EN 1168 §4.3.3.2.2.3]
    private const double Phi = 0.8;
    private const double Beta = 0.9;

    // The first section checked sits at least this fraction of h from the member end. [EN 1168 §4.3.3.2.2.3]
    private const double FirstCheckedSectionDepthFraction = 0.5;

    /// <summary>
    /// These citations are attached as EurocodeRef to the matching steps; Clause is also handed to
    /// PrestressTransferFactor.AlphaL so α_l in the simplified reading cites the EN 1168 clause,
    /// while Eq64TransferClause cites EC2 for the Eq. 6.4 reading.
    /// </summary>
    private const string Clause = "EN 1168 §4.3.3.2.2.3";
    private const string Eq64TransferClause = "EC2 6.2.2(2)";
    private const string TorsionClause = "EN 1168 §4.3.3.2.2.4";
    private const string ToppedClause = "EN 1168 Annex F.2.2";
    private const string FilledClause = "EN 1168 Annex F.3";
    private const string ToppedFilledClause = "EN 1168 Annex F.3.1";

    /// <summary>
    /// Untopped, unfilled check: the chosen reading gives a resistance, torsion optionally reduces
    /// it, and the ratio is V_Ed over that reduced resistance.
    /// </summary>
    public HollowCoreWebShearResult Check(
        ConcreteSection section,
        SectionShearGeometry geom,
        Length h,
        Force V_Ed,
        ShearCalculationOptions options,
        HollowCoreTorsion torsion,
        HollowCoreWebShearReading reading)
    {
        // Each reading returns the resistance, the b_w variable that the torsion step reuses as
        // Σb_w, the transfer record and the per-metre units. The general reading builds a fresh
        // HollowCoreGeneralWebShear on each call.
        var (resistance, bW, transfer, units) = reading switch
        {
            HollowCoreWebShearReading.Simplified => ColdResistance(section, geom, h, options),
            HollowCoreWebShearReading.Eq64AtTheCentroid => Eq64Resistance(section, geom, h, options),
            HollowCoreWebShearReading.General general =>
                new HollowCoreGeneralWebShear(_nationalAnnex, _gammaC).Resistance(section, geom, h, options, general),
        };

        // The torque enters as its absolute value, so a torque of −12 kNm reduces the resistance
        // exactly as +12 kNm does.
        var T_Ed = torsion is null ? null : TorqueOf(torsion);

        // §4.3.3.2.2.4: the shear equivalent to the torque is taken off the web shear resistance.
        var effective =
            torsion is null ? resistance : NetOfTorsion(resistance, torsion, T_Ed!, bW, units);

        // V_Ed goes into the expression in kilonewtons, labelled in the units chosen by the
        // options, so the ratio's numerator matches the resistance's force unit.
        var V_Ed_v = Expr.Var("V_Ed", V_Ed.Kilonewtons, units.ForceLabel)
            with
        {
            Label = "design shear force",
        };
        // The result keeps the raw V_Ed, the possibly reduced resistance, their ratio, the
        // transfer record and the torque variable, which is null when no torsion was given.
        return new HollowCoreWebShearResult(
            V_Ed,
            effective,
            RatioCheck.For(V_Ed_v, effective.Expr),
            transfer,
            T_Ed);
    }

    /// <summary>
    /// Web shear in fire, EN 1168 §4.3.3.2.2.3/.4 and G.2: the cold simplified resistance times r, less
    /// the torque's equivalent shear, floored at zero.
    /// </summary>
    public HollowCoreWebShearResult CheckFire(
        ConcreteSection section,
        SectionShearGeometry geom,
        Length h,
        Force V_Ed_fi,
        ShearCalculationOptions options,
        HollowCoreTorsion torsion,
        StepExpr r)
    {
        // Fire always starts from the simplified cold reading. The second tuple element, held as
        // kh, is the web-width variable and goes to EquivalentShear as Σb_w.
        var (cold, kh, transfer, units) = ColdResistance(section, geom, h, options);
        var T_Ed = torsion is null ? null : TorqueOf(torsion);
        // r scales only the cold resistance and V_ETd is subtracted in full. For example, cold 100
        // kN, r 0.6 and V_ETd 20 kN give max(60 − 20, 0) = 40 kN, while a V_ETd of 70 kN gives 0.
        var fire = torsion is null
            ? Expr.Step("V_Rd,fi", r * cold.Expr, "Web shear resistance in fire", units.ForceKn)
                with
            {
                EurocodeRef = "EN 1168 G.2",
            }
            : Expr.Step(
                "V_Rd,fi",
                Expr.Max(r * cold.Expr - EquivalentShear(torsion, T_Ed!, kh, units), 0d),
                "Web shear resistance in fire, net of the torque",
                units.ForceKn)
            with
            {
                EurocodeRef = "EN 1168 G.2",
                Explanation =
                    "r reduces $V_{Rd,c}$ only; the torque's $V_{ETd}$ is subtracted unreduced (EN 1168 §4.3.3.2.2.4).",
            };

        var V_v = Expr.Var("V_Ed,fi", V_Ed_fi.Kilonewtons, units.ForceLabel) with
        {
            Label = "design shear force in fire",
        };
        // Converting the step gives a force value whose expression feeds the ratio, so the ratio
        // and the reported resistance come from one expression.
        var R_fi = fire.AsCalcValue<Force>();
        return new HollowCoreWebShearResult(
            V_Ed_fi, R_fi, RatioCheck.For(V_v, R_fi.Expr), transfer, null);
    }

    /// <summary>
    /// A filled, untopped unit, Annex F.3: the simplified resistance without <c>k_h</c>, plus the filled
    /// cores' resistance, the sum then taken times <c>k_h</c>. No torsion term.
    /// </summary>
    public HollowCoreWebShearResult CheckFilledCores(
        ConcreteSection section,
        SectionShearGeometry geom,
        Length h,
        Force V_Ed,
        ShearCalculationOptions options,
        HollowCoreFill fill)
    {
        // k_h is cleared before the simplified resistance is formed, so that it is applied once to
        // the sum. For example, 80 kN plus 30 kN of fill, with k_h 0.9, gives 0.9·110 = 99 kN and
        // not 0.9·80 + 30 = 102 kN.
        var uncracked = UncrackedStrength(section, h, options);
        var (cold, _, units) = SimplifiedResistance(uncracked with { K_h = null }, geom, options);
        var fill_rd = FillResistance(fill, units);

        var inPlane = cold.Expr + fill_rd;
        // With no depth reduction factor, the plain sum is the resistance.
        if (uncracked.K_h is { } kh)
            inPlane = kh * inPlane;

        var V_Rdt = (Expr.Step("V_Rdt", inPlane, "Shear tension resistance with filled cores", units.ForceKn)
            with
        {
            EurocodeRef = FilledClause,
        }).AsCalcValue<Force>();

        var V_Ed_v = Expr.Var("V_Ed", V_Ed.Kilonewtons, units.ForceLabel) with
        {
            Label = "design shear force",
        };
        // The transfer record comes from the same uncracked strength that fed the resistance; no
        // torque is reported.
        return new HollowCoreWebShearResult(
            V_Ed, V_Rdt, RatioCheck.For(V_Ed_v, V_Rdt.Expr), uncracked.Transfer, null);
    }

    /// <summary>
    /// A topped, filled unit, Annex F.3.1: the topped unit's stress check of Annex F.2.2 read as a shear,
    /// plus the filled cores' resistance times <c>k_h</c>.
    /// </summary>
    public HollowCoreWebShearResult CheckToppedFilledCores(
        ConcreteSection section,
        ToppedSection topped,
        SectionShearGeometry geom,
        Length h,
        Force V_Edg,
        Force V_Edq,
        ShearCalculationOptions options,
        HollowCoreFill fill)
    {
        var units = options.Units;
        // Shared topped pieces: τ_Rd, which already includes k_h, the unit's and the composite's
        // section properties, and both shears as variables.
        var terms = ToppedTerms(section, topped, geom, h, V_Edg, V_Edq, options);

        // The stress at the unit's centroid under the loads on the unit alone, V_Edg·S/(b_w·I),
        // converted from kN/mm² to MPa.
        var tau_Edg = Expr.Step(
                "τ_Edg",
                terms.V_Edg * terms.S / (terms.b_w * terms.I),
                "Shear stress at the centroidal axis under the loads on the unit alone",
                UnitConversion.KilonewtonPerSquareMm_to_MPa)
            with
        {
            EurocodeRef = ToppedClause,
        };

        // Whatever stress capacity is left after τ_Edg is turned back into a shear using the
        // composite's properties: (τ_Rd − τ_Edg)·b_w·I_o/S_o. For example, 1.5 − 0.5 = 1.0 MPa,
        // b_w 200 mm and I_o/S_o 150 mm give 30 kN.
        var V_Rdq = Expr.Step(
                "V_Rd,q",
                (terms.Tau_Rd.Expr - tau_Edg) * terms.b_w * terms.I_o / terms.S_o,
                "Shear the composite section carries on top of the loads on the unit alone",
                units.Force)
            with
        {
            EurocodeRef = ToppedClause,
        };

        // The unit-alone shear plus the composite's extra capacity gives the topped resistance.
        // Continuing the example, 40 + 30 = 70 kN. The floor at zero holds when V_Rd,q is more
        // negative than V_Edg.
        var V_Rdc = Expr.Step(
                "V_Rd,c",
                Expr.Max(terms.V_Edg + V_Rdq, 0d),
                "Shear tension resistance of the topped unit, unfilled",
                units.ForceKn)
            with
        {
            EurocodeRef = ToppedClause,
            Explanation =
                "Annex F.2.2's stress check read as a shear: the shear on the unit alone, plus the shear the composite section carries until the stress at the unit's centroid reaches the web shear tension strength.",
        };

        // Here k_h scales only the fill's share, because τ_Rd inside V_Rd,c already carries k_h.
        Expr fill_rd = FillResistance(fill, units);
        if (terms.K_h is { } kh)
            fill_rd = kh * fill_rd;

        var V_Rdt = (Expr.Step(
                "V_Rdt",
                V_Rdc + fill_rd,
                "Shear tension resistance of the topped unit with filled cores",
                units.ForceKn)
            with
        {
            EurocodeRef = ToppedFilledClause,
            Explanation =
                "EN 1168 Annex F.3.1: the topped unit's shear tension resistance of Annex F.2 plus the filled cores' resistance of Annex F.3.",
        }).AsCalcValue<Force>();

        // The demand is the sum of the two shears, both as expression and as the reported force,
        // so the ratio compares the total against V_Rdt.
        var V_Ed = Expr.Step("V_Ed", terms.V_Edg + terms.V_Edq, "Design shear force", units.ForceKn);
        return new HollowCoreWebShearResult(
            V_Edg + V_Edq, V_Rdt, RatioCheck.For(V_Ed, V_Rdt.Expr), terms.Transfer, null);
    }

    /// <summary>The cores' added resistance, <c>V_Rd,fill = 2/3·n·b_c·d·f_ctd,fill</c>. [EN 1168 Annex F.3]</summary>
    private StepExpr FillResistance(HollowCoreFill fill, PerMetreUnits units)
    {
        var nCores = Expr.Var("n", fill.Cores, null)
            with
        {
            Label = "number of filled cores",
        };
        var bc = Expr.Var("b_c", fill.CoreWidth, LengthUnit.Millimeter)
            with
        {
            Label = "width of a core",
            Explanation = "The narrowest core, so the credit never counts a wider core than the one filled",
        };
        var d = Expr.Var("d", fill.EffectiveDepth, LengthUnit.Millimeter)
            with
        {
            Label = "effective depth",
        };
        // The fill's characteristic tensile strength comes from its own grade, not from the unit's
        // concrete.
        var ftk = Expr.Var("f_ctk,fill", MaterialExprs.Fctk(fill.Grade).Value, PressureUnit.Megapascal)
            with
        {
            Label = "fill's characteristic tensile strength, " + fill.Grade.Name,
        };
        var ftd = Expr.Step(
            "f_ctd,fill",
            (Expr.Var("α_ct", _nationalAnnex.AlphaCT, null) with { Label = "long-term tension factor" }) * ftk
                / (Expr.Var("γ_c", _gammaC, null) with { Label = "partial factor for concrete" }),
            "Design tensile strength of the filling concrete",
            UnitConversion.Megapascals) with
        {
            EurocodeRef = ClauseCitation.Full("3.1.6(2)P"),
        };

        // Starting from a Const keeps the 2/3 factor as a term of the expression.
        return Expr.Step(
            "V_Rd,fill",
            new Const(2d, null) / 3d * nCores * bc * d * ftd,
            "Shear tension resistance of the filled cores",
            units.Force) with
        {
            EurocodeRef = FilledClause,
        };
    }

    /// <summary>
    /// Topped, unfilled check done in stresses: τ_Ed at the unit's centroidal axis against τ_Rd,
    /// with their ratio as the utilisation.
    /// </summary>
    public HollowCoreToppedWebShearResult CheckTopped(
        ConcreteSection section,
        ToppedSection topped,
        SectionShearGeometry geom,
        Length h,
        Force V_Edg,
        Force V_Edq,
        ShearCalculationOptions options)
    {
        var terms = ToppedTerms(section, topped, geom, h, V_Edg, V_Edq, options);
        // Deconstruction is positional, so these names bind in the record's parameter order:
        // shearOnUnit is V_Edg and shearOnComposite is V_Edq.
        var (Tau_Rd, I, S, b_w, I_o, S_o, shearOnUnit, shearOnComposite, k_h, transfer) = terms;

        // τ = V_g·S/(b_w·I) on the unit alone (condition I), plus
        // τ = V_q·S_o/(b_w·I_o) on the composite (condition II).
        var tauCP =
            shearOnUnit * S / (b_w * I) + shearOnComposite * S_o / (b_w * I_o);
        // The summed stress is converted from kN/mm² to MPa so that it compares directly with τ_Rd
        // in MPa.
        var tau_Ed = (Expr.Step(
                "τ_Ed",
                tauCP,
                "Shear stress at the centroidal axis of the unit",
                UnitConversion.KilonewtonPerSquareMm_to_MPa)
            with
        {
            EurocodeRef = ToppedClause,
        }).AsCalcValue<Pressure>();

        return new HollowCoreToppedWebShearResult(tau_Ed, Tau_Rd, RatioCheck.For(tau_Ed.Expr, Tau_Rd.Expr), transfer);
    }

    /// <summary>
    /// The two conditions Annex F.2.2 distinguishes and the filled reading shares: what the unit alone
    /// carries, and what the composite carries on top.
    /// </summary>
    private sealed record ToppedShearTerms(
        CalcValue<Pressure> Tau_Rd,
        Var I,
        Var S,
        Var b_w,
        Var I_o,
        Var S_o,
        Var V_Edg,
        Var V_Edq,
        Var? K_h,
        TransferAtSection? Transfer);

    /// <summary>
    /// The pieces of Annex F.2.2 both the topped reading and the filled reading share: the web shear
    /// tension strength, the unit's and the composite's section properties, and the two shears.
    ///
    /// The strength is the simplified expression's <c>φ·√(f_ctd² + β·α_l·σ_cp·f_ctd)</c>, × <c>k_h</c> —
    /// exactly as the cold check below.
    /// </summary>
    private ToppedShearTerms ToppedTerms(
        ConcreteSection section,
        ToppedSection topped,
        SectionShearGeometry geom,
        Length h,
        Force V_Edg,
        Force V_Edq,
        ShearCalculationOptions options)
    {
        var units = options.Units;
        // The same uncracked strength as the cold check, so the topped τ_Rd and the simplified
        // V_Rd,c use an identical φ, radicand and k_h.
        var uncracked = UncrackedStrength(section, h, options);
        // τ_Rd = φ·√radicand, then times k_h when a factor exists.
        var radicandForm = uncracked.Phi * Expr.Sqrt(uncracked.Radicand);
        if (uncracked.K_h is { } k_h)
            radicandForm = k_h * radicandForm;

        var Tau_Rd = (Expr.Step(
                "τ_Rd",
                radicandForm,
                "Web shear tension strength",
                UnitConversion.Megapascals)
            with
        {
            EurocodeRef = ToppedClause,
        }).AsCalcValue<Pressure>();

        // The composite's I, and its S above the unit's own centroid.
        var (I_o, S_o) = CompositeShearProperties(topped.Composite, section);

        // I, S and b_w are the unit's own properties from the shear geometry, entered in
        // millimetre units.
        var i = Expr.Var("I", geom.I, AreaMomentOfInertiaUnit.MillimeterToTheFourth)
            with
        {
            Label = "second moment of area",
        };
        var s = Expr.Var("S", geom.S, VolumeUnit.CubicMillimeter)
            with
        {
            Label = "first moment above the centroid",
        };
        var bW = Expr.Var("b_w", geom.b_w, LengthUnit.Millimeter)
            with
        {
            Label = "sum of web widths",
        };
        var io = Expr.Var("I_o", I_o, AreaMomentOfInertiaUnit.MillimeterToTheFourth)
            with
        {
            Label = "composite second moment of area",
            Explanation = "Second moment of area of the composite section, the topping counted at its own E.",
        };
        var so = Expr.Var("S_o", S_o, VolumeUnit.CubicMillimeter)
            with
        {
            Label = "composite first moment of area",
            Explanation =
                "First moment of the composite section above the centroid of the unit, about the centroid of the composite.",
        };
        var vg = Expr.Var("V_Edg", V_Edg.Kilonewtons, units.ForceLabel)
            with
        {
            Label = "shear on the unit alone",
            Explanation = "Shear under the loads on the unit alone (condition I).",
        };
        var vq = Expr.Var("V_Edq", V_Edq.Kilonewtons, units.ForceLabel)
            with
        {
            Label = "shear on the composite section",
            Explanation = "Shear under the loads on the composite section (condition II).",
        };

        // The argument order must match the record's positional parameters, since CheckTopped
        // deconstructs by position.
        return new ToppedShearTerms(
            Tau_Rd,
            i,
            s,
            bW,
            io,
            so,
            vg,
            vq,
            uncracked.K_h,
            uncracked.Transfer);
    }

    /// <summary>
    /// The composite section's second moment of area, and its first moment above the unit's gross
    /// centroid, per Annex F.2.2.
    /// </summary>
    private static (UnitsNet.AreaMomentOfInertia I_o, Volume S_o) CompositeShearProperties(
        PrestressedSection composite,
        ConcreteSection unit)
    {
        // The first moment is taken above the unit's gross centroid height, while I_o and that
        // moment belong to the composite section.
        var shear = CompositeShearSection.Of(composite, unit);
        return (shear.I_o, shear.FirstMomentAbove(SectionShearPropertyExtractor.GrossCentroidY(unit)));
    }

    /// <summary>
    /// Builds the pieces the simplified expression needs: φ, the radicand clamped at zero, k_h from
    /// the section depth (possibly null), and the transfer record from AlphaL.
    /// </summary>
    private Strength UncrackedStrength(
        ConcreteSection section,
        Length h,
        ShearCalculationOptions options)
    {
        // σ_cp is the mean axial stress over the concrete, compression positive. [EN 1168 §4.3.3.2.2.3]
        var sigma_cp = SectionAxialStress.AverageConcreteAxialStress(section, options.AppliedAxialForce);
        // f_ctd comes from the unit's characteristic tensile strength, γ_c and the annex's α_ct.
        var ftd = MaterialExprs.Fctd(section.ConcreteCharacteristicTensileStrength, _gammaC, _nationalAnnex.AlphaCT).Expr;

        var sigmaCP = Expr.Var(
                "σ_cp",
                sigma_cp,
                PressureUnit.Megapascal)
            with
        {
            Label = "mean axial stress, compression positive",
        };
        var phi = Expr.Var("φ", Phi, null) with { Label = "web shear reduction factor" };
        var beta = Expr.Var("β", Beta, null) with { Label = "prestress effectiveness factor" };

        // The radicand f_ctd² + β·α_l·σ_cp·f_ctd, a negative value clamped to zero before the root.
        var (alphaXL, transfer) = AlphaL(options.TransferPosition, h);
        // For example, f_ctd 1.2 MPa, σ_cp −3 MPa (tension), α_l 1 and β 0.9 give 1.44 − 3.24 =
        // −1.8, which clamps to 0. The root is then 0 and the resistance 0, rather than the square
        // root of a negative number.
        var radicand = Expr.Max(ftd * ftd + beta * alphaXL * sigmaCP * ftd, 0d);
        return new Strength(phi, radicand, En1168DepthReduction.FactorFor(h), transfer);
    }

    /// <summary>
    /// The simplified reading, returning the same four-part tuple as the other readings so Check
    /// and CheckFire can treat them alike.
    /// </summary>
    private (CalcValue<Force> Resistance, Var WebWidth, TransferAtSection? Transfer, PerMetreUnits Units)
        ColdResistance(
            ConcreteSection section,
            SectionShearGeometry geom,
            Length h,
            ShearCalculationOptions options)
    {
        var uncracked = UncrackedStrength(section, h, options);
        var (resistance, bW, units) = SimplifiedResistance(uncracked, geom, options);

        return (resistance, bW, uncracked.Transfer, units);
    }

    /// <summary>
    /// The in-plane web tension strength per Eq. 6.4, at the section's centroid, with α_l under EC2
    /// 6.2.2(2), summed over every web the unit has.
    /// </summary>
    private (CalcValue<Force> Resistance, Var WebWidth, TransferAtSection? Transfer, PerMetreUnits Units)
        Eq64Resistance(
            ConcreteSection section,
            SectionShearGeometry geom,
            Length h,
            ShearCalculationOptions options)
    {
        // The Eq. 6.4 reading hands the work to the EC2 uncracked-resistance calculator, with this
        // unit's b_w, σ_cp, f_ctd and α_l.
        var units = options.Units;

        // σ_cp as in the simplified reading.
        var sigma_cp = SectionAxialStress.AverageConcreteAxialStress(section, options.AppliedAxialForce);
        var ftd = MaterialExprs.Fctd(section.ConcreteCharacteristicTensileStrength, _gammaC, _nationalAnnex.AlphaCT);
        var bW = Expr.Var("b_w", geom.b_w, LengthUnit.Millimeter)
            with
        {
            Label = "sum of web widths",
        };

        // α_l here uses the stated transfer position and cites EC2; no 0,5h floor is applied to
        // the distance.
        var alpha_l = PrestressTransferFactor.AlphaL(options.TransferPosition, Eq64TransferClause);
        var resistance = EC2ShearStrengthCalculator.UncrackedResistance(
                geom,
                bW,
                sigma_cp,
                ftd,
                null,
                units,
                alpha_l,
                h,
                "Web shear tension resistance, Eq. 6.4 at the centroid")
            .AsCalcValue<Force>();

        var position = options.TransferPosition;
        // A transfer record exists only when a position is given and α_l came back as a computed
        // step. Each layer reports either the stated distance from the member end or its bonded
        // length.
        var transfer = position is not null && alpha_l is StepExpr step
            ? new TransferAtSection(
                [.. position.Layers.Select(layer => layer.Start switch
                    {
                        TransferStart.MemberEnd => position.DistanceFromMemberEnd,
                        TransferStart.BondedFace bonded => bonded.BondedLength,
                    })],
                step)
            : null;

        return (resistance, bW, transfer, units);
    }

    /// <summary>
    /// V_Rd,c = φ·(I·b_w/S)·√radicand, times k_h when present. For example, I 2.0e9 mm⁴, b_w 300 mm
    /// and S 1.0e7 mm³ give 60,000 mm². With φ 0.8 and √radicand 1.5 MPa, that is 72 kN.
    /// </summary>
    private static (CalcValue<Force> Resistance, Var WebWidth, PerMetreUnits Units) SimplifiedResistance(
        Strength strength,
        SectionShearGeometry geom,
        ShearCalculationOptions options)
    {
        var units = options.Units;
        var i = Expr.Var("I", geom.I, AreaMomentOfInertiaUnit.MillimeterToTheFourth)
            with
        {
            Label = "second moment of area",
        };
        var s = Expr.Var("S", geom.S, VolumeUnit.CubicMillimeter)
            with
        {
            Label = "first moment above the centroid",
        };
        var bW = Expr.Var("b_w", geom.b_w, LengthUnit.Millimeter)
            with
        {
            Label = "sum of web widths",
        };

        var resistanceExpr = strength.Phi * (i * bW / s) * Expr.Sqrt(strength.Radicand);
        if (strength.K_h is { } k_h)
            resistanceExpr = k_h * resistanceExpr;

        var resistance = (Expr.Step(
                "V_Rd,c",
                resistanceExpr,
                "Web shear tension resistance, simplified expression",
                units.Force)
            with
        {
            EurocodeRef = Clause,
        }).AsCalcValue<Force>();

        return (resistance, bW, units);
    }

    /// <summary>
    /// The resistance net of the torque's equivalent shear, floored at zero. [EN 1168 §4.3.3.2.2.4]
    /// </summary>
    private static CalcValue<Force> NetOfTorsion(
        CalcValue<Force> V_Rdc,
        HollowCoreTorsion torsion,
        Var T_Ed,
        Var sumOfWebs,
        PerMetreUnits units)
    {
        var shear = EquivalentShear(torsion, T_Ed, sumOfWebs, units);
        return (Expr.Step(
                "V_Rdn",
                Expr.Max(V_Rdc.Expr - shear, 0d),
                "Web shear tension resistance, net of the torque",
                units.ForceKn)
            with
        {
            EurocodeRef = TorsionClause,
        }).AsCalcValue<Force>();
    }

    /// <summary>
    /// The torque's sign is dropped before it enters any expression.
    /// </summary>
    private static Var TorqueOf(HollowCoreTorsion torsion)
        => Expr
            .Var(
                "T_Ed",
                Torque.FromKilonewtonMeters(System.Math.Abs(torsion.T_Ed.KilonewtonMeters)),
                TorqueUnit.KilonewtonMeter)
            with
            {
                Label = "design torsional moment",
            };

    /// <summary>
    /// <c>V_ETd = T / (2·b_w,out) · Σb_w / (b − b_w,out)</c>, the shear equivalent to the torque, which
    /// §4.3.3.2.2.4 takes off the web shear resistance. <c>b</c> is the width of the unit, or of the
    /// closed cells where a cut opens a core.
    /// </summary>
    private static StepExpr EquivalentShear(
        HollowCoreTorsion torsion,
        Var T_Ed,
        Var sumOfWebs,
        PerMetreUnits units)
    {
        var bWOut = Expr.Var("b_w,out", torsion.OutermostWeb, LengthUnit.Millimeter)
            with
        {
            Label = "outermost web width",
            Explanation = HollowCoreWebShearCopy.OutermostWeb(torsion.OutermostWebName),
        };
        // b is the whole unit's width, or, where a cut opens a core, the width of the closed cells
        // only; this smaller b gives a smaller b − b_w,out and so a larger V_ETd.
        var b = torsion.b switch
        {
            TorsionWidth.OfTheUnit whole => Expr
                .Var("b", whole.Width, LengthUnit.Millimeter)
                with
                {
                    Label = "width of the unit",
                },
            TorsionWidth.OfTheClosedCells cells => Expr
                .Var("b", cells.Width, LengthUnit.Millimeter)
                with
                {
                    Label = "width of the closed cells",
                    Explanation =
                        "The cut opens a core, so b spans the closed cells only, to the outer faces of their outermost webs.",
                },
        };

        return Expr.Step(
            "V_ETd",
            T_Ed / (2d * bWOut) * (sumOfWebs / (b - bWOut)),
            "Shear equivalent to the torque",
            units.ForceFromKnmPerMm)
            with
            {
                EurocodeRef = TorsionClause,
            };
    }

    /// <summary>
    /// Builds α_l for the simplified reading. With no position, α_l comes from the factor's own
    /// no-position form and no transfer is recorded; otherwise the distance used is floored at
    /// 0,5h.
    /// </summary>
    private static (Expr AlphaL, TransferAtSection? Transfer) AlphaL(
        PretensionedTransferPosition? position,
        Length h)
    {
        if (position is null)
        {
            return (
                PrestressTransferFactor.AlphaL(null, Clause),
                null);
        }

        var l = Expr.Var("l_end", position.DistanceFromMemberEnd, LengthUnit.Millimeter)
            with
        {
            Label = "distance from the member end",
            Explanation = "Distance from the member end, as stated.",
        };

        var hVar = Expr.Var("h", h, LengthUnit.Millimeter) with { Label = "section depth" };

        // The first section checked sits at least 0,5h from the member end (§4.3.3.2.2.3).
        var firstCheck = Expr.Step(
            "l_x",
            Expr.Max(l, FirstCheckedSectionDepthFraction * hVar),
            "First section checked, 0,5h from the member end",
            UnitConversion.Millimeters)
            with
        {
            EurocodeRef = Clause,
        };

        var factor = PrestressTransferFactor.AlphaL(firstCheck, position.Layers, Clause);

        // The floored distance is evaluated to a length so each layer from the member end reports
        // l_x; layers starting at a bonded face report their bonded length instead.
        var distance = firstCheck.AsCalcValue<Length>().Value;
        var transfer = new TransferAtSection(
            [.. position.Layers.Select(layer => layer.Start switch
                {
                    TransferStart.MemberEnd => distance,
                    TransferStart.BondedFace bonded => bonded.BondedLength,
                })],
            factor);

        return (factor, transfer);
    }

    /// <summary>
    /// φ, the clamped radicand, the optional k_h and the transfer record, as produced by
    /// UncrackedStrength and read by the simplified and topped paths.
    /// </summary>
    private sealed record Strength(Var Phi, Expr Radicand, Var? K_h, TransferAtSection? Transfer);
}

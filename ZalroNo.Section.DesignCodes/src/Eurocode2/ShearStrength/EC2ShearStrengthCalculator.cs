using System;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using System.Linq;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2.Versions;
using ZalroNo.Section.DesignCodes.EN1168;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.DomainObjects.Section;
using static ZalroNo.Section.DomainObjects.Expressions.Expr;
using static ZalroNo.Section.DomainObjects.Expressions.ExprExtensions;
using static ZalroNo.Section.DomainObjects.Expressions.UnitConversion;
using static ZalroNo.Section.DesignCodes.Eurocode2.Materials.MaterialExprs;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>
/// Holds only the code version, the national annex and the two partial factors, all fixed at
/// construction. Every result is rebuilt from the section and options on each call, apart from the
/// two per-thread caches.
/// </summary>
internal class EC2ShearStrengthCalculator
{
    /// <summary>
    /// Supplies the strut-angle range, the version-specific f_cd formula and the anchorage rule
    /// that reduces A_sl for partly anchored bars.
    /// </summary>
    private readonly IEurocode2Version _version;
    /// <summary>
    /// Supplies C_Rd,c, C_v,min, the k_1 factors, alpha_ct and any cap on f_ck that is used in
    /// shear.
    /// </summary>
    private readonly IEurocode2NationalAnnex _nationalAnnex;
    /// <summary>
    /// Enters f_cd, f_ctd (also a key of the f_ctd cache) and C_Rd,c, either directly or through
    /// k_2 / gamma_c.
    /// </summary>
    private readonly double _gamma_c;
    /// <summary>
    /// Used only to turn the link strength f_ywk into f_ywd in BuildVRdsFromProvidedStirrups.
    /// </summary>
    private readonly double _gamma_s;

    /// <summary>
    /// Stores the arguments unchecked. A zero gamma_c or gamma_s would reach the divisions that use
    /// them.
    /// </summary>
    public EC2ShearStrengthCalculator(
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
    /// Calculate V_Rdc and V_Rdmax for a concrete section, as per EC2 Cl 6.2.2 and 6.2.3.
    /// </summary>
    /// <param name="section">The concrete section geometry and constitutive properties.</param>
    /// <param name="options">Shear design options (axis, units, stirrups, fcT, axial force).</param>
    /// <returns>Shear capacity calculation results with LaTeX formulas.</returns>
    public ShearCapacityResult CalculateShearCapacity(
        ConcreteSection section,
        ShearCalculationOptions options)
    {
        // Geometry is extracted once here with the same options, so the overload below and the
        // capacity read the same b_w, d, A_sl and levels.
        var geom = SectionShearPropertyExtractor.ExtractGeometry(section, options);
        return CalculateShearCapacity(section, geom, options);
    }

    /// <summary>
    /// Discards the axial stress and V_Rd,max that CapacityAndAxialStress returns alongside the
    /// capacity.
    /// </summary>
    public ShearCapacityResult CalculateShearCapacity(
        ConcreteSection section,
        SectionShearGeometry geom,
        ShearCalculationOptions options)
        => CapacityAndAxialStress(section, geom, options).Result;

    /// <summary>
    /// The capacity together with the axial stress it was computed on, so a caller building the report detail reads the stress the capacity used instead of reconstructing it.
    /// </summary>
    /// <param name="section">The concrete section geometry and constitutive properties.</param>
    /// <param name="geom">Shear-specific geometry extracted from the section.</param>
    /// <param name="options">Shear design options.</param>
    internal (ShearCapacityResult Result, SectionAxialStress.Nodes AxialStress, CalcValue<Force> V_Rdmax)
        CapacityAndAxialStress(ConcreteSection section, SectionShearGeometry geom,
            ShearCalculationOptions options)
    {
        // The terms are built once, and the capacity, the axial stress nodes and V_Rd,max are all
        // taken from that one instance, so they cannot drift apart.
        var c = ConcreteTerms(section, geom, options);
        return (CapacityOf(c, geom, options), c.AxialStress, c.V_Rdmax);
    }

    /// <inheritdoc cref="CalculateShearCapacity(ConcreteSection,SectionShearGeometry,ShearCalculationOptions)" />
    /// <param name="V_Ed">The applied shear demand, so the capacity carries `V_Rd = max(V_Rd,c, min(V_Rd,s, V_Rd,max))`; `EffectiveCapacity` reflects the governing branch.</param>
    public ShearCapacityResult CalculateShearCapacity(
        ConcreteSection section,
        SectionShearGeometry geom,
        ShearCalculationOptions options,
        CalcValue<Force> V_Ed)
    {
        // The terms are rebuilt here rather than taken from the overload above, because
        // AgainstDemand needs them again alongside the truss result.
        var c = ConcreteTerms(section, geom, options);
        var result = CapacityOf(c, geom, options);
        var truss = result as ShearCapacityResult.Truss;
        // Only a truss result depends on the demand. Concrete-only and no-chord results are
        // returned as CapacityOf built them.
        return truss is null ? result : AgainstDemand(c, truss, V_Ed);
    }

    /// <param name="options">Options carrying the provided stirrups.</param>
    private ShearCapacityResult CapacityOf(ShearConcreteTerms c, SectionShearGeometry geom, ShearCalculationOptions options)
    {
        var partition = geom.Partition;
        // The unreinforced-tension-face test runs before the stirrup test, so a section without a
        // tension chord never reaches the truss model even when links are provided.
        if (partition.UnreinforcedTensionFace)
            return WithoutTensionChord(c, options.ProvidedStirrups);
        return options.ProvidedStirrups is null
            ? ConcreteOnlyShearCapacity(c)
            : TrussShearCapacity(c, geom, options.ProvidedStirrups);
    }

    /// <summary>
    /// The governing branch, read against the shear that is acting - `V_Rd = max(V_Rd,c, min(V_Rd,s, V_Rd,max))` per EC2 Cl 6.2.1(3) where the concrete carries the demand, `V_Rd = min(V_Rd,s, V_Rd,max)` per Cl 6.2.1(5) where the links do.
    /// </summary>
    private static ShearCapacityResult.Truss AgainstDemand(ShearConcreteTerms c, ShearCapacityResult.Truss truss, CalcValue<Force> V_Ed)
    {
        // The demand must arrive as a NamedExpr. Only its symbol is kept, for the branch text.
        var vEd = ((NamedExpr)V_Ed.Expr).Symbol;
        // Recomputed from the terms: min(V_Rd,c, upper limit) where an upper limit exists, else
        // the plain concrete-only row.
        var concreteOnly = ConcreteOnlyResistance(c);
        // Inner strips the V_Rd name, so the same expression can be re-wrapped under another name
        // below.
        var concreteOnlyExpr = ((NamedExpr)concreteOnly.Expr).Inner;

        var enhanced = truss.V_Rdc;
        // True only when the 6.2.2(6) limit cuts below the truss's V_Rd,c. For example, V_Rd,c =
        // 120 kN with a limit of 100 kN gives 100 < 120, so the concrete side is reported as
        // V_Rd,c,lim = 100 kN.
        var concreteLimited = concreteOnly.Value < enhanced.Value;
        var concreteSide = concreteLimited
            ? (Step("V_Rd,c,lim", concreteOnlyExpr, "Concrete shear resistance with upper limit", c.Units.ForceKn)
                with { EurocodeRef = "EC2 6.2.2(6)" }).AsCalcValue<Force>()
            : enhanced;

        // Demand at or below the concrete-only resistance means the concrete carries the shear,
        // and V_Rd becomes the larger of the concrete side and the truss's min(V_Rd,s, V_Rd,max).
        // For example, V_Ed = 80, concrete-only 100, V_Rd,s = 90 and V_Rd,max = 300 gives max(100,
        // min(90, 300)) = 100 kN.
        if (V_Ed.Value <= concreteOnly.Value)
        {
            var concreteCarries = new ShearBranch.ConcreteCarries(vEd, concreteSide);
            // When limited, the named V_Rd,c,lim step is referenced so the report shows the cap.
            // Otherwise the bare concrete-only expression is used.
            var limitedExpr = concreteLimited ? concreteSide.Expr : concreteOnlyExpr;
            var governingVRd = (Step("V_Rd", Max(limitedExpr, ((NamedExpr)truss.V_Rd.Expr).Inner),
                        "Effective shear resistance", c.Units.ForceKn) with
                { EurocodeRef = "EC2 6.2.1(3)", Annotation = concreteCarries.Line }).AsCalcValue<Force>();

            // A record copy: the truss's V_Rd,c, V_Rd,s and stirrups are kept, and only V_Rd and
            // the branch change.
            return truss with { V_Rd = governingVRd, DemandBranch = concreteCarries };
        }

        // Demand above the concrete-only resistance falls to the links.
        var linksCarry = new ShearBranch.LinksCarry(vEd, concreteSide);
        // The truss V_Rd is already min(V_Rd,s, V_Rd,max) from BuildEffectiveVRd. Only its clause
        // and annotation are replaced, not its value. The cast relies on that method having built
        // a StepExpr.
        var capped = (StepExpr)truss.V_Rd.Expr with
            { EurocodeRef = "EC2 6.2.1(5)", Annotation = linksCarry.Line };

        return truss with
        {
            V_Rd = capped.AsCalcValue<Force>(),
            DemandBranch = linksCarry,
        };
    }

    /// <summary>
    /// The concrete-only resistance: $V_{Rd,c}$ capped by the upper limit where one applies, else the concrete-only row as it stands.
    /// </summary>
    /// <remarks>
    /// Per EC2 Cl 6.2.2(6): `V_Rd = min(V_Rd,c, V_Rd,max)`.
    /// </remarks>
    private static CalcValue<Force> ConcreteOnlyResistance(ShearConcreteTerms c)
    {
        // UpperLimit is set only when ConcreteTerms found a depth for it, and then V_Rd,c is
        // non-null too. Without a limit the concrete-only row is used, which may carry the note
        // that 6.2.2(6) was not applied.
        NamedExpr resistance = c.UpperLimit is { } limit
            ? Step("V_Rd", Min(c.V_Rdc!.Value.Expr, limit.Expr), "Effective shear resistance", c.Units.ForceKn)
                with { EurocodeRef = "EC2 6.2.2" }
            : Expr.Named("V_Rd", c.V_RdcOnTheConcreteOnlyRow, c.Units.ForceKn);
        return resistance.AsCalcValue<Force>();
    }

    /// <summary>
    /// Reports V_Rd,max beside the concrete-only resistance. The resistance itself is bounded only
    /// by the 6.2.2(6) upper limit, where one exists.
    /// </summary>
    private static ShearCapacityResult.ConcreteOnly ConcreteOnlyShearCapacity(ShearConcreteTerms c) =>
        new(c.V_Rdc!.Value, c.V_Rdmax, ConcreteOnlyResistance(c), c.CotTheta, c.Regime, c.AlphaLPosition, c.B_w,
                c.UpperLimit)
            { D = c.D };

    public ShearCapacityResult CalculateTrussShearCapacity(ConcreteSection section, SectionShearGeometry geom,
        ShearCalculationOptions options, ProvidedShearReinforcement stirrups)
    {
        // Stirrups must arrive through exactly one route. Options that already carry them are
        // rejected, not merged.
        if (options.ProvidedStirrups is not null)
            throw new ArgumentException(
                "Options carry their own ProvidedStirrups; pass the stirrups once, as the stirrups argument.",
                nameof(options));
        // As in CapacityOf, a section without a tension chord bypasses the truss even though
        // stirrups are given here.
        if (geom.Partition.UnreinforcedTensionFace)
            return WithoutTensionChord(ConcreteTerms(section, geom, options), stirrups);
        return TrussShearCapacity(ConcreteTerms(section, geom, options), geom, stirrups);
    }

    private ShearCapacityResult.Truss TrussShearCapacity(ShearConcreteTerms c, SectionShearGeometry geom,
        ProvidedShearReinforcement stirrups)
    {
        // V_Rd,s uses the partition's lever arm z and the same cot theta that V_Rd,max uses, so
        // both sides of the min share one strut angle.
        var vRds = BuildVRdsFromProvidedStirrups(stirrups, geom.Partition.ZNode, c.CotTheta, c.Units);
        // The effective resistance is min(V_Rd,s, V_Rd,max) only. The concrete term enters later,
        // in AgainstDemand, and only when a demand is supplied.
        return new ShearCapacityResult.Truss(c.V_Rdc!.Value, c.V_Rdmax, BuildEffectiveVRd(c.V_Rdmax, vRds, c.Units),
                c.CotTheta, c.Regime, vRds, stirrups, c.AlphaLPosition, c.B_w)
            { D = c.D };
    }

    /// <summary>
    /// The capacity of a section with no reinforced flexural tension chord - the concrete-only resistance is reported only where the section is uncracked and carries no stirrups.
    /// </summary>
    /// <param name="stirrups">The provided stirrups, if any.</param>
    private static ShearCapacityResult.NoTensionChord WithoutTensionChord(
        ShearConcreteTerms c, ProvidedShearReinforcement? stirrups) =>
        new(c.CotTheta, c.Regime, c.AlphaLPosition, c.B_w, stirrups,
                c.Regime.IsCracked ? null : c.V_Rdc,
                stirrups is null && !c.Regime.IsCracked ? ConcreteOnlyResistance(c) : null,
                stirrups is null && !c.Regime.IsCracked ? c.UpperLimit : null)
            { D = c.D };

    /// <summary>
    /// The utilisation step of a section without a tension chord, annotated with the reason.
    /// </summary>
    /// <param name="utilization">The utilisation, demand over the resistance carrying none.</param>
    /// <param name="reason">Why there is no tension chord.</param>
    internal static StepExpr MissingChordUtilization(double utilization, string reason) =>
        Step("η", new Const(utilization, null), "Utilisation ratio", Dimensionless)
            with { Annotation = reason };

    /// <summary>
    /// The cracked/uncracked determination of <see cref="CapacityOf"/>, alone.
    /// </summary>
    /// <param name="section">Raw section geometry and constitutive properties.</param>
    /// <param name="geom">Shear-specific geometry from <see cref="SectionShearPropertyExtractor.ExtractGeometry(ConcreteSection,ShearCalculationOptions)"/>.</param>
    /// <param name="options">Shear calculation options; reads the regime decision, the characteristic compressive strength and any shared prestress state.</param>
    internal CrackedUncrackedRegime RegimeOf(ConcreteSection section, SectionShearGeometry geom,
        ShearCalculationOptions options) => RegimeOnly(section, geom, options).Regime;

    /// <summary>
    /// Numeric twin of RegimeTerms. It uses the same sigma_cp and the same scan, but works with
    /// alpha_l and f_ctd as doubles and marks a crack as Cracked(null) with no note.
    /// </summary>
    private (CrackedUncrackedRegime Regime, LevelScanBand? Scan, double Fctd, Pressure Sigma_cp, double Alpha)
        RegimeOnly(ConcreteSection section, SectionShearGeometry geom, ShearCalculationOptions options)
    {
        if (options.CharacteristicConcreteStrength is null)
            throw new ArgumentException("CharacteristicConcreteStrength must be provided in ShearCalculationOptions. " +
                "Example: new ShearCalculationOptions(SectionAxisLetters.Section, CharacteristicConcreteStrength: 40.Megapascals(), ShearAxis: ShearAxis.Vy, Units: PerMetreUnits.Total)", nameof(options));
        // sigma_cp is the prestress stress plus -N/A_c, with compression positive, so a positive
        // applied force is tension. For example, N = +100 kN on A_c = 100000 mm² gives sigma_n =
        // -1 MPa.
        var sigma_p = SectionAxialStress.PrestressStress(section);
        // A zero area leaves the axial share at zero instead of dividing by it.
        var sigma_n = options.AppliedAxialForce is { } n && geom.A_c > Area.Zero
            ? -n / geom.A_c
            : Pressure.Zero;
        var sigma_cp = sigma_p + sigma_n;
        var regime = options.EffectiveRegime;

        var transferPosition = options.TransferPosition;
        var shared = options.SharedAxialStress;
        // A shared axial state from an outer verification supplies alpha_l. Only without one is
        // alpha_l derived from the transfer position.
        var alpha = shared?.AlphaL.Evaluate() ?? PrestressTransferFactor.AlphaLValue(transferPosition);
        var fctd = FctdOf(section.ConcreteCharacteristicTensileStrength).Value.Megapascals;

        //EC2 Cl 6.2.2: the section is cracked where the stress over the scanned levels reaches `f_ctd`.
        LevelScanBand? scan = regime is CrackedUncrackedRegime.Uncracked && geom.Levels is { } levels
            ? LevelScanFor(section, geom, levels, sigma_cp, alpha, options)
            : null;
        // Any level reaching f_ctd turns the regime to Cracked. A null from Crack leaves the
        // declared regime in place.
        if (scan is not null && UncrackedShearLevelScan.Crack(scan.Levels, scan.LowerMm, scan.UpperMm,
                scan.Stress, scan.Across, fctd) is not null)
            regime = new CrackedUncrackedRegime.Cracked(null);

        return (regime, scan, fctd, sigma_cp, alpha);
    }

    /// <summary>
    /// `V_Rd,c` and whether the section has no resistance for want of a tension chord, computed directly from the options.
    /// </summary>
    internal (Force V_Rdc, bool DegeneratedToZero) CalculateConcreteOnlyCapacityScalar(
        ConcreteSection section, SectionShearGeometry geom, ShearCalculationOptions options)
    {
        // Only alpha is kept. The regime decides between the numeric path below and the full
        // expression path.
        var (regime, _, _, _, alpha) = RegimeOnly(section, geom, options);
        // The numeric path covers only a cracked section with no shared axial state, no topped
        // unit and no partly anchored bars. Any other case runs the full expression calculation
        // and reads its effective capacity.
        if (regime is not CrackedUncrackedRegime.Cracked || options.SharedAxialStress is not null ||
            ToppedUnitDepth.For(geom, options) is not null
            || geom.Partition.PartlyAnchored is { IsDefaultOrEmpty: false })
        {
            var result = CalculateShearCapacity(section, geom, options);
            return (result.EffectiveCapacity,
                result is ShearCapacityResult.NoTensionChord { ReportedResistance: null });
        }
        // A cracked section without a tension chord has no concrete resistance at all.
        if (geom.Partition.UnreinforcedTensionFace)
            return (Force.Zero, true);

        var f_ck = options.CharacteristicConcreteStrength!.Value;   // validated non-null in RegimeOnly
        // f_cd in MPa, from the same version, annex and gamma_c as the Fcd used by the expression
        // path.
        var fcd_f = EC2Formulas.fcd(_version,
            f_ck.Megapascals,
            _nationalAnnex,
            _gamma_c);

        // Despite its name, the width is held in millimetres throughout, matching d and A_sl.
        var bWidthM = geom.b_w.Millimeters;
        // Mirrors BuildWebWidthNode: b_w - k * sum of duct diameters, floored at zero, applied
        // only when EffectiveK yields a factor. For example, 200 - 0.5 * 80 = 160 mm.
        if (geom.DuctConfig is { } ducts && geom.SumDuctDiameter > Length.Zero &&
            DuctWebReduction.EffectiveK(ducts, geom.b_w) is { } reductionK)
            bWidthM = Math.Max(bWidthM - reductionK * geom.SumDuctDiameter.Millimeters, 0);

        var d = geom.d.Millimeters;
        // With an annex limit, f_ck above it is capped at the limit. At or below the limit, f_ck
        // passes unchanged.
        var f_ck_for_vrdc = _nationalAnnex.ShearConcreteStrengthLimit.Match(
            () => f_ck.Megapascals,
            limit => f_ck <= limit.Limit
                ? f_ck.Megapascals
                : Math.Min(f_ck.Megapascals, limit.Limit.Megapascals));

        // rho_l is capped at 0.02. For example, A_sl = 1000 mm², b_w = 300 mm and d = 500 mm gives
        // 1000 / 150000 = 0.0067.
        var reinforcementRatio = Math.Min(geom.A_sl.SquareMillimeters / (bWidthM * d), 0.02);
        // The size factor, capped at 2. For d = 500 mm, 1 + sqrt(0.4) = 1.63. Below d = 200 mm the
        // cap governs.
        var k = Math.Min(1.0 + Math.Sqrt(200.0 / d), 2.0);

        // Either a constant model evaluated with gamma_c and the aggregate, or k_2 / gamma_c, the
        // same two arms as ShearResistanceCoefficient.
        var cRdc = _nationalAnnex.CRdcModel.Match(
            constant => constant.Evaluate(_gamma_c, options.AggregateForNationalAnnex),
            model => model.K2(options.AggregateForNationalAnnex) / _gamma_c);

        var vMinSqrtTerm = _nationalAnnex.VMinCoefficient * Math.Pow(k, 1.5) * Math.Sqrt(f_ck_for_vrdc);
        var cRdcTerm = cRdc * k * Math.Pow(100 * reinforcementRatio * f_ck_for_vrdc, 1 / 3.0);
        // The larger of v_min and C_Rd,c k (100 rho_l f_ck)^(1/3) governs, as Max(v_min, v_Rdc)
        // does in CalculateV_Rdc_Cracked.
        var vMinVal = Math.Max(vMinSqrtTerm, cRdcTerm);

        // An axial force counts only above the WholeHeightCrackMargin in newtons and only with a
        // positive area.
        var hasAxial = options.AppliedAxialForce is { } a && Math.Abs(a.Newtons) > WholeHeightCrackMargin && geom.A_c > Area.Zero;
        var sigma_cp_val = SectionAxialStress.PrestressStress(section);
        var hasPrestress = sigma_cp_val > Pressure.Zero;

        if (hasAxial || hasPrestress)
        {
            var cEff = sigma_cp_val.Megapascals;
            // Prestress is scaled by alpha_l only when a transfer position is set. Otherwise the
            // full prestress stress is used.
            if (options.TransferPosition is not null)
                cEff = alpha * cEff;
            var compTotal = cEff;
            if (hasAxial)
            {
                var nAxial = options.AppliedAxialForce!.Value;
                var nAxialVal = -nAxial.Newtons / geom.A_c.SquareMillimeters;
                // Without positive prestress only the applied axial stress is used, so a
                // non-positive prestress stress is never added.
                compTotal = hasPrestress ? nAxialVal + cEff : nAxialVal;
            }
            // Compression is capped at 0.2 f_cd. There is no lower bound, so tension lowers the
            // stress term.
            var cEffClamped = Math.Min(compTotal, 0.2 * fcd_f);
            // k_1 is chosen by the sign of the capped stress, a tensile value taking the annex's
            // tension factor.
            var k1Val = cEffClamped < 0
                ? _nationalAnnex.ShearAxialStressK1.InTension
                : _nationalAnnex.ShearAxialStressK1.InCompression;
            vMinVal += k1Val * cEffClamped;
        }

        // MPa times mm² gives newtons. Dividing by 1000 below gives kN.
        var vRdcNum = vMinVal * bWidthM * d;
        // Only with an applied axial force is a negative resistance floored at zero. Prestress
        // alone cannot make it negative, because prestress only enters when positive.
        if (hasAxial) vRdcNum = Math.Max(vRdcNum, 0);

        // Hollow-core units deeper than the EN 1168 threshold lose 10 %.
        if (options.HollowCoreDepth is { } hcDepthC && hcDepthC > En1168DepthReduction.Threshold)
            vRdcNum *= 0.9;

        var vRdcKn = vRdcNum / 1000.0;
        // nu = 0.6(1 - f_ck/250). For f_ck = 40 MPa this gives 0.504.
        var nu = 0.6 * (1.0 - f_ck.Megapascals / 250.0);
        // 0.5 b_w d nu f_cd, the same 6.2.2(6) limit that UpperLimitWithoutShearReinforcement
        // builds as an expression.
        var upperLimitKn = 0.5 * bWidthM * d * nu * fcd_f / 1000.0;

        // The limit is always applied here because this path is reached only for a cracked section
        // with a tension chord, where ConcreteTerms takes the upper-limit depth as d.
        return (Force.FromKilonewtons(Math.Min(vRdcKn, upperLimitKn)), false);
    }

    private ShearRegimeTerms RegimeTerms(ConcreteSection section, SectionShearGeometry geom,
        ShearCalculationOptions options)
    {
        // Same message as RegimeOnly, so either route fails identically when f_ck is missing.
        if (options.CharacteristicConcreteStrength is null)
            throw new ArgumentException("CharacteristicConcreteStrength must be provided in ShearCalculationOptions. " +
                "Example: new ShearCalculationOptions(SectionAxisLetters.Section, CharacteristicConcreteStrength: 40.Megapascals(), ShearAxis: ShearAxis.Vy, Units: PerMetreUnits.Total)", nameof(options));
        var f_ck = options.CharacteristicConcreteStrength.Value;
        // f_cd as a Pressure, the typed counterpart of the double fcd used in the numeric path.
        var f_cd = EC2Formulas.Fcd(_version, f_ck, _nationalAnnex, _gamma_c);
        var sigma_p = SectionAxialStress.PrestressStress(section);
        var sigma_n = options.AppliedAxialForce is { } n && geom.A_c > Area.Zero
            ? -n / geom.A_c
            : Pressure.Zero;
        var sigma_cp = sigma_p + sigma_n;
        var regime = options.EffectiveRegime;

        //Uncracked where `f_ctd` is not reached under the net axial stress plus `alpha_l * sigma_p` (EC2 Cl 6.2.2, Formula 6.4); a shared state derived by an outer verification is taken as it stands.
        var transferPosition = options.TransferPosition;
        var f_cd_e = FcdLeaf(f_cd);
        // When the options carry an axial state it is taken whole, including its alpha_l.
        // Otherwise the nodes are built from the section, the applied force, the transfer position
        // and its cached alpha_l.
        var axialStress = options.SharedAxialStress ?? SectionAxialStress.NodesFor(
            section, options.AppliedAxialForce, transferPosition, AlphaLAt(transferPosition),
            geom.A_c, f_cd_e);
        var alpha_l = axialStress.AlphaL;
        var fctd = FctdOf(section.ConcreteCharacteristicTensileStrength);
        // alpha_l is evaluated from the axial nodes here, whereas RegimeOnly evaluates the shared
        // state or derives alpha from the transfer position, so both reach the same number.
        LevelScanBand? scan = regime is CrackedUncrackedRegime.Uncracked && geom.Levels is { } levels
            ? LevelScanFor(section, geom, levels, sigma_cp, alpha_l, options)
            : null;

        if (scan is not null)
        {
            var crack = UncrackedShearLevelScan.Crack(scan.Levels, scan.LowerMm, scan.UpperMm, scan.Stress,
                scan.Across, fctd.Value.Megapascals);
            // Unlike RegimeOnly, the cracked regime carries a note built from the crack, the axis
            // letters and f_ctd, and that note becomes the annotation on V_Rd,c.
            if (crack is not null)
                regime = new CrackedUncrackedRegime.Cracked(crack.Note(geom.Axis, options.AxisLetters,
                    fctd.Value));
        }

        return new ShearRegimeTerms(f_ck, f_cd, sigma_cp, regime, f_cd_e, axialStress, fctd, scan);
    }

    //`f_ctd` of the concrete's declared `f_ctk,0.05`, held per thread for repeated checks on the same material.
    private CalcValue<Pressure> FctdOf(Pressure f_ctk_0_05)
    {
        // The key compares exact bit patterns, so any change in f_ctk, gamma_c or alpha_ct,
        // however small, recomputes.
        var pressureBits = BitConverter.DoubleToInt64Bits(f_ctk_0_05.Megapascals);
        var gammaBits = BitConverter.DoubleToInt64Bits(_gamma_c);
        var alphaBits = BitConverter.DoubleToInt64Bits(_nationalAnnex.AlphaCT);
        // Only the last entry is held. Alternating between two materials on one thread recomputes
        // on every call.
        if (_lastFctd is { } held && held.F_ctk_MPa == pressureBits && held.Gamma_c == gammaBits &&
            held.Alpha_ct == alphaBits)
            return held.F_ctd;
        var fctd = Materials.MaterialExprs.Fctd(f_ctk_0_05, _gamma_c, _nationalAnnex.AlphaCT);
        // [ThreadStatic] storage means no locking is needed, and each thread holds its own value.
        _lastFctd = new HeldFctd(pressureBits, gammaBits, alphaBits, fctd);
        return fctd;
    }

    /// <summary>The $\alpha_l$ of a position, one factor held per thread.</summary>
    private static Expr AlphaLAt(PretensionedTransferPosition? position)
    {
        // A null position is never cached and always builds a fresh factor.
        if (position is null) return PrestressTransferFactor.AlphaL(null, "EC2 6.2.2(2)");
        // A hit needs either the same instance, or equal layers and a bit-identical distance from
        // the member end.
        if (_lastAlphaL is { } held && (ReferenceEquals(held.Position, position) ||
                                        held.Position.Layers == position.Layers &&
                                        BitConverter.DoubleToInt64Bits(held.Position.DistanceFromMemberEnd.Millimeters) ==
                                        BitConverter.DoubleToInt64Bits(position.DistanceFromMemberEnd.Millimeters)))
            return held.AlphaL;
        var alpha = PrestressTransferFactor.AlphaL(position, "EC2 6.2.2(2)");
        _lastAlphaL = new HeldAlphaL(position, alpha);
        return alpha;
    }

    /// <summary>
    /// Whether the section stays uncracked when the scan runs over its whole height.
    /// </summary>
    internal bool UncrackedOverTheWholeHeight(ConcreteSection section, SectionShearGeometry geom,
        ShearCalculationOptions options)
    {
        // Without a level profile there is nothing to scan, so the answer is no.
        if (geom.Levels is not { } levels) return false;

        // The band is replaced by one reaching the top level, so the scan covers the whole height
        // rather than the web band the geometry carries.
        var wholeHeight = geom with { Band = new ShearWebScanBand(Length.FromMillimeters(levels.TopMm), true) };
        // RegimeOnly builds a scan only for an uncracked declared regime, so a section declared
        // cracked returns false here.
        var (_, scan, fctd, _, _) = RegimeOnly(section, wholeHeight, options);
        // Crack is compared against f_ctd lowered by one part in 10^9, a slightly stricter
        // threshold than RegimeOnly uses.
        return scan is not null &&
               UncrackedShearLevelScan.Crack(scan.Levels, scan.LowerMm, scan.UpperMm, scan.Stress,
                   scan.Across, fctd * (1.0 - 1e-9)) is null;
    }

    private ShearConcreteTerms ConcreteTerms(ConcreteSection section, SectionShearGeometry geom,
        ShearCalculationOptions options)
    {
        var (f_ck, f_cd, sigma_cp, regime, f_cd_e, axial, fctd, scan) = RegimeTerms(section, geom, options);
        var transferPosition = options.TransferPosition;
        var alpha_l = axial.AlphaL;
        var units = options.Units;
        var b_w = BuildWebWidthNode(geom, options.AxisLetters);
        var d = Expr.Var("d", geom.d, LengthUnit.Millimeter) with { Label = "effective depth" };
        var toppedUnit = ToppedUnitDepth.For(geom, options);
        // Cracked with an unreinforced tension face is the one case with no V_Rd,c and no upper
        // limit.
        var crackedWithoutChord = regime is CrackedUncrackedRegime.Cracked && geom.Partition.UnreinforcedTensionFace;

        // For a cracked section with a chord on a topped unit, the axial stress is recomputed over
        // the composite concrete area. Every other case keeps the regime's axial nodes.
        var axialStress = regime is CrackedUncrackedRegime.Cracked && !crackedWithoutChord &&
                          toppedUnit?.CompositeConcreteArea(geom.A_c) is { } compositeArea
            ? SectionAxialStress.OverTheCompositeArea(axial, section, options.AppliedAxialForce, transferPosition,
                compositeArea, f_cd_e)
            : axial;

        // Cracked sections measure the upper limit on d. Uncracked ones use the depth to
        // tension-side steel, which may be null, and a cracked section without a chord gets none.
        Var? upperLimitDepth = regime is CrackedUncrackedRegime.Cracked
            ? crackedWithoutChord ? null : d
            : DepthOfTheSectionsTensionSteel(section, geom.Axis);

        // Three V_Rd,c paths: cracked uses Eq. 6.2.a, uncracked with a scan uses the level-based
        // Eq. 6.4, and uncracked without a scan uses Eq. 6.4 at the centroid.
        NamedExpr? vRdc = crackedWithoutChord
            ? null
            : regime is CrackedUncrackedRegime.Cracked
                ? CalculateV_Rdc_Cracked(geom, b_w, d, f_ck, f_cd, options.AppliedAxialForce, axialStress.Stress,
                    options.AggregateForNationalAnnex, regime.AnnotationText, units, options.HollowCoreDepth,
                    toppedUnit)
                : scan is not null
                    ? CalculateV_Rdc_UncrackedOverLevels(section, geom, scan, b_w, sigma_cp, fctd,
                        regime.AnnotationText, alpha_l, options)
                    : CalculateV_Rdc_Uncracked(geom, b_w, sigma_cp, fctd, regime.AnnotationText, units, alpha_l,
                        options.HollowCoreDepth);

        // A shared strut angle from an outer verification wins. Otherwise cot theta comes from the
        // version's range, the annex, the prestress flag and the link ductility.
        var cotTheta = options.SharedStrutAngle ?? StrutInclination.CotTheta(_version.StrutAngleRange,
            _nationalAnnex, section is PrestressedSection, options.StrutAngle, options.StrutAngleActions, geom.A_c,
            section.ConcreteCharacteristicTensileStrength, options.LinkDuctility, StrutAngleReader.Shear);
        // V_Rd,max takes alpha_cw from the axial stress chosen above, which for a topped unit is
        // the composite-area stress.
        var vRdmax = CalculateV_Rdmax(geom, b_w, axialStress.AlphaCw, f_ck, f_cd_e, cotTheta, units);

        // Only an uncracked section with no tension-side steel depth gets the note that 6.2.2(6)
        // was skipped. When the regime text is null, C# concatenation leaves just the note.
        var concreteOnlyRow = upperLimitDepth is not null || regime is not CrackedUncrackedRegime.Uncracked
            ? vRdc!
            : vRdc! with
            {
                Annotation = regime.AnnotationText +
                             " EC2 6.2.2(6) not applied: no bonded steel away from the centroid to measure $d$ to."
            };

        // The limit exists exactly when a depth was found, which ties UpperLimit to the non-null
        // V_Rd,c that ConcreteOnlyResistance expects.
        CalcValue<Force>? upperLimit = upperLimitDepth is { } depth
            ? UpperLimitWithoutShearReinforcement(b_w, depth, f_ck, f_cd_e, units).AsCalcValue<Force>()
            : null;

        return new ShearConcreteTerms(vRdc?.AsCalcValue<Force>(), concreteOnlyRow, vRdmax.AsCalcValue<Force>(),
            upperLimit, cotTheta, regime, units, transferPosition, b_w, axialStress, d);
    }

    private static Var? DepthOfTheSectionsTensionSteel(ConcreteSection section, ShearAxis axis)
    {
        // Null when no sense of the axis has steel on its tension side. The uncracked limit is
        // then not applied.
        var partition = EffectiveDepthCalculator.ShallowerSenseWithTensionSideSteel(section, axis);
        if (partition is null) return null;
        return Expr.Var("d", partition.D, LengthUnit.Millimeter) with
        {
            Label = "effective depth",
            Explanation = ShearCheckCopy.UncrackedUpperLimitDepth(axis, partition.CompressionAtMaxFibre)
        };
    }

    private static NamedExpr UpperLimitWithoutShearReinforcement(Expr b_w, Var d, Pressure f_ck, Var f_cd_e,
        PerMetreUnits units)
    {
        var f_ck_e = Expr.Var("f_ck", f_ck, PressureUnit.Megapascal) with { Label = "characteristic concrete strength" };
        // nu = 0.6(1 - f_ck/250). For f_ck = 30 MPa this gives 0.528.
        var nu = Step("ν", (Expr)0.6 * ((Expr)1.0 - f_ck_e / (Expr)250.0),
                "Strength reduction factor for concrete cracked in shear", Dimensionless)
            with { EurocodeRef = "EC2 Eq. 6.6N" };
        // 0.5 b_w d nu f_cd. With b_w as the duct-reduced node, the limit follows the same width
        // as V_Rd,c.
        return Step("V_Rd,max", (Expr)0.5 * b_w * d * nu * f_cd_e, "Upper limit without shear reinforcement",
                units.Force)
            with { EurocodeRef = "EC2 6.2.2(6)" };
    }

    private static CalcValue<Force> BuildEffectiveVRd(CalcValue<Force> V_Rdmax, CalcValue<Force> vRds,
        PerMetreUnits units) =>
        (Step("V_Rd", Min(vRds.Expr, V_Rdmax.Expr), "Effective shear resistance", units.ForceKn)
            with { EurocodeRef = "EC2 6.2.3(3)" }).AsCalcValue<Force>();

    private CalcValue<Force> BuildVRdsFromProvidedStirrups(ProvidedShearReinforcement stirrups, Expr z_var,
        Expr cot, PerMetreUnits units)
    {
        // f_ywd = f_ywk / gamma_s. For example, 500 / 1.15 = 434.8 MPa.
        var f_ywd = stirrups.F_ywk.Megapascals / _gamma_s;
        var areaPerLength = stirrups.A_sw.SquareMillimeters / stirrups.Spacing.Millimeters;
        var aswOverS = new Var("\\frac{A_{\\mathrm{sw}}}{s}", areaPerLength, "mm²/mm")
            { Label = "link area per unit length" };
        var f_ywd_e = FywdLeaf(f_ywd);
        // V_Rd,s = (A_sw/s) z f_ywd cot theta. For example, 100.5 mm² at 200 mm gives 0.5025
        // mm²/mm, and with z = 450 mm and cot theta = 2.5 that is about 245.8 kN.
        return (Step("V_Rd,s", aswOverS * z_var * f_ywd_e * cot, "Stirrup shear resistance", units.Force)
            with { EurocodeRef = "EC2 Eq. 6.8" }).AsCalcValue<Force>();
    }

    /// <summary>
    /// The overloads converge: geometry is extracted if absent, a single force is wrapped as axis
    /// demands, and the demands are narrowed to the options' shear axis.
    /// </summary>
    public ShearDesignResult CheckShearDesign(ConcreteSection section, Force V_Ed, ShearCalculationOptions options)
        => CheckShearDesign(section, V_Ed, SectionShearPropertyExtractor.ExtractGeometry(section, options), options);

    public ShearDesignResult CheckShearDesign(ConcreteSection section, Force V_Ed, SectionShearGeometry geom,
        ShearCalculationOptions options)
        => CheckShearDesign(section,
            ShearDemands.Along(options.ShearAxis, V_Ed, options.Units, options.AxisLetters), geom, options);

    public ShearDesignResult CheckShearDesign(ConcreteSection section, ShearDemands demands,
        ShearCalculationOptions options)
        => CheckShearDesign(section, demands, SectionShearPropertyExtractor.ExtractGeometry(section, options),
            options);

    public ShearDesignResult CheckShearDesign(ConcreteSection section, ShearDemands demands,
        SectionShearGeometry geom, ShearCalculationOptions options)
        => CheckShearDesign(section, demands.For(options.ShearAxis), geom, options);

    private ShearDesignResult CheckShearDesign(ConcreteSection section, CalcValue<Force> V_EdValue,
        SectionShearGeometry geom, ShearCalculationOptions options)
    {
        var V_Ed = (Force)V_EdValue;
        // The capacity is read against the demand, so a truss result already carries its governing
        // branch.
        var capacity = CalculateShearCapacity(section, geom, options, V_EdValue);

        // A no-chord result without a reported resistance has nothing to divide by.
        if (capacity is ShearCapacityResult.NoTensionChord { ReportedResistance: null } noChord)
        {
            // Dividing by zero follows IEEE arithmetic, so any positive demand yields positive
            // infinity.
            var missingUtilization = V_Ed.Newtons / 0.0;
            var hasStirrups = noChord.ProvidedStirrups is not null;
            var uncrackedResistance = noChord.UncrackedResistance is { } uncracked ? uncracked.Value : Force.Zero;
            // The need for links compares demand with the uncracked resistance, zero when none is
            // reported. The added tension 0.5 V_Ed cot theta applies only with stirrups, e.g. 100
            // kN at cot 2.5 gives 125 kN. The reason doubles as the summary.
            return new ShearDesignResult(V_EdValue, noChord, V_Ed > uncrackedResistance,
                hasStirrups && V_Ed > Force.Zero,
                hasStirrups ? 0.5 * V_Ed * noChord.CotTheta.Evaluate() : Force.Zero,
                MissingChordUtilization(missingUtilization, noChord.Reason), missingUtilization, noChord.Reason);
        }

        var V_Rd = capacity.ReportedResistance!.Value;
        // A stated result supplies its V_Rd,c. A no-chord result that reached here reports a
        // resistance, and its uncracked value is read.
        var V_Rdc = capacity switch
        {
            ShearCapacityResult.Stated stated => stated.V_Rdc.Value,
            ShearCapacityResult.NoTensionChord noChordResult => noChordResult.UncrackedResistance!.Value.Value,
        };
        // Null when the result carries no upper limit, which turns off the exceeded check and its
        // part of the summary.
        Force? V_Rdmax = capacity.UpperLimit is { } upper ? (Force)upper : null;

        // A truss result read against demand decides links from its branch. Any other result
        // compares V_Ed with V_Rd,c directly.
        var requiresLinks = capacity is ShearCapacityResult.Truss { DemandBranch: { } branch }
            ? branch is ShearBranch.LinksCarry
            : V_Ed > V_Rdc;
        var exceedsMax = V_Rdmax is { } max && V_Ed > max;
        // The added longitudinal tension 0.5 V_Ed cot theta is counted only for a truss result.
        var additionalTension = capacity is ShearCapacityResult.Truss
            ? 0.5 * V_Ed * capacity.CotTheta.Evaluate()
            : Force.Zero;
        // Utilisation is built as V_Ed over V_Rd from their expressions, so the report shows the
        // division.
        var utilizationExpr = ExprExtensions.Utilization(V_EdValue.Expr, V_Rd.Expr);
        var utilization = utilizationExpr.Evaluate();

        // Forces are printed in kN to one decimal and utilisation to two. Only the V_Rd,max check
        // switches the ending to a warning.
        var summary = $"EC2 6.2.3: $V_{{Ed}}$ = {V_Ed.Kilonewtons:F1} kN, " +
                      $"$V_{{Rd,c}}$ = {V_Rdc.Kilonewtons:F1} kN, " +
                      (capacity is ShearCapacityResult.Truss trussResult
                          ? $"$V_{{Rd,s}}$ = {trussResult.V_Rds.Kilonewtons:F1} kN, "
                          : "") +
                      (V_Rdmax is { } vRdmax ? $"$V_{{Rd,max}}$ = {vRdmax.Kilonewtons:F1} kN, " : "") +
                      $"$V_{{Rd}}$ = {V_Rd.Value.Kilonewtons:F1} kN, " +
                      $"Utilisation = {utilization:F2}, " +
                      (exceedsMax ? "WARNING: V_Rd,max exceeded!" : "OK");

        return new ShearDesignResult(V_EdValue, capacity, requiresLinks, exceedsMax, additionalTension,
            utilizationExpr, utilization, summary);
    }

    private static Expr BuildWebWidthNode(SectionShearGeometry geom, SectionAxisLetters letters)
    {
        var b_w = Expr.Var("b_w", geom.b_w, LengthUnit.Millimeter) with
        {
            Label = "web width",
            Explanation = WebWidthProvenanceText.WebWidthProvenance(geom, letters)
        };
        // No ducts, or a zero sum of diameters, leaves the plain b_w node.
        if (geom.DuctConfig is not { } ducts || geom.SumDuctDiameter <= Length.Zero)
            return b_w;
        if (DuctWebReduction.EffectiveK(ducts, geom.b_w) is not { } reductionK)
            return b_w;

        var sumPhi = new Var("\\Sigma\\phi", geom.SumDuctDiameter.Millimeters, "mm") { Label = "sum of duct diameters" };
        // b_w - k * sum of duct diameters, floored at zero. For example, 200 - 0.5 * 80 = 160 mm.
        var reduced = Max(b_w - new Const(reductionK, null) * sumPhi, (Expr)0.0);
        return Step("b_w,nom", reduced, "Narrowest reduced web allowing for ducts", Millimeters)
            with { EurocodeRef = "EC2 6.2.3(6)" };
    }

    private NamedExpr CalculateV_Rdc_Cracked(SectionShearGeometry geom, Expr b_w, Var d_unit, Pressure f_ck,
        Pressure f_cd, Force? appliedAxial, Expr? axialStress, ShearAggregate aggregate, string? regimeReason,
        PerMetreUnits units, Length? hollowCoreDepth, ToppedUnitDepth? toppedUnit)
    {
        // f_ck as shown in shear, capped at the annex limit only when it exceeds it.
        var f_ck_v = ShearConcreteStrength(f_ck);
        // A topped unit measures d through its effective depth. The unit's own d still feeds the
        // anchorage rule below.
        Expr d = toppedUnit is null ? d_unit : toppedUnit.EffectiveDepth(d_unit);
        // The version reduces A_sl for partly anchored bars, judged against the unit's d.
        var A_sl = _version.ShearTensionAnchorage.LongitudinalArea(geom.A_sl, geom.Partition.PartlyAnchored, d_unit);

        // The two branches differ only in symbol, wording and clause. Both cap rho_l at 0.02.
        var rho_l = toppedUnit is not null
            ? Step("ρ'_l", Clamp(A_sl / (b_w * d), null, new Const(0.02, null)),
                    "Longitudinal reinforcement ratio with the structural topping", Dimensionless)
                with { EurocodeRef = toppedUnit.RatioClause, Display = RatioDisplay.Percent }
            : Step("ρ_l", Clamp(A_sl / (b_w * d), null, new Const(0.02, null)),
                    "Longitudinal reinforcement ratio", Dimensionless)
                with { EurocodeRef = "EC2 6.2.2(1)", Display = RatioDisplay.Percent };

        var k = Step("k", Clamp((Expr)1.0 + Sqrt((Expr)200.0 / d), null, new Const(2.0, null)),
                "Size effect factor", Dimensionless, 1, 1)
            with { EurocodeRef = "EC2 6.2.2(1)" };
        var C_Rdc = ShearResistanceCoefficient(aggregate);
        var C_vmin = Expr.Var("C_v,min", _nationalAnnex.VMinCoefficient, null) with
            { Label = "minimum shear stress coefficient" };
        var v_min = Step("v_min", C_vmin * Pow(k, 1.5) * Sqrt(f_ck_v), "Minimum shear stress", Megapascals)
            with { EurocodeRef = "EC2 Eq. 6.3N" };
        var v_Rdc = Step("v_Rd,c", C_Rdc * k * Pow((Expr)100.0 * rho_l * f_ck_v, 1.0 / 3.0),
                "Concrete shear stress resistance", Megapascals)
            with { EurocodeRef = "EC2 Eq. 6.2.a", GoverningAgainst = v_min };

        // Mirrors the numeric path: an applied force counts only above the margin and only with a
        // positive area.
        var hasAxial = appliedAxial is { } n && Math.Abs(n.Newtons) > WholeHeightCrackMargin &&
                       geom.A_c > Area.Zero;

        Expr stress = Max(v_min, v_Rdc);
        // Any axial stress node adds k_1 sigma_cp, prestress alone included. The floor below
        // applies only when an applied force counts.
        if (axialStress is not null)
        {
            var f_cd_e = FcdLeaf(f_cd);
            // sigma_cp is capped at 0.2 f_cd for compression. Tension has no lower bound.
            var sigma_cp = Step("σ_cp", Min(axialStress, (Expr)0.2 * f_cd_e),
                    "Average concrete axial stress, compression positive", Megapascals)
                with { EurocodeRef = "EC2 6.2.2(1)" };
            stress += AxialStressK1(sigma_cp) * sigma_cp;
        }

        var resistance = stress * b_w * d;
        // Tested before the floor, so the note records that tension drove the resistance below
        // zero.
        var degenerated = hasAxial && resistance.Evaluate() < 0;
        if (hasAxial)
            resistance = Max(resistance, (Expr)0.0);
        // The hollow-core depth reduction is applied after the floor.
        resistance = En1168DepthReduction.Reduce(resistance, hollowCoreDepth);

        var tensionNote = degenerated ? "Net axial tension reduces $V_{Rd,c}$ to zero" : null;
        // Null notes are dropped. The regime reason comes first, then the tension note, joined by
        // "; ".
        var notes = new[] { regimeReason, tensionNote }.Where(p => p != null);
        var annotation = notes.Any() ? string.Join("; ", notes) : null;

        return Step("V_Rd,c", resistance, "Concrete shear resistance", units.Force)
            with { EurocodeRef = "EC2 Eq. 6.2.a", Annotation = annotation };
    }

    private Expr AxialStressK1(Expr sigma_cp)
    {
        var k1 = _nationalAnnex.ShearAxialStressK1;
        // The sign of the evaluated sigma_cp picks the factor, so a capped compressive value uses
        // InCompression.
        var tensile = sigma_cp.Evaluate() < 0;
        var k_1 = new Var("k_1", tensile ? k1.InTension : k1.InCompression, null) { Label = "axial stress factor" };
        // The first annex form shows k_1 as a plain value. The national form shows its own step in
        // tension, explaining the two factors.
        return k1.Match<Expr>(
            _ => k_1,
            national =>
            {
                if (!tensile)
                    return k_1;
                return Step("k_1", new Const(national.InTension, null), "Axial stress factor", Dimensionless)
                    with
                    {
                        EurocodeRef = "NA.6.2.2(1)",
                        Explanation = ShearAxialTensionCopy.K1InTension(national.InTension, national.InCompression)
                    };
            });
    }

    private Expr ShearResistanceCoefficient(ShearAggregate aggregate) =>
        _nationalAnnex.CRdcModel.Match<Expr>(
            model => Expr.Var("C_Rd,c", model.Evaluate(_gamma_c, aggregate), null) with
                { Label = "shear resistance coefficient" },
            model =>
            {
                var k_2 = Expr.Var("k_2", model.K2(aggregate), null) with { Label = "aggregate factor" };
                // Forcing a strong aggregate tests whether the other condition alone would reach
                // the upper arm, so the annotation below can name which condition is missing.
                var takesUpperArm = model.TakesUpperArm(aggregate with { StrongCoarseAggregate = true });
                // Both met gives an explanation of the upper k_2. Otherwise the annotation names
                // the size, the strong aggregate, or both as missing.
                var annotated = (takesUpperArm, aggregate.StrongCoarseAggregate) switch
                {
                    (true, true) => k_2 with
                        { Explanation = ShearResistanceCoefficientCopy.UpperK2(model.Threshold) },
                    (false, true) => k_2 with
                        { Annotation = ShearResistanceCoefficientCopy.K2NeedsSize(model.BaseValue, model.Threshold) },
                    (true, false) => k_2 with
                        { Annotation = ShearResistanceCoefficientCopy.K2NeedsStrongAggregate(model.BaseValue) },
                    (false, false) => k_2 with
                    {
                        Annotation = ShearResistanceCoefficientCopy.K2NeedsSizeAndStrongAggregate(model.BaseValue,
                            model.Threshold)
                    },
                };
                var gamma_c = Expr.Var("γ_c", _gamma_c, null) with { Label = "partial factor for concrete" };
                // C_Rd,c = k_2 / gamma_c, shown as its own step under the annex clause.
                return Step("C_Rd,c", annotated / gamma_c, "Shear resistance coefficient", Dimensionless)
                    with { EurocodeRef = "NA.6.2.2(1)" };
            });

    private Expr ShearConcreteStrength(Pressure f_ck)
    {
        var f_ck_e = Expr.Var("f_ck", f_ck, PressureUnit.Megapascal) with { Label = "characteristic concrete strength" };
        return _nationalAnnex.ShearConcreteStrengthLimit.Match<Expr>(
            () => f_ck_e,
            limit =>
            {
                // At or below the limit, f_ck is shown unchanged, with no capping step.
                if (f_ck <= limit.Limit)
                    return f_ck_e;
                return Step("f_ck,V", Clamp(f_ck_e, null, new Const(limit.Limit.Megapascals, null)),
                        "Concrete strength in the shear resistance", Megapascals)
                    with { EurocodeRef = "NA.6.2.2(1)" };
            });
    }

    private static StepExpr CalculateV_Rdc_Uncracked(SectionShearGeometry geom, Expr b_w, Pressure sigma_cp,
        CalcValue<Pressure> f_ctd, string? regimeReason, PerMetreUnits units, Expr alpha_l, Length? hollowCoreDepth)
        => UncrackedResistance(geom, b_w, sigma_cp, f_ctd, regimeReason, units, alpha_l, hollowCoreDepth,
            "Concrete shear resistance (uncracked)");

    internal static StepExpr UncrackedResistance(SectionShearGeometry geom, Expr b_w, Pressure sigma_cp,
        CalcValue<Pressure> f_ctd, string? regimeReason, PerMetreUnits units, Expr alpha_l, Length? hollowCoreDepth,
        string description)
    {
        var I = Expr.Var("I", geom.I, AreaMomentOfInertiaUnit.MillimeterToTheFourth) with
            { Label = "second moment of area" };
        var S = Expr.Var("S", geom.S, VolumeUnit.CubicMillimeter) with { Label = "first moment above the centroid" };
        var f_ctd_e = f_ctd.Expr;
        var sigma = Expr.Var("σ_cp", sigma_cp, PressureUnit.Megapascal) with
            { Label = "mean axial stress, compression positive" };
        var lever = I * b_w / S;
        // The radicand is floored at zero, so strong tension, e.g. sigma_cp = -2 MPa with f_ctd =
        // 1.2 MPa, gives 1.44 - 2.4 < 0 and a zero resistance rather than a failed root.
        var shearStress = Sqrt(Max(f_ctd_e * f_ctd_e + alpha_l * sigma * f_ctd_e, (Expr)0.0));
        return Step("V_Rd,c", En1168DepthReduction.Reduce(lever * shearStress, hollowCoreDepth), description,
                units.Force)
            with { EurocodeRef = "EC2 Eq. 6.4", Annotation = regimeReason };
    }

    /// <summary>
    /// Evaluates the alpha_l expression to a number and then runs the same scan setup as
    /// RegimeOnly.
    /// </summary>
    private static LevelScanBand LevelScanFor(ConcreteSection section, SectionShearGeometry geom,
        ShearLevelProfile levels, Pressure sigma_cp, Expr alpha_l, ShearCalculationOptions options)
        => LevelScanFor(section, geom, levels, sigma_cp, alpha_l.Evaluate(), options);

    private static LevelScanBand LevelScanFor(ConcreteSection section, SectionShearGeometry geom,
        ShearLevelProfile levels, Pressure sigma_cp, double alpha, ShearCalculationOptions options)
    {
        var centroid = levels.CentroidLevelMm;
        var M_P = PrestressMomentAbout(section, geom.Axis, centroid);
        // No applied moments means zero moment along the axis.
        var M_Ed = options.AppliedMoments is null ? 0.0 : options.AppliedMoments.Along(geom.Axis).NewtonMillimeters;
        var I = geom.I.MillimetersToTheFourth;
        // Staging applies only to shear along Vy. Vx scans are never staged.
        var staged = geom.Axis == ShearAxis.Vy ? options.Staged : null;
        LevelStaging? staging = null;
        LevelStressLine stress;

        if (staged is not null)
        {
            var M_I = staged.SlabAloneMoment.NewtonMillimeters;
            var I_o = staged.Composite.I_o.MillimetersToTheFourth;
            var y_o = staged.Composite.CentroidLevel.Millimeters;
            // The moment beyond the unit-alone share acts on the composite section.
            var M_II = M_Ed - M_I;
            // With the third argument the centroid level, the first term reads as the stress at
            // the centroid and the second as its slope. Expanding alpha sigma_cp + (alpha M_P +
            // M_I)(y - c)/I + M_II (y - y_o)/I_o about c gives exactly these two terms.
            stress = new LevelStressLine(alpha * sigma_cp.Megapascals + M_II * (centroid - y_o) / I_o,
                (alpha * M_P + M_I) / I + M_II / I_o, centroid);
            staging = new LevelStaging(staged.SlabAloneShear.Newtons, I, I_o, centroid - y_o,
                staged.Composite.FirstMomentAboveTheUnit.CubicMillimeters);
        }
        else
        {
            // Unstaged, the line is the mean stress alpha sigma_cp plus the slope (alpha M_P +
            // M_Ed)/I about the centroid.
            stress = new LevelStressLine(alpha * sigma_cp.Megapascals, (alpha * M_P + M_Ed) / I, centroid);
        }

        var across = AcrossGradient(section, geom.Axis, levels.CentroidAcrossMm, alpha, options);
        // The level bounds are passed divided by 1000 and read back below in millimetres.
        var (lower, upper) = geom.Band.Over(levels.BottomMm / 1000.0, levels.TopMm / 1000.0);
        // Each duct's coordinate along the shear axis is taken: the second component for Vy and
        // the first for Vx.
        var ducts = geom.DuctConfig is { } config
            ? new LevelDucts(config, config.Positions.Select(p => geom.Axis switch
            {
                ShearAxis.Vy => p.Item2.Millimeters,
                ShearAxis.Vx => p.Item1.Millimeters,
            }).ToArray(), config.DuctDiameter.Millimeters)
            : null;

        return new LevelScanBand(levels, stress, across, M_P, lower.Millimeters, upper.Millimeters, ducts, staged,
            staging);
    }

    /// <summary>
    /// Shifts the prestress moment from the section's elastic centroid to the profile's centroid by
    /// P times their offset. For example, 1000 kN at a 10 mm offset adds 10 kNm. Non-prestressed
    /// sections give zero.
    /// </summary>
    private static double PrestressMomentAbout(ConcreteSection section, ShearAxis axis, double centroidMm) =>
        section is PrestressedSection prestressed
            ? axis switch
            {
                ShearAxis.Vy => prestressed.PrestressMoment.NewtonMillimeters +
                                prestressed.PrestressForce.Newtons * (section.ElasticCentroid.Y.Millimeters - centroidMm),
                ShearAxis.Vx => prestressed.PrestressMomentY.NewtonMillimeters +
                                prestressed.PrestressForce.Newtons * (section.ElasticCentroid.X.Millimeters - centroidMm),
            }
            : 0.0;

    private static AcrossStressGradient? AcrossGradient(ConcreteSection section, ShearAxis axis,
        double centroidAcrossMm, double alpha, ShearCalculationOptions options)
    {
        // The gradient across the section uses the other axis and its second moment.
        var (acrossAxis, I_across) = axis switch
        {
            ShearAxis.Vy => (ShearAxis.Vx, section.GeometricProps.I_yy),
            ShearAxis.Vx => (ShearAxis.Vy, section.GeometricProps.I_xx),
        };
        var M_P = PrestressMomentAbout(section, acrossAxis, centroidAcrossMm);
        var M_Ed = options.AppliedMoments?.Across(axis) ?? Torque.Zero;
        // Eccentric only when the prestress lever M_P / P does not display as zero.
        var eccentric = section is PrestressedSection prestressed && prestressed.PrestressForce.Newtons != 0 &&
                        !LengthPrecision.ShowsAsZero(Length.FromMillimeters(M_P / prestressed.PrestressForce.Newtons));
        // With neither an eccentric prestress nor a visible across moment, there is no across
        // gradient.
        if (!eccentric && ForcesPagePrecision.ShowsAsZero(M_Ed.KilonewtonMeters))
            return null;
        // Gradient (alpha M_P + M_Ed) / I_across, taken about the profile's across centroid.
        return new AcrossStressGradient((alpha * M_P + M_Ed.NewtonMillimeters) / I_across.MillimetersToTheFourth,
            centroidAcrossMm);
    }

    private static NamedExpr CalculateV_Rdc_UncrackedOverLevels(ConcreteSection section, SectionShearGeometry geom,
        LevelScanBand scan, Expr sharedWebWidth, Pressure sigma_cp, CalcValue<Pressure> f_ctd, string? regimeReason,
        Expr alpha_l, ShearCalculationOptions options)
    {
        // Picks the governing level within the scanned band from the stress line, f_ctd, ducts and
        // staging.
        var governing = UncrackedShearLevelScan.Governing(scan.Levels, scan.LowerMm, scan.UpperMm, scan.Ducts,
            scan.Stress, f_ctd.Value.Megapascals, geom.GoverningWebLevel.Millimeters, scan.Staging);
        // With no governing level, the centroid formula is used with the shared web width.
        if (governing is null)
            return CalculateV_Rdc_Uncracked(geom, sharedWebWidth, sigma_cp, f_ctd, regimeReason, options.Units,
                alpha_l, options.HollowCoreDepth);

        var axis = options.AxisLetters.Level(geom.Axis);
        var y = Length.FromMillimeters(governing.LevelMm);
        // The shared b_w node is reused when the level's width and duct sum match the section's.
        // Otherwise a level-specific node is built.
        var b_w = WebWidthAtLevel(geom, sharedWebWidth, governing, scan.Ducts, axis, y);
        var I = Expr.Var("I", geom.I, AreaMomentOfInertiaUnit.MillimeterToTheFourth) with
            { Label = "second moment of area" };
        var S = Expr.Var("S", Volume.FromCubicMillimeters(governing.FirstMomentMm3), VolumeUnit.CubicMillimeter) with
        {
            Label = "first moment beyond the level",
            Explanation = UncrackedShearLevelCopy.FirstMomentBeyondLevel(geom.Axis, axis, y) + " " +
                          UncrackedShearLevelCopy.LevelsScanned(geom.Axis, geom.Band.CompressionAtMaxFibre),
            Annotation = Math.Abs(governing.LevelMm - scan.Levels.CentroidLevelMm) > 0.5
                ? UncrackedShearLevelCopy.GoverningLevel(axis, y)
                : null
        };
        var sigma = Expr.Var("σ_cp", sigma_cp, PressureUnit.Megapascal) with
            { Label = "mean axial stress, compression positive" };

        // The staged formula applies only when the scan is staged and the governing level has a
        // composite first moment.
        if (scan.Staged is { } staged && governing.CompositeFirstMomentMm3 is { } compositeFirstMoment)
            return StagedV_Rdc(section, options, geom.Axis, staged, alpha_l, alpha_l * sigma, scan.M_P, I, S, b_w, y,
                scan.Levels.CentroidLevel, Volume.FromCubicMillimeters(compositeFirstMoment), f_ctd.Expr,
                regimeReason);

        // alpha_l sigma_cp is passed as the mean so that StressAtLevel adds only the moment terms.
        var stressAtLevel = StressAtLevel(section, options, geom.Axis, alpha_l, alpha_l * sigma, scan.M_P, I, y,
            scan.Levels.CentroidLevel);
        var f_ctd_e = f_ctd.Expr;
        // Eq. 6.4 with the stress at the governing level in place of alpha_l sigma_cp, the
        // radicand again floored at zero.
        var resistance = I * b_w / S * Sqrt(Max(f_ctd_e * f_ctd_e + stressAtLevel * f_ctd_e, (Expr)0.0));
        return Step("V_Rd,c", En1168DepthReduction.Reduce(resistance, options.HollowCoreDepth),
                "Concrete shear resistance (uncracked)", options.Units.Force)
            with { EurocodeRef = "EC2 Eq. 6.4", Annotation = regimeReason };
    }

    /// <summary>
    /// Splits the resistance between the unit alone and the composite section: the stress at the
    /// level sums both stages, tau_Rd is taken from it, the unit-alone shear stress is subtracted,
    /// and the remainder is scaled to the composite section.
    /// </summary>
    private static NamedExpr StagedV_Rdc(ConcreteSection section, ShearCalculationOptions options,
        ShearAxis shearAxis, StagedShear staged, Expr alpha_l, Expr mean, double M_P, Var I, Var S, Expr b,
        Length y, Length y_c, Volume s_o, Expr f_ctd, string? regimeReason)
    {
        var units = options.Units;
        var axis = options.AxisLetters.Level(shearAxis);
        var I_o = Expr.Var("I_o", staged.Composite.I_o, AreaMomentOfInertiaUnit.MillimeterToTheFourth) with
        {
            Label = "composite second moment of area",
            Explanation = "Second moment of area of the composite section, the topping counted at its own E."
        };
        var y_o = Expr.Var(SymbolDef.Simple(axis, "o"), staged.Composite.CentroidLevel, LengthUnit.Millimeter) with
        {
            Label = "level of the composite centroid",
            Explanation = "Centroid of the composite section, the topping counted at its own E."
        };
        var S_o = Expr.Var("S_o", s_o, VolumeUnit.CubicMillimeter) with
        {
            Label = "composite first moment beyond the level",
            Explanation = UncrackedShearLevelCopy.CompositeFirstMomentBeyondLevel(axis, y)
        };
        var V_EdI = Expr.Var("V_Ed,I", staged.SlabAloneShear.Kilonewtons, units.ForceLabel) with
        {
            Label = "shear on the unit alone",
            Explanation = "Shear under the loads on the unit alone (condition I)."
        };
        var y_e = Expr.Var(SymbolDef.Simple(axis, null), y, LengthUnit.Millimeter) with { Label = "level of the check" };
        var y_c_e = Expr.Var(SymbolDef.Simple(axis, "c"), y_c, LengthUnit.Millimeter) with
        {
            Label = "level of the centroid",
            Explanation = "Centroidal axis of the gross concrete section."
        };
        var M_Ed = options.AppliedMoments?.Along(shearAxis) ?? Torque.Zero;
        var M_EdI = Expr.Var("M_Ed,I", staged.SlabAloneMoment, TorqueUnit.NewtonMillimeter) with
        {
            Label = "moment on the unit alone",
            Explanation = "Moment under the loads on the unit alone (condition I)."
        };
        var M_EdII = Expr.Var("M_Ed,II", M_Ed - staged.SlabAloneMoment, TorqueUnit.NewtonMillimeter) with
        {
            Label = "moment on the composite section",
            Explanation = "Moment under the loads on the composite section (condition II)."
        };

        // Without a visible prestress eccentricity, only the unit-alone moment acts on the unit.
        Expr unitMoment = M_EdI;
        if (section is PrestressedSection prestressed && prestressed.PrestressForce.Newtons != 0 &&
            !LengthPrecision.ShowsAsZero(Length.FromMillimeters(M_P / prestressed.PrestressForce.Newtons)))
        {
            var M_Pe = Expr.Var(PrestressMomentSymbol, Torque.FromNewtonMillimeters(M_P), TorqueUnit.NewtonMillimeter) with
            {
                Label = "prestress moment",
                Explanation = UncrackedShearLevelCopy.PrestressMoment(shearAxis)
            };
            unitMoment = alpha_l * M_Pe + M_EdI;
        }

        // sigma_c = mean + unit moment (y - y_c)/I + M_Ed,II (y - y_o)/I_o, the same stress the
        // scan's staged line gives at that level.
        var sigma_c = Step("σ_c", mean + unitMoment * (y_e - y_c_e) / I + M_EdII * (y_e - y_o) / I_o,
                "Concrete stress at the level, the unit and the composite section summed", Megapascals)
            with { EurocodeRef = "EC2 10.9.3(8)" };
        // tau_Rd = sqrt(f_ctd² + sigma_c f_ctd), floored at zero and reduced for hollow-core depth
        // before the subtraction below.
        var tau_Rd = Step("τ_Rd",
                En1168DepthReduction.Reduce(Sqrt(Max(f_ctd * f_ctd + sigma_c * f_ctd, (Expr)0.0)),
                    options.HollowCoreDepth),
                "Shear strength at the level", Megapascals)
            with { EurocodeRef = "EC2 Eq. 6.4" };
        var tau_EdI = Step("τ_Ed,I", V_EdI * S / (b * I), "Shear stress on the unit alone at the level",
                KilonewtonPerSquareMm_to_MPa)
            with { EurocodeRef = StagedClause };
        // The composite section carries I_o b / S_o times the strength left over, e.g. tau_Rd =
        // 1.9 MPa less tau_Ed,I = 0.4 MPa leaves 1.5 MPa. A negative remainder reduces V_Rd,II.
        var V_RdII = Step("V_Rd,II", I_o * b / S_o * (tau_Rd - tau_EdI),
                "Further shear the composite section carries", units.Force)
            with { EurocodeRef = StagedClause };

        // The total V_Ed,I + V_Rd,II is floored at zero.
        return Step("V_Rd,c", Max(V_EdI + V_RdII, (Expr)0.0), "Concrete shear resistance (uncracked, staged)",
                units.ForceKn)
            with
            {
                EurocodeRef = StagedClause,
                Annotation = regimeReason,
                Explanation = "Staged: the unit alone carries the loads placed before the topping hardens, the composite section the rest, and the two stresses are summed at each level of the unit's web (EN 1168 Annex F.2.2, EN 1992-1-1 §10.9.3(8))."
            };
    }

    private static Expr WebWidthAtLevel(SectionShearGeometry geom, Expr sharedWebWidth, UncrackedShearLevel level,
        LevelDucts? ducts, string axis, Length y)
    {
        // Within 1e-6 mm of the section's width and duct sum, the shared node is returned, so the
        // report shows one b_w.
        if (Math.Abs(level.GrossWidthMm - geom.b_w.Millimeters) < 1e-6 &&
            Math.Abs(level.SumDuctDiameterMm - geom.SumDuctDiameter.Millimeters) < 1e-6)
            return sharedWebWidth;

        var b_w = Expr.Var("b_w", Length.FromMillimeters(level.GrossWidthMm), LengthUnit.Millimeter) with
        {
            Label = "web width at the level",
            Explanation = UncrackedShearLevelCopy.WidthAtLevel(axis, y)
        };
        // Without ducts at this level, or without a reduction factor, the gross width at the level
        // stands.
        if (ducts is null || level.SumDuctDiameterMm <= 0 ||
            DuctWebReduction.EffectiveK(ducts.Config, Length.FromMillimeters(level.GrossWidthMm)) is not { } reductionK)
            return b_w;

        var sumPhi = new Var("\\Sigma\\phi", level.SumDuctDiameterMm, "mm") { Label = "sum of duct diameters" };
        return Step("b_w,nom", Max(b_w - new Const(reductionK, null) * sumPhi, (Expr)0.0),
                "Reduced web at the level allowing for ducts", Millimeters)
            with { EurocodeRef = "EC2 6.2.3(6)" };
    }

    private static Expr StressAtLevel(ConcreteSection section, ShearCalculationOptions options, ShearAxis shearAxis,
        Expr alpha_l, Expr mean, double M_P, Var I, Length y, Length y_c)
    {
        // Stays null when there is neither a visible prestress eccentricity nor a visible applied
        // moment, and then the mean alone is returned.
        Expr? moment = null;
        if (section is PrestressedSection prestressed && prestressed.PrestressForce.Newtons != 0 &&
            !LengthPrecision.ShowsAsZero(Length.FromMillimeters(M_P / prestressed.PrestressForce.Newtons)))
        {
            var M_Pe = Expr.Var(PrestressMomentSymbol, Torque.FromNewtonMillimeters(M_P), TorqueUnit.NewtonMillimeter) with
            {
                Label = "prestress moment",
                Explanation = UncrackedShearLevelCopy.PrestressMoment(shearAxis)
            };
            moment = alpha_l * M_Pe;
        }

        // An applied moment that displays as zero at the forces page's precision is left out.
        if (options.AppliedMoments?.Along(shearAxis) is { } applied &&
            !ForcesPagePrecision.ShowsAsZero(applied.KilonewtonMeters))
        {
            var M_Ed = Expr.Var("M_Ed", applied, TorqueUnit.NewtonMillimeter) with { Label = "design bending moment" };
            moment = moment is null ? M_Ed : moment + M_Ed;
        }

        if (moment is null)
            return mean;

        var axis = options.AxisLetters.Level(shearAxis);
        var y_e = Expr.Var(SymbolDef.Simple(axis, null), y, LengthUnit.Millimeter) with { Label = "level of the check" };
        var y_c_e = Expr.Var(SymbolDef.Simple(axis, "c"), y_c, LengthUnit.Millimeter) with
        {
            Label = "level of the centroid",
            Explanation = "Centroidal axis of the gross concrete section."
        };
        // The lever is measured from the gross-section centroid, which is positive above it.
        var lever = y_e - y_c_e;
        return Step("σ_c", mean + moment * lever / I, "Concrete stress at the level", Megapascals)
            with { EurocodeRef = "EC2 6.2.2(2)" };
    }

    private NamedExpr CalculateV_Rdmax(SectionShearGeometry geom, Expr b_w, Expr alpha_cw, Pressure f_ck,
        Var f_cd_e, Expr cot_theta, PerMetreUnits units)
    {
        // nu comes from the shared formula on f_ck in MPa, not from the 6.6N step used by the
        // upper limit.
        var nuValue = EC2Formulas.v(f_ck.Megapascals);
        var z = geom.Partition.ZNode;
        var nu = Expr.Var("ν", nuValue, null) with { Label = "strength reduction factor" };
        var numerator = alpha_cw * b_w * z * nu * f_cd_e;
        // cot theta + tan theta. For example, cot theta = 2.5 gives 2.9, so V_Rd,max = alpha_cw
        // b_w z nu f_cd / 2.9.
        var denominator = cot_theta + (Expr)1.0 / cot_theta;
        return Step("V_Rd,max", numerator / denominator, "Web-crushing limit", units.Force)
            with { EurocodeRef = "EC2 Eq. 6.9" };
    }

    /// <summary>
    /// Shared by StressAtLevel and StagedV_Rdc, so both show the prestress moment under one symbol.
    /// </summary>
    internal static readonly SymbolDef PrestressMomentSymbol = SymbolDef.Natural("M_P");

    /// <summary>
    /// The terms of the capacity, each computed once - `V_Rd,c`, `V_Rd,max`, the upper limit, `cot theta`, the cracked/uncracked regime and the axial stress nodes.
    /// </summary>
    private readonly record struct ShearConcreteTerms(
        CalcValue<Force>? V_Rdc,
        NamedExpr V_RdcOnTheConcreteOnlyRow,
        CalcValue<Force> V_Rdmax,
        CalcValue<Force>? UpperLimit,
        Expr CotTheta,
        CrackedUncrackedRegime Regime,
        PerMetreUnits Units,
        PretensionedTransferPosition? AlphaLPosition,
        Expr B_w,
        SectionAxialStress.Nodes AxialStress,
        Var D);

    /// <summary>
    /// The regime terms of <see cref="ConcreteTerms"/>, along with the level scan of an uncracked verification - `null` where no levels are scanned.
    /// </summary>
    private readonly record struct ShearRegimeTerms(
        Pressure F_ck,
        Pressure F_cd,
        Pressure Sigma_cp,
        CrackedUncrackedRegime Regime,
        Var F_cd_e,
        SectionAxialStress.Nodes Axial,
        CalcValue<Pressure> F_ctd,
        LevelScanBand? Scan);

    /// <summary>
    /// The stress state scanned over the web levels of an uncracked section, with the unit alone's shear and moment beside the composite section's where a staged analysis sums them.
    /// </summary>
    private sealed record LevelScanBand(ShearLevelProfile Levels, LevelStressLine Stress, AcrossStressGradient? Across, double M_P, double LowerMm, double UpperMm, LevelDucts? Ducts,
        StagedShear? Staged = null, LevelStaging? Staging = null);

    /// <summary>
    /// A negligible margin: the axial force, in newtons, treated as none.
    /// </summary>
    private const double WholeHeightCrackMargin = 1e-9;

    /// <summary>
    /// Per-thread, single-entry cache read and written only by FctdOf.
    /// </summary>
    [ThreadStatic] private static HeldFctd? _lastFctd;

    /// <summary>
    /// One `f_ctd` held per thread, keyed on the bits of `f_ctk`, `gamma_c` and `alpha_ct`.
    /// </summary>
    private sealed record HeldFctd(long F_ctk_MPa, long Gamma_c, long Alpha_ct, CalcValue<Pressure> F_ctd);

    /// <summary>One $\alpha_l$ held per thread, keyed on its position's layers and distance from the member end.</summary>
    [ThreadStatic] private static HeldAlphaL? _lastAlphaL;

    /// <summary>
    /// Keeps the position instance so a repeat call can first test for the same reference.
    /// </summary>
    private sealed record HeldAlphaL(PretensionedTransferPosition Position, Expr AlphaL);

    /// <summary>
    /// The EN 1168 clause cited by each step of the staged resistance.
    /// </summary>
    private const string StagedClause = "EN 1168 F.2.2";
}

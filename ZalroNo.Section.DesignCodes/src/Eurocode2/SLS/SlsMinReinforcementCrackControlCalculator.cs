/*
 * Builds Eurocode 2 serviceability checks of minimum reinforcement for crack control as expression
 * trees, so each result carries its own derivation as well as its numbers. The public builders
 * cover tension ties, bending with axial force (whole zone or part by part), prestressed zones
 * that credit bonded tendons, zones spread over a slab and its topping, deep-beam skin
 * reinforcement, and restraint under imposed deformation. Most builders form a demand from k_c, k,
 * f_ct,eff and A_ct and divide it by a steel stress: either f_yk, or the lesser of f_yk and a
 * stress solved from the allowable crack width. They then hand the A_s,min step to MakeResult. The
 * prestressed builders route through PrestressedResult instead, which compares forces rather than
 * areas. The nested records carry the inputs, and the closed record hierarchies are picked apart
 * by pattern matching.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2.Parameters;
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// Holds no fields, only constants, so the builders share no state and can be called in any order
/// and from any thread.
/// </summary>
public static class SlsMinReinforcementCrackControlCalculator
{
    /// <summary>
    /// Turns each of the three AllowableCrackWidth cases into the w_max leaf that the σ_s solvers
    /// divide by. A stated width and a table-unit width both become a fresh millimetre leaf
    /// labelled the same way. The middle case keeps whatever expression the value itself produces.
    /// </summary>
    private static Expr MinReinforcementWMax(AllowableCrackWidth wMax)
    {
        return wMax.Match<Expr>(
            stated => Expr.Var("w_max", stated.Width.Millimeters, "mm") with { Label = "allowable crack width" },
            _ => wMax.ToExpr(),
            unit => Expr.Var("w_max", unit.TableWidth.Millimeters, "mm") with { Label = "allowable crack width" });
    }

    /// <summary>
    /// Eq. 7.1 for a tension tie: k_c at its pure-tension value and k taken as an already-resolved
    /// number. Taking k_c = 1.0, k = 1.0, f_ct,eff = 2.9 MPa, A_ct = 200000 mm² and σ_s = 500 MPa
    /// gives A_s,min = 2.9·200000/500 = 1160 mm².
    /// </summary>
    public static SlsMinReinforcementCrackControlResult BuildPureTension(
        IEurocode2NationalAnnex na,
        double Act_mm2,
        double k,
        double fctEff_MPa,
        double fyk_MPa,
        SigmaSAllowedInputs? inversion,
        double asProvided_mm2,
        PerMetreUnits units)
    {
        // isPureTension = true makes a SteelOnTensionFace input select the uniform-tension crack
        // spacing. With a null inversion the flag has no effect, and σ_s is the bare f_yk leaf.
        var sigmaS = BuildSigmaS(na, fyk_MPa, inversion, isPureTension: true);
        var kc = Expr.Var("k_c", EC2CrackWidthCalculator.kc_tension()) with { Label = "stress distribution coefficient" };

        // The size `k` is carried as its own leaf, so the check shows `k` and its relation rather than
        // asserting only the product. Its `Annotation` carries the resolution in force.
        var sizeK = Expr.Var("k", k) with
        {
            Label = "size factor",
            Annotation = CrackControlSizeFactor.ResolutionNote(na)
        };
        var fct = Expr.Var("f_ct,eff", fctEff_MPa, "MPa") with { Label = "effective tensile strength" };
        // No gross area is passed here, so the tension-tie zone is flagged outright as the whole
        // section in tension rather than compared with A_c.
        var act = TensileZoneLeaf(Act_mm2, units.AreaLabel, true);

        // The divisor is either the f_yk leaf or the σ_s step holding the lesser of f_yk and the
        // crack-width-limited stress, so A_s,min grows as the allowed stress falls.
        var asMinStep = Expr.Step(
                "A_s,min",
                kc * sizeK * fct * act / sigmaS,
                "Minimum for crack control (tension tie)",
                units.Area)
            with { EurocodeRef = "EC2 7.3.2(2) Eq. 7.1" };

        // MakeResult compares areas, A_s,min against A_s,prov, through RatioCheck.
        return MakeResult(asMinStep, asProvided_mm2, units);
    }

    /// <summary>
    /// Bending with axial force: k_c comes from Eq. 7.2 on the mean axial stress N/A_c and the
    /// depth h. A_c also decides whether A_ct is labelled as the full section.
    /// </summary>
    public static SlsMinReinforcementCrackControlResult BuildBending(
        IEurocode2NationalAnnex na,
        double Act_mm2,
        double Ac_mm2,
        double k,
        double fctEff_MPa,
        double fyk_MPa,
        double h_mm,
        double N_tension_N,
        SigmaSAllowedInputs? inversion,
        double asProvided_mm2,
        PerMetreUnits units)
    {
        // isPureTension = false selects the crack spacing for a section in bending when the
        // allowed stress is solved over the bar layout.
        var sigmaS = BuildSigmaS(na, fyk_MPa, inversion, isPureTension: false);
        // The mean axial stress is passed as a delegate so that UndividedDemand builds it only
        // when it forms k_c. The plain k is wrapped by the double overload of SizeFactor, keeping
        // the national annex resolution note.
        var demand = UndividedDemand(
            na, Act_mm2, Ac_mm2, SizeFactor(na, k), fctEff_MPa, h_mm,
            () => CrackControlKcExpressions.MeanAxialStress(Ac_mm2, N_tension_N, units.AreaLabel),
            units);
        // demand.Coefficient already holds k_c·k, so the step reads (k_c k) f_ct,eff A_ct / σ_s.
        var asMinStep = Expr.Step(
                "A_s,min",
                demand.Coefficient * demand.Fct * demand.Act / sigmaS,
                "Minimum for crack control (bending combined with axial forces)",
                units.Area)
            with { EurocodeRef = "EC2 7.3.2(2) Eq. 7.1" };

        return MakeResult(asMinStep, asProvided_mm2, units);
    }

    /// <summary>
    /// Same as BuildBending, but the tensile zone is split into parts: flanges take Eq. 7.3 and
    /// webs take Eq. 7.2. PartsDemand throws on an empty parts list.
    /// </summary>
    public static SlsMinReinforcementCrackControlResult BuildBendingParts(
        IEurocode2NationalAnnex na,
        IReadOnlyList<CrackControlPart> parts,
        double Ac_mm2,
        double fctEff_MPa,
        double fyk_MPa,
        double N_tension_N,
        SigmaSAllowedInputs? inversion,
        double asProvided_mm2,
        PerMetreUnits units)
    {
        var sigmaS = BuildSigmaS(na, fyk_MPa, inversion, isPureTension: false);
        // Here the delegate is called once per web part, so each web builds its own σ_c step. No
        // size-factor delegate is passed, so each part's k is resolved numerically on its own
        // governing dimension.
        var demand = PartsDemand(na, parts, fctEff_MPa, Eq72And73(
            () => CrackControlKcExpressions.MeanAxialStress(Ac_mm2, N_tension_N, units.AreaLabel)), units);
        var asMinStep = Expr.Step(
                "A_s,min",
                demand.Coefficient * demand.Fct * demand.Act / sigmaS,
                "Minimum for crack control (bending combined with axial forces)",
                units.Area)
            with { EurocodeRef = "EC2 7.3.2(2) Eq. 7.1" };

        // MakeResult has no notion of parts, so the part with the largest k_c·k·A_ct is added to
        // the record afterwards.
        return MakeResult(asMinStep, asProvided_mm2, units) with { GoverningPart = demand.GoverningPart };
    }

    // The tensile zone is checked as one body: one concrete's `k_c`, size factor and
    // effective strength over one tensile zone. The zone may straddle a bulb and its
    // web, but not the slab and a topping, which crack at their own stresses.
    public static SlsMinReinforcementCrackControlResult BuildPrestressedBending(
        IEurocode2NationalAnnex na,
        double Act_mm2,
        double Ac_mm2,
        SizeFactorDepth kDepth,
        double fctEff_MPa,
        double fyk_MPa,
        double h_mm,
        double N_kN,
        LowerCharacteristicPrestress prestress,
        TendonsAtCracking? tendons,
        BarsInTheZone? bars,
        PerMetreUnits units,
        TensileZoneSide? zone = default)
    {
        // σ_c is built once and returned by the closure, so the k_c derivation refers to this one
        // step.
        var sigmaC = MeanAxialStressUnderPrestress(na, Ac_mm2, N_kN, prestress, units.AreaLabel);

        // For a whole section, SizeFactorOnItsDimension shows k derived from h. For a slab under
        // its topping, it gives the resolved value annotated with the slab depth.
        var demand = UndividedDemand(na, Act_mm2, Ac_mm2, SizeFactorOnItsDimension(na, kDepth), fctEff_MPa, h_mm, () => sigmaC, units, zone);

        // r_inf depends only on whether the tendons are post-tensioned and bonded. The instant of
        // P_m is passed on so the tendon stresses are read at the same moment as the prestress.
        // FirstCracking supplies the wording for first-cracking actions.
        return PrestressedResult(demand, fyk_MPa, tendons, bars, CharacteristicPrestress.RInf(na, prestress.PostTensionedBonded), prestress.Pm.Instant, PrestressedCrackingActions.FirstCracking, units, zone);
    }

    // 7.3.2(3) under the case's own reading, with `k_c` at its pure-tension value.
    public static SlsMinReinforcementCrackControlResult BuildPrestressedFaceUnderTheCase(
        IEurocode2NationalAnnex na,
        CrackingReading.UnderTheCase reading,
        double Act_mm2,
        double Ac_mm2,
        SizeFactorDepth kDepth,
        double fctEff_MPa,
        double fyk_MPa,
        LowerCharacteristicPrestress prestress,
        TendonsAtCracking? tendons,
        BarsInTheZone? bars,
        PerMetreUnits units,
        TensileZoneSide? zone = default)
    {
        // A_ct counts as the whole section when it matches A_c within 1e-9 relative. The Math.Max
        // floor of 1.0 keeps a tolerance of at least 1e-9 mm² when A_c is tiny or zero.
        var act = TensileZoneLeaf(Act_mm2, units.AreaLabel, Math.Abs(Act_mm2 - Ac_mm2) <= 1e-9 * Math.Max(1.0, Ac_mm2), zone);
        var fct = Expr.Var("f_ct,eff", fctEff_MPa, "MPa") with { Label = "effective tensile strength" };
        // Under the case, Eq. 7.2 is not used. The reading changes only the annotation, never the
        // value of k_c.
        var kc = KcUnderTheCase(SymbolDef.Natural("k_c"), reading);
        var sizeK = SizeFactorOnItsDimension(na, kDepth);
        // A single body has no governing part, so GoverningPart is null. Reading lists k_c, k and
        // A_ct, which PrestressedResult shows after the force steps.
        var demand = new CrackingDemand(kc * sizeK, fct, act, null)
            with
            {
                Reading = [kc, sizeK, act]
            };

        return PrestressedResult(
            demand,
            fyk_MPa,
            tendons,
            bars,
            CharacteristicPrestress.RInf(na, prestress.PostTensionedBonded),
            prestress.Pm.Instant,
            PrestressedCrackingActions.TheCaseItself,
            units,
            zone);
    }

    /// <summary>
    /// The parts form of BuildPrestressedFaceUnderTheCase. Each part gets the pure-tension k_c
    /// under its own suffixed symbol, and its k is derived on its own dimension. The k_c delegate
    /// ignores the part, its A_ct and f_ct,eff, so every part has the same k_c value, and the
    /// weighted coefficient is that k_c times the A_ct-weighted mean of the parts' k values.
    /// </summary>
    public static SlsMinReinforcementCrackControlResult BuildPrestressedPartsUnderTheCase(
        IEurocode2NationalAnnex na,
        CrackingReading.UnderTheCase reading,
        IReadOnlyList<CrackControlPart> parts,
        double fctEff_MPa,
        double fyk_MPa,
        LowerCharacteristicPrestress prestress,
        TendonsAtCracking? tendons,
        BarsInTheZone? bars,
        PerMetreUnits units,
        TensileZoneSide? zone = default)
    {
        // Passing PartSizeFactorOnItsDimension means the resolved fallback inside PartsDemand is
        // not reached here.
        var demand = PartsDemand(na, parts, fctEff_MPa,
            (_, label, _, _) => KcUnderTheCase(CrackControlKcExpressions.Suffixed("k_c", label), reading),
            units, PartSizeFactorOnItsDimension(na), zone);
        return PrestressedResult(demand, fyk_MPa, tendons, bars,
            CharacteristicPrestress.RInf(na, prestress.PostTensionedBonded),
            prestress.Pm.Instant,
            PrestressedCrackingActions.TheCaseItself,
            units,
            zone) with
        { GoverningPart = demand.GoverningPart };
    }

    // With no state just before the first crack under the case, `k_c` takes its pure-tension value.
    private static Var KcUnderTheCase(SymbolDef symbol, CrackingReading.UnderTheCase reading)
    {
        // The reading switch covers both sealed subtypes of UnderTheCase. Its private constructor
        // admits no others, so the switch cannot fall through. The value of k_c is the same in
        // both arms; only the annotation differs.
        return Expr.Var(symbol, EC2CrackWidthCalculator.kc_tension()) with
        {
            Label = "stress distribution coefficient",
            Annotation = reading switch
            {
                CrackingReading.UnderTheCase.ThePrestressCracksTheFace => "The prestress alone takes this face past $f_{ct,eff}$, so no state just before the first crack exists; $k_c$ takes the pure-tension value of EC2 7.3.2(2).",
                CrackingReading.UnderTheCase.NoFirstCrackingState => "No state just before the first crack exists under this case; $k_c$ takes the pure-tension value of EC2 7.3.2(2)."
            }
        };
    }

    /// <summary>
    /// Bundles the wording that changes between first-cracking actions and the case's own actions.
    /// PrestressedResult reads the first two texts, depending on whether the tendons' 150 mm reach
    /// covers the zone. TendonForce reads the other three.
    /// </summary>
    private sealed record PrestressedCrackingActions(
        string TendonForceCoveringTheZone,
        string TendonForceOverTheReach,
        string ReadUnder,
        string CrackedUnder,
        string StressChange)
    {
        /// <summary>
        /// Chosen by the first-cracking builders and by the slab-and-topping builder when the
        /// reading is AtFirstCracking.
        /// </summary>
        public static readonly PrestressedCrackingActions FirstCracking = new(
            TendonForceCoveringTheZone: "Force the bonded tendons take up to first cracking; the whole tensile zone lies within 150 mm of their centres",
            TendonForceOverTheReach: "Force the bonded tendons take up to first cracking, over the tensile zone within 150 mm of their centres",
            ReadUnder: "the prestress the first-cracking actions carry",
            CrackedUnder: "the first-cracking actions",
            StressChange: "Tendon stress change from zero concrete strain to the crack at first cracking");

        /// <summary>
        /// Chosen by the under-the-case builders, and by the slab-and-topping builder for any
        /// UnderTheCase reading.
        /// </summary>
        public static readonly PrestressedCrackingActions TheCaseItself = new(
            TendonForceCoveringTheZone: "Force the bonded tendons take under the case; the whole tensile zone lies within 150 mm of their centres",
            TendonForceOverTheReach: "Force the bonded tendons take under the case, over the tensile zone within 150 mm of their centres",
            ReadUnder: "the prestress the case carries",
            CrackedUnder: "the case's own actions",
            StressChange: "Tendon stress change from zero concrete strain to the crack under the case"
        );
    }

    // The tensile zone spread over a slab and its topping, each concrete at its own `f_ct,eff`;
    // `k_c` is read at first cracking or under the case, as `reading` says.
    public static SlsMinReinforcementCrackControlResult BuildPrestressedBendingOverSlabAndTopping(
        IEurocode2NationalAnnex na,
        CrackingReading reading,
        ConcreteInTension slab,
        ConcreteInTension topping,
        double Ac_mm2,
        SizeFactorDepth kDepth,
        double fyk_MPa,
        double h_mm,
        double N_kN,
        LowerCharacteristicPrestress prestress,
        TendonsAtCracking? tendons,
        BarsInTheZone? bars,
        PerMetreUnits units)
    {
        // The same demand is built by BuildBarsOverSlabAndTopping, so the tendon route and the
        // bars-only route share one k_c, k, f_ct,eff and A_ct.
        var demand = OverSlabAndToppingDemand(na, reading, slab, topping, Ac_mm2, kDepth, h_mm, N_kN, prestress, units);

        // zone is null, so no tilted-zone annotation is attached and GoverningPart stays unset.
        return PrestressedResult(demand, fyk_MPa, tendons, bars, CharacteristicPrestress.RInf(na, prestress.PostTensionedBonded), prestress.Pm.Instant, reading is CrackingReading.AtFirstCracking ? PrestressedCrackingActions.FirstCracking : PrestressedCrackingActions.TheCaseItself, units, null);
    }

    // The same zone over a slab and its topping, met by bars alone at $\sigma_s = f_{yk}$.
    public static SlsMinReinforcementCrackControlResult BuildBarsOverSlabAndTopping(
        IEurocode2NationalAnnex na,
        CrackingReading reading,
        ConcreteInTension slab,
        ConcreteInTension topping,
        double Ac_mm2,
        SizeFactorDepth kDepth,
        double fyk_MPa,
        double h_mm,
        double N_kN,
        LowerCharacteristicPrestress prestress,
        double asProvided_mm2,
        PerMetreUnits units)
    {
        // prestress is used here only to form σ_c for Eq. 7.2 when the reading is AtFirstCracking.
        // No tendon force is credited.
        var demand = OverSlabAndToppingDemand(na, reading, slab, topping, Ac_mm2, kDepth, h_mm, N_kN, prestress, units);
        // A null inversion makes BuildSigmaS return the bare f_yk leaf, which the explanation
        // states.
        var asMinStep = Expr.Step(
                "A_s,min",
                demand.Coefficient * demand.Fct * demand.Act / BuildSigmaS(na, fyk_MPa, null, isPureTension: false),
                "Minimum for crack control (bending combined with axial forces)",
                units.Area)
            with
        {
            EurocodeRef = "EC2 7.3.2(2) Eq. 7.1",
            Explanation = "$\\sigma_s = f_{yk}$, not reduced for crack width."
        };

        return MakeResult(asMinStep, asProvided_mm2, units);
    }

    /// <summary>
    /// Builds the one demand for a zone spread over a slab and its topping. The concrete in tension
    /// decides which A_ct and f_ct,eff are used, and the reading decides how k_c is found. k is
    /// resolved numerically from kDepth.
    /// </summary>
    private static CrackingDemand OverSlabAndToppingDemand(
        IEurocode2NationalAnnex na,
        CrackingReading reading,
        ConcreteInTension slab,
        ConcreteInTension topping,
        double Ac_mm2,
        SizeFactorDepth kDepth,
        double h_mm,
        double N_kN,
        LowerCharacteristicPrestress prestress,
        PerMetreUnits units)
    {
        var actSlab = Expr.Var("A_ct,s", slab.Act_mm2, units.AreaLabel) with { Label = "tensile zone in the slab", Explanation = "The slab's concrete on the tension side of its zero-stress line; voids deducted." };
        var actTopping = Expr.Var("A_ct,t", topping.Act_mm2, units.AreaLabel) with { Label = "tensile zone in the topping", Explanation = "The topping's concrete on the tension side of its zero-stress line." };
        var fctSlab = Expr.Var("f_ct,eff,s", slab.FctEff_MPa, "MPa") with { Label = "slab's effective tensile strength" };
        var fctTopping = Expr.Var("f_ct,eff,t", topping.FctEff_MPa, "MPa") with { Label = "topping's effective tensile strength" };
        // Both concretes in tension give the summed area and the weighted strength. Only the slab
        // gives the slab's own leaves. Every other case falls to the topping, including a zone
        // with no area in either; there the topping leaves carry zero area, and the demand is
        // zero.
        var (actTotal, fct) = (slab.Act_mm2 > 0d, topping.Act_mm2 > 0d) switch
        {
            (true, true) => OverBothConcretes(actSlab, fctSlab, actTopping, fctTopping, units),
            (true, false) => (actSlab, fctSlab),
            _ => (actTopping, fctTopping)
        };

        // At first cracking, Eq. 7.2 takes σ_c under the lower characteristic prestress and the
        // zone's own f_ct,eff, which may be the weighted step. Under the case, k_c takes the
        // pure-tension value. The switch covers the two direct subtypes of CrackingReading.
        Expr kc = reading switch
        {
            CrackingReading.AtFirstCracking => CrackControlKcExpressions.Eq72Kc(MeanAxialStressUnderPrestress(na, Ac_mm2, N_kN, prestress, units.AreaLabel), h_mm, fct, SymbolDef.Natural("k_c")),
            CrackingReading.UnderTheCase underTheCase => KcUnderTheCase(SymbolDef.Natural("k_c"), underTheCase)
        };

        // This is the Var overload keyed on SizeFactorDepth: for a slab under its topping, k is
        // resolved at the slab depth, and the annotation says so ahead of the national annex note.
        var size = SizeFactor(na, kDepth);
        // No parts here, so GoverningPart is null.
        return new CrackingDemand(kc * size, fct, actTotal, null)
            with
            {
                Reading = [kc, size, actTotal]
            };
    }

    // The one tensile zone the two concretes together form, each concrete at its own `f_ct,eff`.
    private static (Expr Act, Expr Fct) OverBothConcretes(
        Var actSlab, Var fctSlab, Var actTopping, Var fctTopping, PerMetreUnits units)
    {
        // A_ct is the plain sum of the two areas. For example, 120000 mm² of slab at 2.6 MPa and
        // 60000 mm² of topping at 2.9 MPa give A_ct = 180000 mm² and f_ct,eff = (312000 +
        // 174000)/180000 = 2.7 MPa. The product f_ct,eff·A_ct then equals the sum of each
        // concrete's own cracking force.
        var actTotal = Expr.Step(
            "A_ct",
            actSlab + actTopping,
            "Concrete in the tensile zone, slab and topping",
            units.Area)
            with
        {
            EurocodeRef = "EC2 7.3.2(2)"
        };

        // f_ct,eff A_ct = f_ctS A_ctS + f_ctT A_ctT.
        var fcteff = Expr.Step(
            "f_ct,eff",
            (fctSlab * actSlab + fctTopping * actTopping) / actTotal,
            "Tensile strength over the tensile zone, each concrete at its own",
            UnitConversion.Megapascals)
            with
        {
            EurocodeRef = "EC2 7.3.2(2)",
            Explanation = "The zone spans two concretes, so $f_{ct,eff} A_{ct}$ sums each one's own strength over its own area."
        };

        // Both values are returned as steps, so the derivation shows the sum and the weighting
        // rather than bare numbers.
        return (actTotal, fcteff);
    }

    /// <summary>
    /// Wraps a k that the caller has already resolved, adding the national annex note on how it was
    /// resolved.
    /// </summary>
    private static Var SizeFactor(IEurocode2NationalAnnex na, double k)
    {
        return Expr.Var("k", k) with { Label = "size factor", Annotation = CrackControlSizeFactor.ResolutionNote(na) };
    }

    /// <summary>
    /// For a whole section, k is shown derived on h. For a slab under its topping, the resolved
    /// leaf is used with the slab-depth note. Both subtypes of the closed record are matched.
    /// </summary>
    private static Expr SizeFactorOnItsDimension(IEurocode2NationalAnnex na, SizeFactorDepth depth)
    {
        return depth switch
        {
            SizeFactorDepth.OfTheSection section => CrackControlSizeFactor.OnTheDimension(na, SymbolDef.Natural("k"), SymbolDef.Natural("h"), section.H_mm, "section depth"),
            SizeFactorDepth.OfTheSlabUnderItsTopping => SizeFactor(na, depth)
        };
    }

    // The per-part twin of `SizeFactorOnItsDimension`, on each part's own governing dimension.
    private static Func<CrackControlPart, string, Expr> PartSizeFactorOnItsDimension(IEurocode2NationalAnnex na)
    {
        // Flange parts take their size factor on b, all others on h, each suffixed with the part's
        // label. The dimension is the part's governing dimension in millimetres.
        return (part, label) => CrackControlSizeFactor.OnTheDimension(
            na,
            CrackControlKcExpressions.Suffixed("k", label),
            CrackControlKcExpressions.Suffixed(part.Form is CrackControlKcForm.Flange ? "b" : "h", label),
            part.GoverningDimension.Millimeters,
            MinReinforcementCrackControlCopy.PartDimension(part.Form));
    }

    /// <summary>
    /// Resolves k numerically from the depth in either case. For a slab under its topping, the
    /// slab-depth text leads, and the resolution note is appended only when the national annex
    /// gives one.
    /// </summary>
    private static Var SizeFactor(IEurocode2NationalAnnex na, SizeFactorDepth depth)
    {
        return depth switch
        {
            SizeFactorDepth.OfTheSection ofSection => SizeFactor(na, CrackControlSizeFactor.Resolve(na, ofSection.H_mm)),
            SizeFactorDepth.OfTheSlabUnderItsTopping ofSlab => Expr.Var("k", CrackControlSizeFactor.Resolve(na, ofSlab.H_mm)) with
            {
                Label = "size factor",
                Annotation = CrackControlSizeFactor.ResolutionNote(na) is { } resolutionNote ? ToppingCopy.SizeFactorAtTheSlabDepth(ofSlab.H_mm) + " " + resolutionNote : ToppingCopy.SizeFactorAtTheSlabDepth(ofSlab.H_mm)
            }
        };
    }

    // The parts variant of `BuildPrestressedBending`: the tensile zone taken part by part, Eq. 7.2 or 7.3 over each;
    // `A_ct` their sum, the overall coefficient their `A_ct`-weighted mean.
    public static SlsMinReinforcementCrackControlResult BuildPrestressedBendingParts(
        IEurocode2NationalAnnex na, IReadOnlyList<CrackControlPart> parts, double Ac_mm2, double fctEff_MPa,
        double fyk_MPa, double N_kN, LowerCharacteristicPrestress prestress, TendonsAtCracking? tendons,
        BarsInTheZone? bars, PerMetreUnits units, TensileZoneSide? zone = default)
    {
        // σ_c is built once and shared by every web part through the closure, unlike
        // BuildBendingParts, where each call builds a new step.
        var sigmaC = MeanAxialStressUnderPrestress(na, Ac_mm2, N_kN, prestress, units.AreaLabel);

        // Flanges take Eq. 7.3 and webs Eq. 7.2 on the shared σ_c. Each part's k is derived on its
        // own dimension.
        var demand = PartsDemand(na, parts, fctEff_MPa, Eq72And73(() => sigmaC), units, PartSizeFactorOnItsDimension(na), zone);

        return PrestressedResult(demand, fyk_MPa, tendons, bars,
            CharacteristicPrestress.RInf(na, prestress.PostTensionedBonded),
            prestress.Pm.Instant, PrestressedCrackingActions.FirstCracking, units, zone)
        with
        {
            // The force comparison in PrestressedResult knows nothing of parts, so the governing
            // part is added afterwards.
            GoverningPart = demand.GoverningPart
        };
    }

    // EC2 Eq. 7.4: the mean axial stress under the prestress, N_Ed / A_c, with N_Ed the lower characteristic
    // prestress less the case's axial force, compression positive, over the gross cross-section.
    private static StepExpr MeanAxialStressUnderPrestress(IEurocode2NationalAnnex na, double Ac_mm2, double N_kN, LowerCharacteristicPrestress prestress, string areaLabel)
    {
        // The lower characteristic prestress, with r_inf chosen by the bonded post-tensioned flag,
        // enters as a compressive force.
        var pCompression = CharacteristicPrestress.Lower(na, prestress.PostTensionedBonded, prestress.Pm);
        var n = Expr.Var("N", N_kN, "kN") with { Label = "axial force", Explanation = "The case's axial force, tension positive." };
        // N is tension positive and the prestress compression positive, hence the subtraction. For
        // example, a prestress of 1200 kN with 200 kN of tension gives N_Ed = 1000 kN compression.
        var nEd = Expr.Step("N_Ed", pCompression - n, "Axial force with the prestress, compression positive", UnitConversion.Kilonewtons)
            with
        {
            EurocodeRef = "EC2 7.3.2(2)"
        };
        var ac = Expr.Var("A_c", Ac_mm2, areaLabel) with { Label = "concrete area" };
        // kN over mm² is converted to MPa: 1000 kN over A_c = 400000 mm² gives 0.0025 kN/mm², that
        // is σ_c = 2.5 MPa.
        return Expr.Step("σ_c", nEd / ac, "Mean axial stress over the gross section", UnitConversion.KilonewtonPerSquareMm_to_MPa) with
        {
            EurocodeRef = "EC2 Eq. 7.4"
        };
    }

    // Bars alone: `A_s,min` at σ_s = f_yk. With bonded tendons in the zone, the force they take (capped over the zone
    // within 150 mm of them) is deducted from the concrete's cracking force and the rest left to bars.
    private static SlsMinReinforcementCrackControlResult PrestressedResult(CrackingDemand demand, double fyk_MPa, TendonsAtCracking? tendons, BarsInTheZone? bars, Expr rInf, PrestressInstant instant, PrestressedCrackingActions actions, PerMetreUnits units, TensileZoneSide? zone)
    {
        // The concrete's cracking force in N: (k_c k)·f_ct,eff (MPa)·A_ct (mm²). For example,
        // 0.4·3.0·50000 = 60000 N.
        var fcr = demand.Coefficient * demand.Fct * demand.Act;
        var fyk = Expr.Var("f_yk", fyk_MPa, "MPa") with { Label = "characteristic yield strength" };
        // Bars without tendons skip the force comparison. A_s,min = F_ct / f_yk is checked by area
        // against the bars' own A_s. With neither tendons nor bars, the code goes on below with
        // F_p = 0 and A_s,prov = 0.
        if (!tendons.HasValue && bars is { } barsOnly)
        {
            return MakeResult(
                Expr.Step(
                        "A_s,min",
                        fcr / fyk,
                        "Minimum for crack control (bending combined with axial forces)",
                        units.Area)
                    with
                {
                    EurocodeRef = "EC2 7.3.2(2) Eq. 7.1",
                    Explanation = "$\\sigma_s = f_{yk}$, not reduced for crack width."
                },
                barsOnly.As_mm2,
                units);
        }

        // The same cracking force, shown as a step in kN so it can be the demand side of the force
        // ratio.
        var concreteForce = Expr.Step(
                "F_ct",
                fcr,
                "Tensile force in the concrete just before cracking",
                UnitConversion.Newtons_to_kN)
            with
        {
            EurocodeRef = "EC2 7.3.2(2) Eq. 7.1"
        };

        Expr fp, reduced;
        TendonReading? tendonCrack = null;
        if (tendons is { } t)
        {
            var actWithinReach = Expr.Var("A_ct,p", t.ActWithinReach_mm2, units.AreaLabel) with
            {
                Label = "tensile zone near the tendons",
                Explanation = "Tensile zone within 150 mm of a tendon's centre."
            };
            // The tendons cover the zone when their 150 mm reach is at least A_ct, with a 1e-9
            // relative allowance for rounding. A_ct is evaluated to a number here, so a weighted
            // or summed A_ct step works as well.
            var coversTheZone = t.ActWithinReach_mm2 >= demand.Act.Evaluate() * 0.999999999;
            tendonCrack = TendonForce(t, bars, rInf, instant, actions, units, zone);
            // When the reach falls short, the tendon credit is capped at the cracking force of the
            // concrete within reach. With k_c k = 0.4, f_ct,eff = 3.0 MPa and A_ct,p = 30000 mm²,
            // the cap is 36000 N, whatever force the tendons could take.
            var taken = coversTheZone
                ? tendonCrack.Force
                : Expr.Min(tendonCrack.Force, demand.Coefficient * demand.Fct * actWithinReach);
            fp = Expr.Step(
                    "F_p",
                    taken,
                    coversTheZone ? actions.TendonForceCoveringTheZone : actions.TendonForceOverTheReach,
                    UnitConversion.Newtons_to_kN)
                with
            {
                EurocodeRef = "EC2 7.3.2(3) Eq. 7.1"
            };
            // Bars carry what the tendons leave, never less than zero. With F_ct = 60000 N, 36000
            // N taken and f_yk = 500 MPa, A_s,min = 24000/500 = 48 mm². Tendons taking more than
            // F_ct give 0.
            reduced = Expr.Max(new Const(0d), fcr - taken) / fyk;
        }
        else
        {
            // With no tendons, F_p is a zero leaf, so the total is the bar force alone.
            fp = Expr.Var("F_p", 0.0, "kN") with { Label = "bonded tendon force", Annotation = "No bonded tendon lies in the tensile zone." };
            reduced = fcr / fyk;
        }

        // With no bars, A_s,prov is zero and annotated as such. It is still reported beside
        // A_s,min.
        var asProvided = AsProvided(bars?.As_mm2 ?? 0.0, units);
        var asMinStep = Expr.Step(
                "A_s,min",
                reduced,
                "Reinforcement the tendons leave to bars",
                units.Area)
            with
        {
            EurocodeRef = "EC2 7.3.2(3) Eq. 7.1",
            Explanation = !bars.HasValue ? "$\\sigma_s = f_{yk}$, with no bar to limit it by crack width." : "$\\sigma_s = f_{yk}$, not reduced for crack width."
        };
        // The bars' resisting force at yield, A_s,prov·f_yk. It exists only when bars are given.
        StepExpr? barForce = bars.HasValue
            ? Expr.Step(
                    "F_s",
                    asProvided * fyk,
                    "Force the bars in the tensile zone take at their yield strength",
                    UnitConversion.Newtons_to_kN)
                with
            {
                EurocodeRef = "EC2 7.3.2(3) Eq. 7.1"
            }
            : null;
        // The check compares the bar force plus the tendon force against F_ct, instead of
        // comparing areas as MakeResult does.
        Expr forceTotal = barForce is null ? fp : barForce + fp;

        // The result still reports both A_s,min and A_s,prov as areas, while the ratio is between
        // forces. Reading lists F_ct, then F_s if there are bars, then F_p, the demand's leaves
        // and the tendon steps. A default ImmutableArray cannot be enumerated, so a default demand
        // reading becomes empty before it is spread.
        return new SlsMinReinforcementCrackControlResult(
            asMinStep.AsCalcValue<Area>(),
            asProvided.AsCalcValue<Area>(),
            RatioCheck.For(concreteForce, forceTotal))
        {
            CreditsBondedTendons = true,
            Reading = [concreteForce, .. barForce is null ? Array.Empty<Expr>() : [barForce], fp, .. demand.Reading.IsDefault ? ImmutableArray<Expr>.Empty : demand.Reading, .. tendonCrack?.Reading ?? ImmutableArray<Expr>.Empty],
            PrestressAtTheSection = tendonCrack?.PrestressAtTheSection
        };
    }

    // Called only by `PrestressedResult` when bonded tendons lie in the zone; `actions` names the loading their stresses are read under.
    private static TendonReading TendonForce(TendonsAtCracking t, BarsInTheZone? bars, Expr rInf, PrestressInstant instant, PrestressedCrackingActions actions, PerMetreUnits units, TensileZoneSide? zone)
    {
        // ξ comes from the input. Only its explanation depends on the pre-tensioned flag.
        var xi = Expr.Var("ξ", t.Xi) with
        {
            Label = "tendon to bar bond ratio",
            Explanation = t.PreTensioned ? "EC2 Table 6.2, pre-tensioned strands." : "EC2 Table 6.2, bonded post-tensioned strands."
        };
        // With bars, ξ_1 = √(ξ·φ_s/φ_p), per Eq. 7.5. For example, ξ = 0.6, φ_s = 16 mm and φ_p =
        // 12.5 mm give √0.768 ≈ 0.876. Without bars, ξ_1 = √ξ.
        var xi1 = bars is { } barsOnly
            ? Expr.Step("ξ_1", Expr.Sqrt(xi * BarDiameter(barsOnly) / TendonDiameter(t)), "Bond strength ratio adjusted for the bar and tendon diameters", UnitConversion.Dimensionless) with { EurocodeRef = "EC2 Eq. 7.5" }
            : Expr.Step("ξ_1", Expr.Sqrt(xi), "Bond strength ratio, prestressing steel alone", UnitConversion.Dimensionless) with { EurocodeRef = "EC2 7.3.2(3)" };

        // σ_p,0 is r_inf times the tendon stress at zero concrete strain, read at the same
        // prestress instant as P_m, so both sides of Δσ_p refer to the same moment.
        var sigmaP0 = Expr.Step(
                "σ_p,0",
                rInf * t.AtZeroConcreteStrain.ReadAt(instant, null).AsExpr(),
                "Tendon stress at zero concrete strain at its level, where the stress variation starts",
                UnitConversion.Megapascals)
            with
        {
            // Exactly one of Annotation and Explanation is set: the annotation names the stage
            // when the instant carries one, and the explanation is used otherwise.
            EurocodeRef = "EC2 7.3.2(3)",
            Annotation = instant is PrestressInstant.AtStage { Stage: not null } atStage ? $"Read under $r_{{inf}} {instant.Force.ToLaTeX()}$ {atStage.When}, {actions.ReadUnder}." : null,
            Explanation = instant is not PrestressInstant.AtStage { Stage: not null } ? $"Read under $r_{{inf}} {instant.Force.ToLaTeX()}$, {actions.ReadUnder}." : null
        };
        var sigmaPCracking = Expr.Var("σ_p,cr", t.SigmaPCracking_MPa, "MPa") with
        {
            Label = "tendon stress in the crack",
            Explanation = $"The tendon's own stress in the section cracked under {actions.CrackedUnder}, under $r_{{inf}} {instant.Force.ToLaTeX()}$."
        };
        // Δσ_p runs from σ_p,0 to the stress in the crack, capped at the proof stress when the
        // input holds one. For example, 1250 MPa in the crack against σ_p,0 = 1000 MPa gives 250
        // MPa.
        var deltaSigma = Expr.Step(
                "Δσ_p",
                EndOfTheStressVariation(t, sigmaPCracking) - sigmaP0,
                actions.StressChange,
                UnitConversion.Megapascals)
            with
        {
            EurocodeRef = "EC2 7.3.2(3)"
        };

        // A_p' is shown as n_p·A_p,1 when the strand count and area agree, and as a single leaf
        // otherwise.
        var anchor = BondedTendonArea(t, bars, zone, units);
        // F = ξ_1·A_p'·Δσ_p in N. For example, 0.876·1000 mm²·250 MPa ≈ 219000 N. σ_p,0 is
        // returned separately and becomes the result's PrestressAtTheSection.
        return new TendonReading(xi1 * anchor * deltaSigma, [anchor, deltaSigma, xi1, sigmaP0], sigmaP0);
    }

    // A_p': the bonded tendons in the tensile zone, broken into strands where their count and area agree.
    private static Expr BondedTendonArea(TendonsAtCracking t, BarsInTheZone? bars, TensileZoneSide? zone, PerMetreUnits units)
    {
        var (strands, bonded, perStrand) = (t.StrandCount, t.ApEff_mm2, t.AreaPerStrand_mm2);
        // Bar sizes go into the annotation only when bars are given with a non-empty size list.
        // Otherwise the list is empty.
        IReadOnlyList<(int Count, double Phi_mm)> sizes = bars is { Sizes.IsDefaultOrEmpty: false } barsWithSizes
            ? [.. barsWithSizes.Sizes.Select(size => (size.Count, size.Phi_mm))]
            : [];
        var annotation = MinReinforcementCrackControlCopy.InTheTensileZone(strands, zone, sizes, bars?.As_mm2);
        var apEff = Expr.Var("A_p'", bonded, units.AreaLabel)
            with
        {
            Label = "bonded tendon area",
            Annotation = annotation,
            Explanation = "Bonded tendons in the tensile zone. EC2 7.3.2(3), first sentence: bonded tendons in the tension zone contribute to crack control within 150 mm of their centre."
        };
        // The strand breakdown is shown only when the count is positive, the per-strand area is
        // known, and count × area matches the total within 1e-9 relative. For example, 7 × 140 =
        // 980 mm² against 980 mm² gives the step, but against 1000 mm² it gives the plain leaf. A
        // zero total leaves no tolerance.
        if (strands <= 0 || perStrand is not { } eachStrand || Math.Abs((strands * eachStrand) - bonded) > 1e-9 * bonded)
            return apEff;

        var count = Expr.Var("n_p", strands) with { Label = "bonded strands in the tensile zone" };
        var apEach = Expr.Var("A_p,1", eachStrand, units.AreaLabel) with { Label = "area of one strand" };
        // Reuses the same annotation as the plain leaf, so both forms describe the zone alike.
        return Expr.Step("A_p'", count * apEach, "Bonded tendons in the tensile zone", units.Area)
            with
        {
            EurocodeRef = "EC2 7.3.2(3)",
            Annotation = annotation,
            Explanation = "EC2 7.3.2(3), first sentence: bonded tendons in the tension zone contribute to crack control within 150 mm of their centre."
        };
    }

    // φ_s: the largest bar in the tensile zone.
    private static Var BarDiameter(BarsInTheZone bars) => Expr.Var("φ_s", bars.PhiS_mm, "mm") with { Label = "largest bar diameter", Explanation = "The largest bar in the tensile zone." };

    // φ_p: the largest among the bonded tendons.
    private static StepExpr TendonDiameter(TendonsAtCracking t) => t.PhiP with { Explanation = "The largest among the tendons in $A_p'$." };

    // `Δσ_p = σ_p − σ_p,0`, `σ_p` being limited to `f_p0,1k`: the lesser of the stress in the crack and the tendon's 0.1 % proof stress.
    private static Expr EndOfTheStressVariation(TendonsAtCracking t, Var sigmaPCracking)
    {
        // Without a held stress, the stress in the crack is used as it stands, with no
        // proof-stress cap shown.
        if (t.HeldAtProofStress_MPa is not { } proofHeld)
            return sigmaPCracking;

        var ceiling = Expr.Var("f_p0,1k", t.ProofStress_MPa, "MPa") with { Label = "tendon 0.1\u202F% proof stress" };
        // The lesser of the stress in the crack and f_p0,1k.
        var ceilingApplied = Expr.Min(sigmaPCracking, ceiling);
        // When the held value differs from that lesser value by more than 1e-9·f_p0,1k, the held
        // value is shown as its own leaf. Capping each strand and averaging over the area need not
        // equal capping the mean: two equal strands at 1400 and 1700 MPa with a 1600 MPa cap hold
        // 1500 MPa, while min(1550, 1600) = 1550 MPa.
        if (!(Math.Abs(ceilingApplied.Evaluate() - proofHeld) <= 1e-9 * t.ProofStress_MPa))
        {
            return Expr.Var("σ_p", proofHeld, "MPa") with
            {
                Label = "tendon stress held in the crack",
                Explanation = FormattableString.Invariant($"Each strand's own stress in the crack, held at $f_{{p0,1k}}$ = {t.ProofStress_MPa:0} MPa, area-weighted over $A_p'$.")
            };
        }

        // The held value agrees with the single cap, so the capped step is shown in its place.
        return Expr.Step(
                "σ_p",
                ceilingApplied,
                "Tendon stress in the crack, held at the proof stress",
                UnitConversion.Megapascals)
            with
        {
            EurocodeRef = "EC2 7.3.2(2)",
            Explanation = "A strand cannot stand past its proof stress in the crack, as a bar's $\\sigma_s$ stops at $f_{yk}$."
        };
    }

    /// <summary>
    /// The demand for one undivided tensile zone: Eq. 7.2 k_c on the mean axial stress and h, times
    /// the given k, over one A_ct.
    /// </summary>
    private static CrackingDemand UndividedDemand(IEurocode2NationalAnnex na, double Act_mm2, double Ac_mm2, Expr kSize, double fctEff_MPa, double h_mm, Func<StepExpr> meanAxialStress, PerMetreUnits units, TensileZoneSide? zone = null)
    {
        // A_ct within 1e-9 relative of A_c is labelled as the whole section. Otherwise the
        // tilted-zone annotation is used when the zone gives a depth, and the plain tension-side
        // text when it does not.
        var act = TensileZoneLeaf(Act_mm2, units.AreaLabel, Math.Abs(Act_mm2 - Ac_mm2) <= 1e-9 * Math.Max(1.0, Ac_mm2), zone);
        var fct = Expr.Var("f_ct,eff", fctEff_MPa, "MPa") with { Label = "effective tensile strength" };
        // The delegate is invoked once here, so the σ_c step is built only for this k_c.
        var kc = CrackControlKcExpressions.Eq72Kc(meanAxialStress(), h_mm, fct, SymbolDef.Natural("k_c"));
        // k_c·k forms the coefficient that each caller multiplies by f_ct,eff and A_ct. No parts,
        // so GoverningPart is null.
        return new CrackingDemand(kc * kSize, fct, act, null) with { Reading = [kc, kSize, act] };
    }

    /// <summary>
    /// Builds the per-part k_c for bending with axial force. A flange uses Eq. 7.3 on its lever
    /// ratio and its own A_ct and f_ct,eff. A web uses Eq. 7.2 on the mean axial stress, with its
    /// governing dimension standing as h.
    /// </summary>
    private static Func<CrackControlPart, string, Var, Var, Expr> Eq72And73(Func<StepExpr> meanAxialStress) => (part, label, act, fct) => part.Form switch
    {
        CrackControlKcForm.Flange flange => CrackControlKcExpressions.Eq73Kc(flange.LeverRatio, act, fct, label),
        CrackControlKcForm.Web => CrackControlKcExpressions.Eq72Kc(meanAxialStress(), part.GoverningDimension.Millimeters, fct, CrackControlKcExpressions.Suffixed("k_c", label))
    };

    // The tensile zone part by part: each part's `k_c` and `k` over its own `A_ct`, the overall coefficient their `A_ct`-weighted mean.
    private static CrackingDemand PartsDemand(IEurocode2NationalAnnex na, IReadOnlyList<CrackControlPart> parts, double fctEff_MPa, Func<CrackControlPart, string, Var, Var, Expr> kcOf, PerMetreUnits units, Func<CrackControlPart, string, Expr>? sizeFactorOf = null, TensileZoneSide? zone = null)
    {
        // An empty parts list throws ArgumentOutOfRangeException before any sum is started.
        ArgumentOutOfRangeException.ThrowIfZero(parts.Count);
        var fct = Expr.Var("f_ct,eff", fctEff_MPa, "MPa") with { Label = "effective tensile strength" };
        var labels = CrackControlKcExpressions.PartLabels(parts);
        Expr? actTotal = null, weightedKc = null;
        // Starting from the first part at negative infinity makes the first part governing at
        // first. The strict > below keeps the earlier part on a tie.
        var governing = parts[0];
        var governingWeighted = double.NegativeInfinity;
        var sizeFactorKs = new List<Expr>();
        for (var i = 0; i < parts.Count; i++)
        {
            var act = Expr.Var(CrackControlKcExpressions.Suffixed("A_ct", labels[i]), parts[i].Act.SquareMillimeters, units.AreaLabel) with { Label = "tensile zone of the part" };
            var governingDimension = parts[i].GoverningDimension.Millimeters;
            var kc = kcOf(parts[i], labels[i], act, fct);
            // A size-factor delegate, when given and not returning null, supplies each part's k.
            // Otherwise k is resolved numerically on the part's governing dimension under the
            // symbol k_ plus the label.
            var k = (sizeFactorOf is null ? null : sizeFactorOf(parts[i], labels[i]))
                ?? (Expr.Var("k_" + labels[i], CrackControlSizeFactor.Resolve(na, governingDimension)) with { Label = "size factor", Annotation = CrackControlSizeFactor.ResolutionNote(na) });
            sizeFactorKs.Add(k);
            // The part's weight is its numeric k_c·k·A_ct. For example, a web at 0.4·1.0·60000 =
            // 24000 and a flange at 0.5·0.8·50000 = 20000 make the web govern.
            var weighted = kc.Evaluate() * k.Evaluate() * parts[i].Act.SquareMillimeters;
            if (weighted > governingWeighted)
            {
                governingWeighted = weighted;
                governing = parts[i];
            }

            // Both sums are built as expression trees, so the derivation shows every part's term
            // rather than a total.
            actTotal = actTotal is null ? act : actTotal + act;
            weightedKc = weightedKc is null ? kc * k * act : weightedKc + (kc * k * act);
        }

        var actStep = Expr.Step(
                "A_ct",
                actTotal!,
                "Concrete in the tensile zone, part by part",
                units.Area)
            with
        {
            EurocodeRef = "EC2 7.3.2(2)",
            Annotation = zone is { Depth_mm: { } depth } tiltedZone
                ? MinReinforcementCrackControlCopy.TensileZoneOf(depth, tiltedZone)
                : null
        };
        // The coefficient is Σ(k_c k A_ct)/ΣA_ct. In the example above it is (24000 +
        // 20000)/110000 = 0.4, so multiplying by the summed A_ct gives back each part's own
        // contribution.
        var overallK = Expr.Step(
                new SymbolDef("k_{\\mathrm{c}}k", null, true),
                weightedKc! / actStep,
                "Stress distribution and size factors, weighted over the parts",
                UnitConversion.Dimensionless)
            with
        {
            EurocodeRef = "EC2 7.3.2(2)",
            Explanation = "7.3.2(2) gives $k_c$ and $k$ per part; summed as one $A_{ct}$ with their area-weighted product."
        };
        // Reading shows the weighted coefficient, each part's k and the summed A_ct. The per-part
        // k_c steps sit inside the coefficient's tree.
        return new CrackingDemand(overallK, fct, actStep, governing.Form)
        {
            Reading =
            [
                overallK, .. sizeFactorKs, actStep
            ]
        };
    }

    /// <summary>
    /// Side-face reinforcement for deep beams. k is fixed at 0.5, σ_s at f_yk and A_ct is taken as
    /// given. Taking k_c = 1.0, f_ct,eff = 2.9 MPa, A_ct = 150000 mm² and f_yk = 500 MPa gives
    /// 0.5·2.9·150000/500 = 435 mm².
    /// </summary>
    public static SkinReinforcementResult BuildSkinReinforcement(double Act_mm2, double fctEff_MPa, double fyk_MPa, double asProvided_mm2, PerMetreUnits units)
    {
        // 7.3.3(3) names no stress distribution coefficient at all; the pure-tension value (1.0) is the
        // branch that applies to a region with no compression zone, so it is used here plainly.
        var kc = Expr.Var("k_c", EC2CrackWidthCalculator.kc_tension()) with { Label = "stress distribution coefficient", Annotation = "7.3.3(3) states no $k_c$; the pure-tension value is used, as this region has no compression zone." };
        var size = Expr.Var("k", SkinReinforcementSizeFactor) with { Label = "size factor", Annotation = "Fixed by 7.3.3(3), in place of the 7.3.2(2) size factor." };
        var fct = Expr.Var("f_ct,eff", fctEff_MPa, "MPa") with { Label = "effective tensile strength" };
        var act = Expr.Var("A_ct", Act_mm2, units.AreaLabel) with { Label = "tensile zone area", Explanation = "The concrete between the level of the tension steel and the neutral axis." };
        var fyk = Expr.Var("f_yk", fyk_MPa, "MPa") with { Label = "characteristic yield strength", Annotation = "7.3.3(3) sets $\\sigma_s = f_{yk}$ for the area." };
        var asSurfMin = Expr.Step(
                "A_s,surf",
                kc * size * fct * act / fyk,
                "Side reinforcement on the side faces of a deep beam",
                units.Area)
            with
        {
            EurocodeRef = "EC2 7.3.3(3)"
        };
        // The provided area is wrapped as a named leaf so the ratio check reads A_s,surf,prov
        // against A_s,surf,min.
        var asSurfProv = Expr.Named("A_s,surf,prov", Expr.Var("A_s,surf,prov", asProvided_mm2, units.AreaLabel) with { Label = "side reinforcement provided", Explanation = "Every bar standing between the tension steel and the neutral axis." }, units.Area);
        return new SkinReinforcementResult(
            asSurfMin.AsCalcValue<Area>(),
            asSurfProv.AsCalcValue<Area>(),
            RatioCheck.For(asSurfMin, asSurfProv));
    }

    /// <summary>
    /// Early-age restraint: f_ct,eff is derived from f_ctm at 28 days, the cement factor and the
    /// age in days, then passed on as an expression.
    /// </summary>
    public static SlsMinReinforcementCrackControlResult BuildRestraintEarlyAge(
        IEurocode2NationalAnnex na, double ActGross_mm2, double k, double fctm28_MPa,
        double sCement, double t_days, double fyk_MPa, EndRestraintSigmaSInputs? endRestraintInversion,
        double asProvided_mm2, PerMetreUnits units)
    {
        var fctEff = CrackingEpisodeExprs.FctEffAtAge(fctm28_MPa, sCement, t_days);
        return BuildRestraintArm(na, ActGross_mm2, k, fctEff, fyk_MPa, endRestraintInversion, asProvided_mm2, units);
    }

    /// <summary>
    /// Long-term restraint: f_ct,eff is derived from the 28-day f_ctm alone, and the rest is the
    /// same as the early-age arm.
    /// </summary>
    public static SlsMinReinforcementCrackControlResult BuildRestraintLongTerm(
        IEurocode2NationalAnnex na, double ActGross_mm2, double k, double fctm28_MPa, double fyk_MPa,
        EndRestraintSigmaSInputs? endRestraintInversion, double asProvided_mm2, PerMetreUnits units)
    {
        var fctEff = CrackingEpisodeExprs.FctEffLongTerm(fctm28_MPa);
        return BuildRestraintArm(na, ActGross_mm2, k, fctEff, fyk_MPa, endRestraintInversion, asProvided_mm2, units);
    }

    /// <summary>
    /// Both restraint arms end here: k_c at pure tension, k as given, and A_ct as the full gross
    /// area. σ_s comes from the end-restraint solver rather than BuildSigmaS.
    /// </summary>
    private static SlsMinReinforcementCrackControlResult BuildRestraintArm(
        IEurocode2NationalAnnex na, double ActGross_mm2, double k, Expr fctEff, double fyk_MPa,
        EndRestraintSigmaSInputs? endRestraintInversion, double asProvided_mm2, PerMetreUnits units)
    {
        var sigmaS = BuildSigmaSRestraintEnd(na, fyk_MPa, endRestraintInversion);
        var kc = Expr.Var("k_c", EC2CrackWidthCalculator.kc_tension()) with { Label = "stress distribution coefficient" };
        var sizeK = Expr.Var("k", k) with { Label = "size factor", Annotation = CrackControlSizeFactor.ResolutionNote(na) };
        var actVar = Expr.Var("A_ct", ActGross_mm2, units.AreaLabel) with { Label = "gross concrete area" };
        var asMinStep = Expr.Step(
                "A_s,min",
                kc * sizeK * fctEff * actVar / sigmaS,
                "Minimum reinforcement for imposed deformation (restraint arm)",
                units.Area)
            with
        {
            EurocodeRef = "EC2 7.3.2(2) Eq. 7.1",
            Explanation = "$A_{ct}$ is the full gross concrete area."
        };
        return MakeResult(asMinStep, asProvided_mm2, units);
    }

    // σ_s for the restraint arm: with end-restraint inputs, the EN 1992-3 M.1 crack-formation form at w_k = w_max, capped at f_yk.
    private static Expr BuildSigmaSRestraintEnd(IEurocode2NationalAnnex na, double fyk_MPa, EndRestraintSigmaSInputs? inversion)
    {
        var fyk = Expr.Var("f_yk", fyk_MPa, "MPa") with { Label = "characteristic yield strength" };
        // Without end-restraint inputs, σ_s is the bare f_yk leaf.
        if (inversion is null)
            return fyk;

        var (wMax, faces, h_mm, rho, alphaE, es_MPa) = inversion.Value;
        var wMaxExpr = MinReinforcementWMax(wMax);
        var sr = CrackSpacingExprs.BuildForRestrainedFace(na, faces, h_mm, 0.0, CrackSpacingK1.BarSurface);
        // The target strain is w_max over the spacing for the restrained face. For example, 0.2 mm
        // over 250 mm gives 0.0008.
        var deltaTarget = Expr.Step("Δε_target", wMaxExpr / sr, TargetAtWMax, UnitConversion.Dimensionless) with
        {
            EurocodeRef = "EC2 Eq. 7.8",
            Display = RatioDisplay.None
        };
        var modularRatio = Expr.Var("α_e", alphaE) with { Label = "modular ratio" };
        var ratio = Expr.Var("ρ", rho) with { Label = "reinforcement ratio", Display = RatioDisplay.None };
        var steelModulus = Expr.Var("E_s", es_MPa, "MPa") with { Label = "steel elastic modulus" };
        // σ_s,allowed = 2·E_s·Δε/(1 + α_e·ρ). With E_s = 200000 MPa, Δε = 0.0008, α_e = 6 and ρ =
        // 0.01, this gives 320/1.06 ≈ 302 MPa.
        var sigmaSAllowed = Expr.Step(
            "σ_s,allowed",
            new Const(2d) * steelModulus * deltaTarget / (new Const(1d) + (modularRatio * ratio)),
            "Crack-width-limited steel stress from the M.1 formation form at $w_k = w_{max}$",
            UnitConversion.Megapascals)
            with { EurocodeRef = "EN 1992-3 Eq. M.1" };
        // The allowed stress never exceeds f_yk. With f_yk = 500 MPa, the 302 MPa above governs.
        return Expr.Step(
            "σ_s",
            Expr.Min(fyk, sigmaSAllowed),
            "Steel stress: crack-width-limited (end-restraint form), capped at yield",
            UnitConversion.Megapascals)
            with { EurocodeRef = "EC2 7.3.2(2) Eq. 7.1" };
    }

    // σ_s = min(f_yk, σ_s,allowed) for A_s,min = k_c·k·f_ct,eff·A_ct/σ_s (EC2 7.3.2(2) Eq. 7.1).
    private static Expr BuildSigmaS(IEurocode2NationalAnnex na, double fyk_MPa, SigmaSAllowedInputs? inversion, bool isPureTension)
    {
        var fyk = Expr.Var("f_yk", fyk_MPa, "MPa") with { Label = "characteristic yield strength" };
        // With no crack-width inputs, A_s,min is found at yield.
        if (inversion is null) return fyk;
        // Allowed dispatches on the input's subtype: a full layout solve, or the bare-face bound.
        return Expr.Step(
            "σ_s",
            Expr.Min(fyk, inversion.Allowed(na, isPureTension)),
            "Steel stress: crack-width-limited, capped at yield",
            UnitConversion.Megapascals)
            with { EurocodeRef = "EC2 7.3.2(2) Eq. 7.1" };
    }

    /// <summary>
    /// Replaces the 7.3.2(2) size factor in the skin-reinforcement check.
    /// </summary>
    private const double SkinReinforcementSizeFactor = 0.5;
    public const double SkinReinforcementDepthThreshold_mm = 1000d;
    /// <summary>
    /// Shared description for the target-strain steps that read strain at w_max.
    /// </summary>
    private const string TargetAtWMax = "Target strain difference at $w_k = w_{max}$";

    /// <summary>
    /// With no bar near the tension face, s_r,max = 1.3(h − x) and only Eq. 7.9's floor arm is
    /// solved. For h = 500 mm, x = 150 mm and w_max = 0.3 mm, Δε = 0.3/455 ≈ 0.000659, and
    /// σ_s,allowed ≈ 0.000659·200000/0.6 ≈ 220 MPa. The national annex and the pure-tension flag
    /// are not read.
    /// </summary>
    private static StepExpr SigmaSAllowedOnTheBareFaceBound(SigmaSAllowedInputs.BareTensionFace inv)
    {
        var h = Expr.Var("h", inv.H_mm, "mm") with { Label = "section depth" };
        var x = Expr.Var("x", inv.X_mm, "mm") with { Label = "neutral axis depth" };
        var srMax = Expr.Step(
                "s_r,max",
                1.3 * (h - x),
                "Maximum crack spacing",
                UnitConversion.Millimeters)
            with
        {
            EurocodeRef = "EC2 Eq. 7.14",
            Annotation = "No bar within $h/2$ of the " + (inv.Face.IsTopLocalFibre ? "top" : "bottom") + " face => upper bound (EC2 Eq. 7.14)"
        };
        var deltaTarget = TargetStrain(MinReinforcementWMax(inv.WMax) / srMax, TargetAtWMax);
        return Expr.Step(
                "σ_s,allowed",
                deltaTarget * (Expr.Var("E_s", inv.Es_MPa, "MPa") with { Label = "steel elastic modulus" }) / new Const(0.6),
                "$\\sigma_s$ solved from the Eq. 7.9 $0.6 \\sigma_s/E_s$ floor at $w_k = w_{max}$",
                UnitConversion.Megapascals)
            with
        {
            EurocodeRef = "EC2 Eq. 7.9",
            Annotation = "$\\rho_{p,eff} = 0$ with no bar on the tension face, so the floor governs."
        };
    }

    /// <summary>
    /// Wraps a strain expression as a dimensionless Δε_target step with the ratio display off.
    /// Callers may add their own explanation with a with expression.
    /// </summary>
    private static StepExpr TargetStrain(Expr strain, string description) => Expr.Step(
            "Δε_target",
            strain,
            description,
            UnitConversion.Dimensionless)
        with
    {
        EurocodeRef = "EC2 Eq. 7.8",
        Display = RatioDisplay.None
    };

    // σ_s,allowed solved for the layout on the tension face: the crack spacing, then Eq. 7.8's target strain, then Eq. 7.9's two arms.
    private static StepExpr SigmaSAllowedOverTheLayout(IEurocode2NationalAnnex na, SigmaSAllowedInputs.SteelOnTensionFace inv, bool isPureTension)
    {
        // One w_max leaf is shared by every branch below.
        var wMax = MinReinforcementWMax(inv.WMax);
        var rhoPEff = inv.RhoPEff;
        // Uniform tension and bending select their crack spacing through different routines from
        // the same inputs. The result can be a widely spaced case, a beyond-the-band case or
        // another selection, and the switch below reads it.
        var selected = isPureTension
            ? CrackSpacingExprs.SelectForUniformTension(
                na, inv.Cover_mm, inv.PhiEq_mm, rhoPEff, inv.BarSpacing_mm,
                inv.H_mm, inv.X_mm, CrackSpacingExprs.K1Leaf(inv.Bond), inv.Scope)
            : CrackSpacingExprs.SelectForSectionInBending(
                na, inv.Cover_mm, inv.PhiEq_mm, rhoPEff, inv.BarSpacing_mm,
                inv.H_mm, inv.X_mm, CrackSpacingExprs.K1Leaf(inv.Bond), inv.Scope);
        var kt = Expr.Var("k_t", inv.Kt) with { Label = "load duration factor" };
        var fctm = CrackSpacingExprs.TensionStiffeningFctmLeaf(inv.Fctm_MPa, new OwningConcrete.TheSection());
        var alphaE = Expr.Var("α_e", inv.AlphaE) with { Label = "modular ratio" };
        // The tension-stiffening term is Δσ_ts = k_t·f_ctm/ρ_p,eff·(1 + α_e·ρ_p,eff). For example,
        // 0.4·2.9/0.02·(1 + 6·0.02) = 58·1.12 ≈ 65 MPa, independent of σ_s.
        var deltaSigmaTs = Expr.Step(
                "Δσ_ts",
                kt * fctm / rhoPEff * (new Const(1d) + (alphaE * rhoPEff)),
                "Tension-stiffening term ($\\sigma_s$-independent)",
                UnitConversion.Megapascals)
            with
        {
            EurocodeRef = "EC2 Eq. 7.9"
        };
        var es = Expr.Var("E_s", inv.Es_MPa, "MPa") with { Label = "steel elastic modulus" };
        var h = Expr.Var("h", inv.H_mm, "mm") with { Label = "section depth" };
        var x = Expr.Var("x", inv.X_mm, "mm") with { Label = "neutral axis depth" };

        // Carries strain from the tension surface in to the steel by similar triangles, (d_s −
        // x)/(h − x). For example, d_s = 450 mm, h = 500 mm and x = 150 mm give 300/350 ≈ 0.857.
        // StressedSteelDepthLeaf throws when d_s does not lie below x.
        Expr ToTheSteel(StressedSteelDepth.BelowCompressionFibre steelAt) => (StressedSteelDepthLeaf(steelAt, inv.X_mm) - x) / (h - x);

        // The plain answer on the selected spacing, used by every branch that needs nothing
        // special.
        var atTheSelectedSpacing = AllowedOverTheLayout(AllowedOverTheArms(TargetStrain(wMax / selected.SrMax, TargetAtWMax), es, deltaSigmaTs));

        // The strain level decides whether a surface width bound is carried in to the steel, or
        // read at the reinforcement itself.
        return inv.StrainLevel switch
        {
            CrackWidthStrainLevel.TensionSurface => (selected, inv.StressedSteel) switch
            {
                (SelectedCrackSpacing.WidelySpaced widely, StressedSteelDepth.BelowCompressionFibre steelAt) => AllowedOverTheLayout(AllowedOverTheArms(
                    TargetStrain(wMax / widely.SrMax * ToTheSteel(steelAt), "Target strain difference at the steel at $w_k = w_{max}$") with
                    {
                        EurocodeRef = "EC2 Eq. 7.8; EN 1992-1-1:2023 Eq. (9.9)",
                        Explanation = "Eq. 7.14 bounds the crack width at the concrete surface, so the strain it allows there is carried in to the steel, where $\\sigma_s$ is read."
                    },
                    es,
                    deltaSigmaTs)),
                (SelectedCrackSpacing.BeyondTheBand beyond, StressedSteelDepth.BelowCompressionFibre steelAt) => AllowedOverTheLayout(Expr.Max(
                    AllowedOnTheEq7_11Spacing(wMax, beyond.Eq7_11, es, deltaSigmaTs),
                    AllowedOnTheEq7_14Bound(wMax, beyond.Eq7_14, ToTheSteel(steelAt), es, deltaSigmaTs))) with
                {
                    Explanation = "The counted steel lies beyond $h_{c,ef}$ of the tension face, so $w_k$ is the smaller of the Eq. 7.11 and Eq. 7.14 widths, and $\\sigma_s$ the larger stress either allows at $w_{max}$."
                },
                _ => atTheSelectedSpacing
            },
            CrackWidthStrainLevel.Reinforcement => selected is SelectedCrackSpacing.WidelySpaced or SelectedCrackSpacing.BeyondTheBand && inv.StressedSteel is StressedSteelDepth.BelowCompressionFibre
                ? AllowedOverTheLayout(AllowedOverTheArms(
                    TargetStrain(wMax / selected.SrMax, TargetAtWMax) with
                    {
                        Explanation = "Read at the reinforcement, where EC2 Eq. 7.9 defines it: this project does not carry it out to the tension surface where Eq. 7.14 sets the crack spacing."
                    },
                    es,
                    deltaSigmaTs))
                : atTheSelectedSpacing
        };
    }

    // d_s: the steel whose stress Eq. 7.9 describes. A d_s within the compression zone has no depth of its own in Eq. 7.9;
    // refused rather than read as zero below the fibre.
    private static Var StressedSteelDepthLeaf(StressedSteelDepth.BelowCompressionFibre steelAt, double x_mm)
    {
        // Written as !(a > b) so that a depth equal to x, or one that is not a number, throws too.
        if (!(steelAt.Depth.Millimeters > x_mm))
            throw new ArgumentException($"The steel σ_s is read at ({steelAt.Depth}) lies within the compression zone (x = {x_mm} mm).", nameof(steelAt));

        // The leaf is built only after the check above, so every d_s shown lies within the tension
        // zone.
        return Expr.Var("d_s", steelAt.Depth.Millimeters, "mm") with { Label = "depth of the most strained bar", Explanation = "Depth from the compression face to the most strained bar, where $\\sigma_s$ is read." };
    }

    /// <summary>
    /// Inverts Eq. 7.9's maximum of (σ_s − Δσ_ts)/E_s and 0.6σ_s/E_s: each arm caps σ_s, so the
    /// lesser cap governs. With Δε = 0.001, E_s = 200000 MPa and Δσ_ts = 65 MPa, the arms give 265
    /// and 333 MPa, and σ_s,allowed is 265 MPa.
    /// </summary>
    private static Expr AllowedOverTheArms(StepExpr deltaTarget, Var Es, StepExpr tensionStiffening) => Expr.Min(
        Expr.Step(
                "σ_s,upper",
                (deltaTarget * Es) + tensionStiffening,
                "$\\sigma_s$ solved from the Eq. 7.9 tension-stiffening arm at $w_k = w_{max}$",
                UnitConversion.Megapascals),
        Expr.Step(
            "σ_s,floor",
            deltaTarget * Es / new Const(0.6),
            "$\\sigma_s$ solved from the Eq. 7.9 $0.6 \\sigma_s/E_s$ floor at $w_k = w_{max}$",
            UnitConversion.Megapascals));

    // Eq. 7.9's arms solved on Eq. 7.11's own spacing.
    private static StepExpr AllowedOnTheEq7_11Spacing(Expr w_max, StepExpr sr_max, Var Es, StepExpr tensionStiffening)
    {
        // Strain on the Eq. 7.11 spacing is taken at the steel directly, with no depth scaling.
        var deltaTarget = Expr.Step(
                "Δε_target,7.11",
                w_max / sr_max,
                "Target strain difference on the Eq. 7.11 spacing at $w_k = w_{max}$",
                UnitConversion.Dimensionless)
            with
        {
            EurocodeRef = "EC2 Eq. 7.8",
            Display = RatioDisplay.None
        };
        // The same two-arm minimum as AllowedOverTheArms, written out under suffixed symbols so
        // that both candidates stay apart in the derivation.
        return Expr.Step(
                "σ_s,7.11",
                Expr.Min(
                    Expr.Step(
                            "σ_s,upper,7.11",
                            (deltaTarget * Es) + tensionStiffening,
                            "$\\sigma_s$ solved from the Eq. 7.9 tension-stiffening arm on the Eq. 7.11 spacing",
                            UnitConversion.Megapascals),
                    Expr.Step(
                        "σ_s,floor,7.11",
                        deltaTarget * Es / new Const(0.6),
                        "$\\sigma_s$ solved from the Eq. 7.9 $0.6 \\sigma_s/E_s$ floor on the Eq. 7.11 spacing",
                        UnitConversion.Megapascals)),
                "$\\sigma_s$ solved on the Eq. 7.11 spacing, strain at the steel",
                UnitConversion.Megapascals)
            with
        {
            EurocodeRef = "EC2 Eq. 7.9, 7.11"
        };
    }

    // Eq. 7.9's arms solved on Eq. 7.14's bound, the strain it allows at the concrete surface carried in to the steel.
    private static StepExpr AllowedOnTheEq7_14Bound(Expr w_max, Expr eq7_14, Expr toTheSteel, Var Es, StepExpr tensionStiffening)
    {
        // Only this candidate is scaled to the steel, since the Eq. 7.14 bound concerns the
        // concrete surface.
        var deltaTarget = Expr.Step(
                "Δε_target,7.14",
                w_max / eq7_14 * toTheSteel,
                "Target strain difference at the steel on the Eq. 7.14 bound at $w_k = w_{max}$",
                UnitConversion.Dimensionless)
            with
        {
            EurocodeRef = "EC2 Eq. 7.8, 7.14; EN 1992-1-1:2023 Eq. (9.9)",
            Display = RatioDisplay.None,
            Explanation = "Eq. 7.14 bounds the crack width at the concrete surface, so the strain it allows there is carried in to the steel, where $\\sigma_s$ is read."
        };
        // Its two-arm minimum is compared with the Eq. 7.11 candidate by the Max in the
        // beyond-the-band branch.
        return Expr.Step(
                "σ_s,7.14",
                Expr.Min(
                    Expr.Step(
                            "σ_s,upper,7.14",
                            (deltaTarget * Es) + tensionStiffening,
                            "$\\sigma_s$ solved from the Eq. 7.9 tension-stiffening arm on the Eq. 7.14 bound",
                            UnitConversion.Megapascals),
                    Expr.Step(
                        "σ_s,floor,7.14",
                        deltaTarget * Es / new Const(0.6),
                        "$\\sigma_s$ solved from the Eq. 7.9 $0.6 \\sigma_s/E_s$ floor on the Eq. 7.14 bound",
                        UnitConversion.Megapascals)),
                "$\\sigma_s$ solved on the Eq. 7.14 bound, strain at the tension surface",
                UnitConversion.Megapascals)
            with
        {
            EurocodeRef = "EC2 Eq. 7.9, 7.14; EN 1992-1-1:2023 Eq. (9.9)"
        };
    }

    /// <summary>
    /// Wraps a final allowed stress in the σ_s,allowed step every layout branch returns, so callers
    /// see one symbol whichever route was taken.
    /// </summary>
    private static StepExpr AllowedOverTheLayout(Expr allowed) => Expr.Step(
            "σ_s,allowed",
            allowed,
            "Crack-width-limited steel stress (direct-calculation analogue of Table 7.2N)",
            UnitConversion.Megapascals)
        with
    {
        EurocodeRef = "EC2 7.3.3(2)",
        Explanation = "Solved for this layout and National Annex, not read from Tables 7.2N/7.3N."
    };

    /// <summary>
    /// The three labels depend on whether A_ct is the whole section, and otherwise whether the zone
    /// gives a depth for a tilted-zone annotation. The value is always act_mm2.
    /// </summary>
    private static Var TensileZoneLeaf(double act_mm2, string areaLabel, bool wholeSectionInTension, TensileZoneSide? zone = null)
    {
        return wholeSectionInTension
            ? Expr.Var("A_ct", act_mm2, areaLabel) with { Label = "tensile zone area", Explanation = "Full concrete area; the whole section is in tension." }
            : zone is { Depth_mm: { } depth } tiltedZone
                ? Expr.Var("A_ct", act_mm2, areaLabel) with { Label = "tensile zone area", Annotation = MinReinforcementCrackControlCopy.TensileZoneOf(depth, tiltedZone) }
                : Expr.Var("A_ct", act_mm2, areaLabel) with { Label = "tensile zone area", Explanation = "Tensile zone on the tension side of the neutral axis; voids deducted." };
    }

    /// <summary>
    /// The area check used by every builder except the bars-and-tendons force route: A_s,min
    /// against A_s,prov through RatioCheck.
    /// </summary>
    private static SlsMinReinforcementCrackControlResult MakeResult(StepExpr asMinStep, double asProvided_mm2, PerMetreUnits units)
    {
        var asProvided = AsProvided(asProvided_mm2, units);
        return new SlsMinReinforcementCrackControlResult(asMinStep.AsCalcValue<Area>(), asProvided.AsCalcValue<Area>(), RatioCheck.For(asMinStep, asProvided));
    }

    // The bars actually provided in the tensile zone read back as `A_s,prov`, checked against `A_s,min` above; with no bar in the zone the leaf says so.
    private static NamedExpr AsProvided(double asProvided_mm2, PerMetreUnits units)
    {
        var asProv = Expr.Var("A_s,prov", asProvided_mm2, units.AreaLabel) with { Label = "reinforcement provided" };
        // A zero or negative provided area still produces a leaf, annotated that no bar lies in
        // the zone.
        return Expr.Named("A_s,prov", asProvided_mm2 > 0.0 ? asProv : asProv with { Annotation = "No bar lies in the tensile zone." }, units.Area);
    }

    /// <summary>
    /// The private constructor lets only the two nested records derive, so Allowed has exactly two
    /// implementations.
    /// </summary>
    public abstract record SigmaSAllowedInputs
    {
        private SigmaSAllowedInputs()
        {
        }

        /// <summary>
        /// Returns the crack-width-limited stress that BuildSigmaS caps at f_yk.
        /// </summary>
        internal abstract StepExpr Allowed(IEurocode2NationalAnnex na, bool isPureTension);

        public sealed record SteelOnTensionFace(
            AllowableCrackWidth WMax,
            double Cover_mm,
            double PhiEq_mm,
            Expr RhoPEff,
            double? BarSpacing_mm,
            double H_mm,
            double X_mm,
            StressedSteelDepth StressedSteel,
            double Kt,
            double Fctm_MPa,
            double AlphaE,
            double Es_MPa,
            BondCondition Bond,
            CrackControlSteelScope Scope,
            CrackWidthStrainLevel StrainLevel) : SigmaSAllowedInputs
        {
            /// <summary>
            /// The full layout solve: spacing, target strain and both Eq. 7.9 arms.
            /// </summary>
            internal override StepExpr Allowed(IEurocode2NationalAnnex na, bool isPureTension) =>
                SigmaSAllowedOverTheLayout(na, this, isPureTension);
        }

        public sealed record BareTensionFace(
            AllowableCrackWidth WMax,
            double H_mm,
            double X_mm,
            double Es_MPa,
            TensionFace Face) : SigmaSAllowedInputs
        {
            /// <summary>
            /// Ignores the national annex and the pure-tension flag: the bare-face bound depends
            /// only on h, x, w_max and E_s.
            /// </summary>
            internal override StepExpr Allowed(IEurocode2NationalAnnex na, bool isPureTension) =>
                SigmaSAllowedOnTheBareFaceBound(this);
        }
    }

    /// <summary>
    /// Deconstructed in order by BuildSigmaSRestraintEnd. The position of each field matters there.
    /// </summary>
    public readonly record struct EndRestraintSigmaSInputs(
        AllowableCrackWidth WMax,
        RestrainedFaces Faces,
        double H_mm,
        double Rho,
        double AlphaE,
        double Es_MPa);

    /// <summary>
    /// The bonded-tendon inputs for PrestressedResult and TendonForce. ActWithinReach_mm2 decides
    /// whether the tendon credit is capped, and HeldAtProofStress_MPa decides whether a held stress
    /// replaces the capped one.
    /// </summary>
    public readonly record struct TendonsAtCracking(
        double ApEff_mm2,
        double Xi,
        bool PreTensioned,
        double SigmaPCracking_MPa,
        TendonStressAtZeroConcreteStrain AtZeroConcreteStrain,
        double ActWithinReach_mm2,
        double ProofStress_MPa,
        double? HeldAtProofStress_MPa,
        StepExpr PhiP)
    {
        /// <summary>
        /// Left at 0, this blocks the strand breakdown in BondedTendonArea.
        /// </summary>
        public int StrandCount { get; init; }

        /// <summary>
        /// Null also blocks the strand breakdown.
        /// </summary>
        public double? AreaPerStrand_mm2 { get; init; }
    }

    /// <summary>
    /// As_mm2 is the provided area checked or turned into bar force. PhiS_mm feeds ξ_1.
    /// </summary>
    public readonly record struct BarsInTheZone(double As_mm2, double PhiS_mm)
    {
        /// <summary>
        /// Initialised to empty so a default-constructed value can be enumerated without first
        /// checking IsDefault.
        /// </summary>
        public ImmutableArray<BarSize> Sizes { get; init; } = ImmutableArray<BarSize>.Empty;
    }

    public readonly record struct BarSize(int Count, double Phi_mm);

    /// <summary>
    /// A non-null Depth_mm switches the A_ct label to the tilted-zone annotation, both in
    /// TensileZoneLeaf and in PartsDemand.
    /// </summary>
    public readonly record struct TensileZoneSide(double? Depth_mm, double? MeanWidth_mm, bool FaceIsTop)
    {
        public double Tilt_deg { get; init; }

        public bool TiltedByThePrestress { get; init; }

        /// <summary>
        /// Defaults to empty for the same reason as BarsInTheZone.Sizes.
        /// </summary>
        public ImmutableArray<BarSize> BarsOutside { get; init; } = ImmutableArray<BarSize>.Empty;
    }

    public readonly record struct LowerCharacteristicPrestress(MeanPrestressForce Pm, bool PostTensionedBonded)
    {
        /// <summary>
        /// The same r_inf the builders pass as an expression, evaluated to a number for callers.
        /// </summary>
        public double RInf(IEurocode2NationalAnnex na) => CharacteristicPrestress.RInf(na, PostTensionedBonded).Evaluate();
    }

    /// <summary>
    /// The private constructors close the hierarchy to AtFirstCracking and the two UnderTheCase
    /// cases, which the reading switches rely on.
    /// </summary>
    public abstract record CrackingReading
    {
        private CrackingReading()
        {
        }

        public sealed record AtFirstCracking : CrackingReading;

        /// <summary>
        /// Abstract with its own private constructor, so KcUnderTheCase's switch sees only its two
        /// sealed cases.
        /// </summary>
        public abstract record UnderTheCase : CrackingReading
        {
            private UnderTheCase()
            {
            }

            public sealed record ThePrestressCracksTheFace : UnderTheCase;

            public sealed record NoFirstCrackingState : UnderTheCase;
        }
    }

    /// <summary>
    /// One concrete's share of a zone split between slab and topping. A positive Act_mm2 marks it
    /// as in tension.
    /// </summary>
    public readonly record struct ConcreteInTension(double Act_mm2, double FctEff_MPa);

    /// <summary>
    /// Whether k is read on the whole section depth or on the slab depth under a topping. Both
    /// cases are matched exhaustively by the size-factor helpers.
    /// </summary>
    public abstract record SizeFactorDepth
    {
        private SizeFactorDepth()
        {
        }

        public sealed record OfTheSection(double H_mm) : SizeFactorDepth;

        public sealed record OfTheSlabUnderItsTopping(double H_mm) : SizeFactorDepth;
    }

    /// <summary>
    /// The tendon force in N, the steps shown with it, and σ_p,0 for the result's
    /// PrestressAtTheSection.
    /// </summary>
    private sealed record TendonReading(Expr Force, ImmutableArray<Expr> Reading, StepExpr? PrestressAtTheSection);

    /// <summary>
    /// Coefficient holds k_c·k, whether for one body or as a parts-weighted step. GoverningPart is
    /// set only by PartsDemand.
    /// </summary>
    private readonly record struct CrackingDemand(Expr Coefficient, Expr Fct, Expr Act, CrackControlKcForm? GoverningPart)
    {
        /// <summary>
        /// Left default when not initialised, which PrestressedResult checks for before spreading
        /// it.
        /// </summary>
        public ImmutableArray<Expr> Reading { get; init; }
    }
}

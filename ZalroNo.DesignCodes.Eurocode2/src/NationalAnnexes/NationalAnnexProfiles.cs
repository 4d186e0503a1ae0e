/*
 * Holds a fixed set of Eurocode 2 national annex profiles: a general profile of recommended
 * values, plus Norwegian, Danish, Finnish and three Swedish profiles, each exposed as a static
 * read-only property. Each profile sets every design parameter through property initializers.
 * Shared recommended parameter objects live in private static readonly fields, so profiles that
 * keep the recommended choice are assigned the same instance. The two later Swedish profiles are
 * built with `with` from the one before, so each copies every unlisted member and replaces only
 * version names, citations and a few rule objects. Static initializers run in textual order, so
 * fields and base profiles must stay above the members that read them.
 */
namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

using UnitsNet;
using UnitsNet.Units;

/// <summary>
/// Built-in national annex profiles.
/// </summary>
public static class NationalAnnexProfiles
{
    /// <summary>
    /// Assigned to SlabMaxSpacing in every profile here, and the Swedish EKS 12 and BFS profiles
    /// carry it over through `with`. The four positional arguments are two factor and length pairs,
    /// 3.0 with 400 mm and 2.0 with 250 mm. The field and the fields below must stay above the
    /// profile properties: static initializers run top to bottom, and a profile declared first
    /// would read the field's default value.
    /// </summary>
    private static readonly SlabMaxSpacing RecommendedSlabMaxSpacing = new(
        3.0,
        Length.FromMillimeters(400),
        2.0,
        Length.FromMillimeters(250));

    /// <summary>
    /// The recommended pair, 1.0 and 1.0, is used by the General, Danish, Finnish and Swedish
    /// profiles. Only the Norwegian profile replaces it, with its own BarClearSpacingK1(2.0, 1.5).
    /// A change here therefore moves clear bar spacing results for every profile except the
    /// Norwegian one.
    /// </summary>
    private static readonly BarClearSpacingK1 RecommendedBarClearSpacingK1 = new(1.0, 1.0);

    // EC2 recommended: ε_ud = 0.9·ε_uk.
    private static readonly InclinedBranchStrainLimit RecommendedInclinedBranchStrainLimit =
        new InclinedBranchStrainLimit.FractionOfUltimateStrain(0.9);

    /// <summary>
    /// Holds two numbers: 0.10, the axial part, and 0.0020, the area fraction. The General,
    /// Norwegian, Danish and Finnish profiles share this instance. The Swedish profiles swap it for
    /// AreaOnly(0.002, citation), which keeps the same 0.002 area fraction, drops the axial part
    /// and carries a citation string for the matching EKS or BFS paragraph.
    /// </summary>
    private static readonly ColumnMinimumReinforcement RecommendedColumnMinimumReinforcement =
        new ColumnMinimumReinforcement.AxialOrArea(0.10, 0.0020);

    /// <summary>
    /// One instance serves two roles. It is BeamMaximumReinforcement in the General, Norwegian and
    /// Danish profiles, and ColumnMaximumReinforcement in the General and Danish profiles.
    /// Norwegian columns use 0.08 instead and Finnish columns 0.06. Finnish beams and all Swedish
    /// members are Unlimited. Editing the 0.04 here moves beam and column limits together where the
    /// field is shared.
    /// </summary>
    private static readonly MaximumReinforcement RecommendedMaximumReinforcement =
        new MaximumReinforcement.AreaFraction(0.04);

    /// <summary>
    /// The bar-diameter factor is 20 and the length cap is 400 mm. For a 16 mm bar the factor gives
    /// 20·16 = 320 mm, below the cap, so 320 mm governs. A 25 mm bar gives 500 mm, so the 400 mm
    /// cap governs. The General, Danish and Swedish profiles use this instance. The Finnish profile
    /// builds its own LeastOf with factor 15. The Norwegian profile uses the heavy-column variant
    /// instead.
    /// </summary>
    private static readonly ColumnLinkSpacing RecommendedColumnLinkSpacing =
        new ColumnLinkSpacing.LeastOf(20, Length.FromMillimeters(400));

    /// <summary>
    /// A plain Length, not a rule object, so it is assigned straight to ColumnMinimumBarDiameter.
    /// The General, Danish, Finnish and Swedish profiles use this 8 mm value. The Norwegian profile
    /// raises the minimum to 12 mm with its own Length.
    /// </summary>
    private static readonly Length RecommendedColumnMinimumBarDiameter = Length.FromMillimeters(8);

    /// <summary>
    /// The fraction 0.002 is shared by the General, Norwegian, Danish and Finnish profiles. The
    /// Swedish profiles replace it with WaivedBelowSlenderness(18, 0.001), which carries a
    /// slenderness value of 18 and a smaller fraction, 0.001. The Swedish rule is a different
    /// subtype, not a changed number on this one.
    /// </summary>
    private static readonly WallMinimumVerticalReinforcement RecommendedWallMinimumVerticalReinforcement =
        new WallMinimumVerticalReinforcement.AreaFraction(0.002);

    /// <summary>
    /// The value 0.04 is used by the General, Norwegian, Danish and Swedish profiles. The Finnish
    /// profile instead uses the SameAtLaps subtype with 0.06. The lap behaviour is therefore fixed
    /// by which subtype is chosen, not by the number passed in.
    /// </summary>
    private static readonly WallMaximumVerticalReinforcement RecommendedWallMaximumVerticalReinforcement =
        new WallMaximumVerticalReinforcement.OutsideLapsDoubledAtLaps(0.04);

    /// <summary>
    /// Pairs with the upper factor below, argument by argument. The first arguments, 0.95 and 1.05,
    /// each sit 0.05 from 1.0. The second arguments, 0.9 and 1.10, each sit 0.10 from 1.0. Keep the
    /// two constructors in the same argument order. The Danish profile replaces both with (1.0,
    /// 1.0), which leaves prestress unscaled on either side.
    /// </summary>
    private static readonly LowerPrestressFactor RecommendedLowerPrestressFactor = new(0.95, 0.9);

    /// <summary>
    /// Used together with the lower factor above by the General, Norwegian, Finnish and Swedish
    /// profiles. Only the Danish profile sets its own UpperPrestressFactor(1.0, 1.0).
    /// </summary>
    private static readonly UpperPrestressFactor RecommendedUpperPrestressFactor = new(1.05, 1.10);

    /// <summary>
    /// The bounds 1.0 to 2.0 apply to compression flanges. The General, Danish, Finnish and Swedish
    /// profiles keep this range. The Norwegian profile widens the upper bound to 2.5 with a new
    /// CotThetaFRange, matching its CotThetaMax.
    /// </summary>
    private static readonly CotThetaFRange RecommendedCotThetaFCompression = new(1.0, 2.0);

    /// <summary>
    /// The bounds 1.0 to 1.25 apply to tension flanges. Every profile in this class, Norwegian
    /// included, assigns this same instance to CotThetaFTensionFlange, so changing it affects all
    /// of them at once.
    /// </summary>
    private static readonly CotThetaFRange RecommendedCotThetaFTension = new(1.0, 1.25);

    // A single Boolean per cell: false = the minimum grade only recommended.

    // Table E.1N - EN 1992-1-1:2004
    private static readonly ExposureTable<(string Grade, bool IsExempted)> EnAnnexEGrades =
        new()
        {
            X0 = ("C12/15", true),
            XC1 = ("C20/25", true),
            XC2 = ("C25/30", true),
            XC3 = ("C30/37", true),
            XC4 = ("C30/37", true),
            XD1 = ("C30/37", true),
            XD2 = ("C30/37", true),
            XD3 = ("C35/45", true),
            XS1 = ("C30/37", true),
            XS2 = ("C35/45", true),
            XS3 = ("C35/45", true),
        };

    /// <summary>
    /// The freeze-thaw classes XF1 to XF4 sit in a separate FreezeThawTable, apart from the
    /// eleven-class ExposureTable above. All four flags are true, so under the existing flag rule
    /// these grades count as required, not just recommended. The General, Norwegian and Finnish
    /// profiles share this table. The Danish profile raises XF2 to XF4, and the Swedish profiles
    /// repeat the same grades with false flags.
    /// </summary>
    private static readonly FreezeThawTable<(string Grade, bool IsExempted)> En206XfGrades =
        new()
        {
            XF1 = ("C30/37", true),
            XF2 = ("C25/30", true),
            XF3 = ("C30/37", true),
            XF4 = ("C30/37", true),
        };

    /// <summary>
    /// Plain national annex with no values nationally defined.
    /// </summary>
    public static NationalAnnexProfile General { get; } = new()
    {
        Name = "General (Recommended values)",
        CountryCode = "EN",
        VersionCode = null,
        GammaConcrete = 1.50,
        GammaSteel = 1.15,
        GammaConcreteAccidental = 1.2,
        GammaSteelAccidental = 1.0,
        AlphaCC = 1.0,
        AlphaCT = 1.0,
        MinimumYieldStrength = Pressure.FromMegapascals(400),
        MaximumYieldStrength = Pressure.FromMegapascals(600),
        CoverTolerance = Length.FromMillimeters(10),
        // Table recommendations, not binding EC2 limits: 1.0 ≤ cot θ(u) ≤ 2.5.
        CotThetaMin = 1.0,
        CotThetaMax = 2.5,
        // Per-direction ranges from EC2 membranes (6.2.3(6) flange compression,
        // 6.2.3(8) flange tension); collapsed to the single CotThetaMin/Max
        // interval for members without those flanges.
        CotThetaFCompressionFlange = RecommendedCotThetaFCompression,
        CotThetaFTensionFlange = RecommendedCotThetaFTension,
        WebFlangeShearK = 0.4,
        IsStructuralClassUsed = true,
        UsesSafetyClassFactor = false,
        KFactor = new KFactorCurve(
            LoBreakMm: 300,
            HiBreakMm: 800,
            Lo: 1.0,
            Hi: 0.65),
        // 7.3.4(3) recommends k3 = 3.4 unless a NA says otherwise.
        CrackSpacingK3Model = new CrackSpacingK3Model.Constant(3.4),
        VMinCoefficient = 0.035,
        CRdcModel = new CRdcModel.Constant(0.18),
        // 17.4(3) beam rule; swapped out by NAs (NO stepped-by-aggregate,
        // <= 65 MPa).
        ShearConcreteStrengthLimit = new ShearConcreteStrengthLimit.Unlimited(),
        BarClearSpacingK1 = RecommendedBarClearSpacingK1,
        // EC2 default strain limit of the 6.2.4 inclined-strut shear branch;
        // swapped out by the NO NA's Table NA.3.5(901) values.
        InclinedBranchStrainLimit = RecommendedInclinedBranchStrainLimit,
        MomentRedistributionLimits = MomentRedistributionLimits.Recommended,
        MinimumShearReinforcementCoefficient = new MinimumShearReinforcementCoefficient.Recommended(),
        BeamLinkSpacingLimits = new BeamLinkSpacingLimits.Recommended(),
        ShearAxialStressK1 =
            new ShearAxialStressK1.Recommended(),
        CotThetaUnderAxialTension = new CotThetaUnderAxialTension.Recommended(),
        BiaxialShearDemand = new BiaxialShearDemand.EachDirectionAlone(),
        SlabMaxSpacing = RecommendedSlabMaxSpacing,
        ColumnMinimumReinforcement = RecommendedColumnMinimumReinforcement,
        BeamMaximumReinforcement = RecommendedMaximumReinforcement,
        ColumnMaximumReinforcement = RecommendedMaximumReinforcement,
        ColumnLinkSpacing = RecommendedColumnLinkSpacing,
        ColumnMinimumBarDiameter = RecommendedColumnMinimumBarDiameter,
        WallMinimumVerticalReinforcement = RecommendedWallMinimumVerticalReinforcement,
        WallMaximumVerticalReinforcement = RecommendedWallMaximumVerticalReinforcement,
        LowerPrestressFactor = RecommendedLowerPrestressFactor,
        UpperPrestressFactor = RecommendedUpperPrestressFactor,
        ServiceabilityStressLimits = ServiceabilityStressLimits.Recommended,
        PrestressBondedCrackControlScheme = new PrestressBondedCrackControlScheme.Ec2Table71N(),
        // EC2 4.4.1.2, Table 4.4N (structural class cover model).
        SimpleCover = null,
        // EC2 7.3.1, Table 7.1N.
        SimpleCrackWidth = new ExposureTable<Length?>()
        {
            X0 = Length.FromMillimeters(0.4),
            XC1 = Length.FromMillimeters(0.4),
            XC2 = Length.FromMillimeters(0.3),
            XC3 = Length.FromMillimeters(0.3),
            XC4 = Length.FromMillimeters(0.3),
            XD1 = Length.FromMillimeters(0.3),
            XD2 = Length.FromMillimeters(0.3),
            XD3 = Length.FromMillimeters(0.3),
            XS1 = Length.FromMillimeters(0.3),
            XS2 = Length.FromMillimeters(0.3),
            XS3 = Length.FromMillimeters(0.3),
        },
        CrackWidthCoverScaling = CrackWidthCoverScaling.None.Instance,
        ReinforcedCrackWidthCombination = ReinforcedCrackWidthCombination.QuasiPermanentInEveryClass,
        EffectiveTensionDepthFloor = EffectiveTensionDepthFloor.None.Instance,
        ConcreteGrade = EnAnnexEGrades,
        MaximumVctEkv = null,
        ConcreteGradeXf = En206XfGrades,
        MaximumVctEkvXf = null,
        MinimumCoverDurabilityReference = "EC2 4.4.1.2, Table 4.4N",
        MaxCrackWidthReference = "EC2 §7.3.1, Table 7.1N",
        CrackSafetyFactorReference = "EC2 §7.3.1",
        MinimumConcreteGradeReference = "EC2, Table E.1N",
        MinimumConcreteGradeNote = "",
        MaximumVctEkvReference = "",
        CoverModel = StructuralClassCoverModel.Instance,
        CrackingModel = FctmCrackingModel.Instance,
    };

    /// <summary>
    /// Builds a new table on each call. It is called once, for the Norwegian SimpleCrackWidth. The
    /// only difference from the General table is XC1, which is 0.3 mm here and 0.4 mm there. X0
    /// stays at 0.4 mm, and every other class is 0.30 mm. In the Norwegian profile these limits are
    /// read together with the CoverRatio scaling, whose row flags leave X0 out and scale every
    /// other class.
    /// </summary>
    private static ExposureTable<Length?> NorwegianCrackWidth()
        => new()
        {
            X0 = Length.FromMillimeters(0.4),
            XC1 = Length.FromMillimeters(0.3),
            XC2 = Length.FromMillimeters(0.30),
            XC3 = Length.FromMillimeters(0.30),
            XC4 = Length.FromMillimeters(0.30),
            XD1 = Length.FromMillimeters(0.30),
            XD2 = Length.FromMillimeters(0.30),
            XD3 = Length.FromMillimeters(0.30),
            XS1 = Length.FromMillimeters(0.30),
            XS2 = Length.FromMillimeters(0.30),
            XS3 = Length.FromMillimeters(0.30),
        };

    /// <summary>
    /// Norwegian NA to NS-EN 1992-1-1:2004+A1:2014/NA:2024.
    /// </summary>
    public static NationalAnnexProfile Norwegian { get; } = new()
    {
        Name = "NS-EN 1992-1-1:2004+A1:2014/NA:2024",
        CountryCode = "NO",
        VersionCode = null,
        GammaConcrete = 1.50,
        GammaSteel = 1.15,
        GammaConcreteAccidental = 1.2,
        GammaSteelAccidental = 1.0,
        AlphaCC = 0.85,
        AlphaCT = 0.85,
        MinimumYieldStrength = Pressure.FromMegapascals(400),
        MaximumYieldStrength = Pressure.FromMegapascals(600),
        CoverTolerance = Length.FromMillimeters(10),
        CotThetaMin = 1.0,
        CotThetaMax = 2.5,
        // NA.2.4: shear action on compression flanges per 6.2.4(4); range
        // 1.0 ≤ cot θ_f ≤ 2.5.
        CotThetaFCompressionFlange = new CotThetaFRange(1.0, 2.5),
        CotThetaFTensionFlange = RecommendedCotThetaFTension,
        WebFlangeShearK = 0.4,
        IsStructuralClassUsed = true,
        UsesSafetyClassFactor = false,
        KFactor = new KFactorCurve(
            LoBreakMm: 300,
            HiBreakMm: 800,
            Lo: 1.0,
            Hi: 0.65),
        VMinCoefficient = 0.035,
        // NA.17.4(1): stepped by aggregate size, 0.15 / 0.18 around 16 mm.
        CRdcModel = new CRdcModel.SteppedAggregate(0.15, 0.18, Length.FromMillimeters(16)),
        // 17.4(3) NO NA: fck ≤ 65 MPa.
        ShearConcreteStrengthLimit = new ShearConcreteStrengthLimit.AtMost(
            Pressure.FromMegapascals(65)),
        BarClearSpacingK1 = new BarClearSpacingK1(2.0, 1.5),
        InclinedBranchStrainLimit = new InclinedBranchStrainLimit.PerDuctilityClass(
            ClassA: new InclinedBranchEnd(0.010, 1.01),
            ClassB: new InclinedBranchEnd(0.020, 1.02),
            ClassC: new InclinedBranchEnd(0.030, 1.04),
            Reference: "Table NA.3.5(901)"),
        MomentRedistributionLimits = MomentRedistributionLimits.Recommended,
        // 9.2.2(5).
        MinimumShearReinforcementCoefficient = new MinimumShearReinforcementCoefficient.National(
            0.10),
        // 9.2.2(6): s_l,max = 0,6·d ≤ 1,0 (600 mm), on the reinforcement
        // centroid distance.
        BeamLinkSpacingLimits = new BeamLinkSpacingLimits.OnReinforcementCentroidDistance(
            0.6, 1.0, Length.FromMillimeters(600)),
        // NA: threshold factor k1 = 0,15.
        ShearAxialStressK1 =
            new ShearAxialStressK1.National(0.15, 0.3),
        // 6.2.3(4): cot θ capped at 1,25 under axial tension.
        CotThetaUnderAxialTension = new CotThetaUnderAxialTension.CappedAtTensileStrength(1.25),
        // NA 6.2.3: the in-plane resultant of simultaneous shear in both
        // y- and z-directions is checked against 0.5·V_Rd,max.
        BiaxialShearDemand = new BiaxialShearDemand.ResultantInBothDirections(0.5),
        SlabMaxSpacing = RecommendedSlabMaxSpacing,
        ColumnMinimumReinforcement = RecommendedColumnMinimumReinforcement,
        BeamMaximumReinforcement = RecommendedMaximumReinforcement,
        // NA §9.5.3: 0.08 A_c.
        ColumnMaximumReinforcement = new MaximumReinforcement.AreaFraction(0.08),
        // NA: 15φ, or 400 mm, in heavy columns; else EC2 20φ / 400 mm.
        ColumnLinkSpacing = new ColumnLinkSpacing.ReducedInHeavyColumns(
            barDiameterFactor: 15,
            cap: Length.FromMillimeters(400),
            reductionFactor: 0.6,
            steelRatio: 0.04,
            highStrength: Pressure.FromMegapascals(55)),
        ColumnMinimumBarDiameter = Length.FromMillimeters(12),
        WallMinimumVerticalReinforcement = RecommendedWallMinimumVerticalReinforcement,
        WallMaximumVerticalReinforcement =
            RecommendedWallMaximumVerticalReinforcement,
        LowerPrestressFactor = RecommendedLowerPrestressFactor,
        UpperPrestressFactor = RecommendedUpperPrestressFactor,
        ServiceabilityStressLimits = ServiceabilityStressLimits.Recommended,
        PrestressBondedCrackControlScheme = new PrestressBondedCrackControlScheme.NorwegianTableNA71N(
            x0MaxCrackWidth: Length.FromMillimeters(0.3),
            maxCrackWidth: Length.FromMillimeters(0.2)),
        CrackSpacingK3Model = new CrackSpacingK3Model.Constant(3.4),
        // Tables NA.4.4N/NA.4.5N, structural class S4.
        SimpleCover = new ExposureTable<Length>()
        {
            X0 = Length.FromMillimeters(10),
            XC1 = Length.FromMillimeters(15),
            XC2 = Length.FromMillimeters(25),
            XC3 = Length.FromMillimeters(25),
            XC4 = Length.FromMillimeters(25),
            XD1 = Length.FromMillimeters(40),
            XD2 = Length.FromMillimeters(40),
            XD3 = Length.FromMillimeters(40),
            XS1 = Length.FromMillimeters(40),
            XS2 = Length.FromMillimeters(40),
            XS3 = Length.FromMillimeters(50),
        },
        SimpleCrackWidth = NorwegianCrackWidth(),
        // Table NA.7.1N note a.
        CrackWidthCoverScaling = new CrackWidthCoverScaling.CoverRatio(
            cap: 1.3,
            scalesReinforcedRow: new ExposureTable<bool> { X0 = false, XC1 = true, XC2 = true, XC3 = true, XC4 = true, XD1 = true, XD2 = true, XD3 = true, XS1 = true, XS2 = true, XS3 = true }),
        // Table NA.7.1N note b: XD3/XS3 use the frequent and
        // quasi-permanent combinations.
        ReinforcedCrackWidthCombination = ReinforcedCrackWidthCombination.QuasiPermanentInEveryClass with
        {
            XD3 = ReinforcedCrackWidthCombination.FrequentAndQuasiPermanent.Instance,
            XS3 = ReinforcedCrackWidthCombination.FrequentAndQuasiPermanent.Instance,
        },
        // 7.3.2(3), NO NA.
        EffectiveTensionDepthFloor = new EffectiveTensionDepthFloor.PastSteel("EC2 7.3.2(3), NA (Norway)"),
        ConcreteGrade = EnAnnexEGrades,
        MaximumVctEkv = null,
        ConcreteGradeXf = En206XfGrades,
        MaximumVctEkvXf = null,
        MinimumCoverDurabilityReference = "NS-EN 1992-1-1:2004+A1:2014/NA:2024, Tables NA.4.4N/NA.4.5N",
        MaxCrackWidthReference = "NS-EN 1992-1-1:2004+A1:2014/NA:2024, Table NA.7.1N",
        CrackSafetyFactorReference = "NS-EN 1992-1-1:2004+A1:2014/NA:2024 §7.3.1",
        MinimumConcreteGradeReference = "EC2, Table E.1N (NS NA: required)",
        MinimumConcreteGradeNote = "",
        MaximumVctEkvReference = "",
        CoverModel = SimpleExposureCoverModel.Instance,
        CrackingModel = FctmCrackingModel.Instance,
    };

    /// <summary>
    /// Danish NA to DS/EN 1992-1-1 DK NA.
    /// </summary>
    public static NationalAnnexProfile Danish { get; } = new()
    {
        Name = "DS/EN 1992-1-1 DK NA:2024",
        CountryCode = "DK",
        VersionCode = null,
        GammaConcrete = DanishGammaConcrete,
        GammaSteel = 1.2,
        GammaConcreteAccidental = 1.0,
        GammaSteelAccidental = 1.0,
        AlphaCC = 1.0,
        AlphaCT = 1.0,
        MinimumYieldStrength = Pressure.FromMegapascals(400),
        MaximumYieldStrength = Pressure.FromMegapascals(600),
        CoverTolerance = Length.FromMillimeters(10),
        CotThetaMin = 1.0,
        CotThetaMax = 2.5,
        CotThetaFCompressionFlange = RecommendedCotThetaFCompression,
        CotThetaFTensionFlange = RecommendedCotThetaFTension,
        WebFlangeShearK = 0.4,
        IsStructuralClassUsed = true,
        UsesSafetyClassFactor = false,
        UnbondedTendonStressIncrease = Pressure.Zero,
        PrestressingSteelSafetyFactor = 1.2,
        KFactor = new KFactorCurve(
            LoBreakMm: 300,
            HiBreakMm: 800,
            Lo: 1.0,
            Hi: 0.65),
        CrackSpacingK3Model = new CrackSpacingK3Model.CoverScaled("DS/EN 1992-1-1 DK NA:2024 §7.3.4(3)"),
        VMinCoefficient = 0.03517241379310345,
        CRdcModel = new CRdcModel.Constant(0.18),
        ShearConcreteStrengthLimit = new ShearConcreteStrengthLimit.Unlimited(),
        BarClearSpacingK1 = RecommendedBarClearSpacingK1,
        InclinedBranchStrainLimit = RecommendedInclinedBranchStrainLimit,
        MomentRedistributionLimits = MomentRedistributionLimits.Recommended,
        // 9.2.2(5) NA.
        MinimumShearReinforcementCoefficient = new MinimumShearReinforcementCoefficient.National(0.063),
        BeamLinkSpacingLimits = new BeamLinkSpacingLimits.Recommended(),
        ShearAxialStressK1 =
            new ShearAxialStressK1.Recommended(),
        CotThetaUnderAxialTension = new CotThetaUnderAxialTension.Recommended(),
        BiaxialShearDemand = new BiaxialShearDemand.EachDirectionAlone(),
        SlabMaxSpacing = RecommendedSlabMaxSpacing,
        ColumnMinimumReinforcement = RecommendedColumnMinimumReinforcement,
        BeamMaximumReinforcement = RecommendedMaximumReinforcement,
        ColumnMaximumReinforcement = RecommendedMaximumReinforcement,
        ColumnLinkSpacing = RecommendedColumnLinkSpacing,
        ColumnMinimumBarDiameter = RecommendedColumnMinimumBarDiameter,
        WallMinimumVerticalReinforcement = RecommendedWallMinimumVerticalReinforcement,
        WallMaximumVerticalReinforcement =
            RecommendedWallMaximumVerticalReinforcement,
        LowerPrestressFactor = new LowerPrestressFactor(1.0, 1.0),
        UpperPrestressFactor = new UpperPrestressFactor(1.0, 1.0),
        ServiceabilityStressLimits = ServiceabilityStressLimits.Recommended,
        PrestressBondedCrackControlScheme = new PrestressBondedCrackControlScheme.Ec2Table71N(),
        // Tabel 4.4N NA.
        SimpleCover = new ExposureTable<Length>()
        {
            X0 = Length.FromMillimeters(10),
            XC1 = Length.FromMillimeters(10),
            XC2 = Length.FromMillimeters(20),
            XC3 = Length.FromMillimeters(20),
            XC4 = Length.FromMillimeters(20),
            XD1 = Length.FromMillimeters(30),
            XD2 = Length.FromMillimeters(40),
            XD3 = Length.FromMillimeters(40),
            XS1 = Length.FromMillimeters(30),
            XS2 = Length.FromMillimeters(30),
            XS3 = Length.FromMillimeters(40),
        },
        // Tabel 7.1 NA.
        SimpleCrackWidth = new ExposureTable<Length?>()
        {
            X0 = Length.FromMillimeters(0.4),
            XC1 = Length.FromMillimeters(0.4),
            XC2 = Length.FromMillimeters(0.4),
            XC3 = Length.FromMillimeters(0.4),
            XC4 = Length.FromMillimeters(0.4),
            XD1 = Length.FromMillimeters(0.3),
            XD2 = Length.FromMillimeters(0.2),
            XD3 = Length.FromMillimeters(0.2),
            XS1 = Length.FromMillimeters(0.3),
            XS2 = Length.FromMillimeters(0.3),
            XS3 = Length.FromMillimeters(0.2),
        },
        CrackWidthCoverScaling = CrackWidthCoverScaling.None.Instance,
        ReinforcedCrackWidthCombination = ReinforcedCrackWidthCombination.QuasiPermanentInEveryClass,
        EffectiveTensionDepthFloor = EffectiveTensionDepthFloor.None.Instance,
        // Tabel E.1(2).
        ConcreteGrade = new ExposureTable<(string Grade, bool IsExempted)>()
        {
            // These Danish minimum grades are all flagged true, so they count as required.
            // Compared with EnAnnexEGrades, XC1 drops to C12/15 from C20/25. Every class from XC2
            // to XS3 is raised, with XD2, XD3 and XS3 going up to C40/50. X0 is unchanged at
            // C12/15.
            X0 = ("C12/15", true),
            XC1 = ("C12/15", true),
            XC2 = ("C30/37", true),
            XC3 = ("C30/37", true),
            XC4 = ("C30/37", true),
            XD1 = ("C35/45", true),
            XD2 = ("C40/50", true),
            XD3 = ("C40/50", true),
            XS1 = ("C35/45", true),
            XS2 = ("C35/45", true),
            XS3 = ("C40/50", true),
        },
        MaximumVctEkv = null,
        ConcreteGradeXf = new FreezeThawTable<(string Grade, bool IsExempted)>()
        {
            // The Danish freeze-thaw grades keep XF1 at C30/37, the same as En206XfGrades. XF2 and
            // XF3 rise to C35/45 and XF4 to C40/50. All four flags are true, so the grades count
            // as required.
            XF1 = ("C30/37", true),
            XF2 = ("C35/45", true),
            XF3 = ("C35/45", true),
            XF4 = ("C40/50", true),
        },
        MaximumVctEkvXf = null,
        MinimumCoverDurabilityReference = "DS/EN 1992-1-1 DK NA:2024, Tabel 4.4N NA",
        MaxCrackWidthReference = "DS/EN 1992-1-1 DK NA:2024, Tabel 7.1 NA",
        CrackSafetyFactorReference = "EC2 §7.3.1",
        MinimumConcreteGradeReference = "DS/EN 1992-1-1 DK NA:2024, Tabel E.1(2)",
        MinimumConcreteGradeNote = "",
        MaximumVctEkvReference = "",
        CoverModel = SimpleExposureCoverModel.Instance,
        CrackingModel = FctmCrackingModel.Instance,
    };

    /// <summary>
    /// Finnish NA (SFS-EN 1992-1-1 NA).
    /// </summary>
    public static NationalAnnexProfile Finnish { get; } = new()
    {
        Name = "Finland",
        CountryCode = "FI",
        VersionCode = null,
        GammaConcrete = 1.50,
        GammaSteel = 1.15,
        GammaConcreteAccidental = 1.2,
        GammaSteelAccidental = 1.0,
        AlphaCC = 0.85,
        AlphaCT = 1.0,
        MinimumYieldStrength = Pressure.FromMegapascals(400),
        MaximumYieldStrength = Pressure.FromMegapascals(700),
        CoverTolerance = Length.FromMillimeters(10),
        // SFS-EN NA.6.2.3: strut inclination limit 0.5 ≤ cot θ ≤ 2.5.
        CotThetaMin = 0.5,
        CotThetaMax = 2.5,
        CotThetaFCompressionFlange = RecommendedCotThetaFCompression,
        CotThetaFTensionFlange = RecommendedCotThetaFTension,
        WebFlangeShearK = 0.4,
        IsStructuralClassUsed = true,
        UsesSafetyClassFactor = false,
        // SFS-EN 1992-1-1 NA Table NA.2.
        KFactor = new KFactorCurve(
            LoBreakMm: 300,
            HiBreakMm: 800,
            Lo: 1.20,
            Hi: 0.80),
        // NA 7.3.4(3).
        CrackSpacingK3Model = new CrackSpacingK3Model.Constant(3.4),
        VMinCoefficient = 0.0338,
        CRdcModel = new CRdcModel.Constant(0.18),
        // 17.4(3): FI NA removes the beam-rule shear strength limit.
        ShearConcreteStrengthLimit = new ShearConcreteStrengthLimit.Unlimited(),
        BarClearSpacingK1 = RecommendedBarClearSpacingK1,
        InclinedBranchStrainLimit = RecommendedInclinedBranchStrainLimit,
        // EC2 5.5(5): K6 = 1.0 for class A.
        MomentRedistributionLimits = MomentRedistributionLimits.Recommended with { K6ForClassA = 1.0 },
        // 9.2.2(5).
        MinimumShearReinforcementCoefficient = new MinimumShearReinforcementCoefficient.Recommended(),
        BeamLinkSpacingLimits = new BeamLinkSpacingLimits.Recommended(),
        ShearAxialStressK1 =
            new ShearAxialStressK1.Recommended(),
        CotThetaUnderAxialTension = new CotThetaUnderAxialTension.Recommended(),
        BiaxialShearDemand = new BiaxialShearDemand.EachDirectionAlone(),
        SlabMaxSpacing = RecommendedSlabMaxSpacing,
        ColumnMinimumReinforcement = RecommendedColumnMinimumReinforcement,
        BeamMaximumReinforcement = new MaximumReinforcement.Unlimited(),
        ColumnMaximumReinforcement = new MaximumReinforcement.AreaFraction(0.06),
        ColumnLinkSpacing = new ColumnLinkSpacing.LeastOf(15, Length.FromMillimeters(400)),
        ColumnMinimumBarDiameter = RecommendedColumnMinimumBarDiameter,
        WallMinimumVerticalReinforcement = RecommendedWallMinimumVerticalReinforcement,
        WallMaximumVerticalReinforcement = new WallMaximumVerticalReinforcement.SameAtLaps(0.06),
        LowerPrestressFactor = RecommendedLowerPrestressFactor,
        UpperPrestressFactor = RecommendedUpperPrestressFactor,
        ServiceabilityStressLimits = ServiceabilityStressLimits.Recommended,
        PrestressBondedCrackControlScheme = new PrestressBondedCrackControlScheme.Ec2Table71N(),
        // SFS-EN 1992-1-1 NA, Table 4.4N.
        SimpleCover = new ExposureTable<Length>()
        {
            X0 = Length.FromMillimeters(10),
            XC1 = Length.FromMillimeters(15),
            XC2 = Length.FromMillimeters(20),
            XC3 = Length.FromMillimeters(20),
            XC4 = Length.FromMillimeters(25),
            XD1 = Length.FromMillimeters(35),
            XD2 = Length.FromMillimeters(35),
            XD3 = Length.FromMillimeters(40),
            XS1 = Length.FromMillimeters(35),
            XS2 = Length.FromMillimeters(40),
            XS3 = Length.FromMillimeters(45),
        },
        // Table NA.7.1N (Finnish scheme: nordic limits,
        // the table's X0 value is treated as "-", i.e. EC2's 0.4 mm).
        SimpleCrackWidth = NordicCrackWidth(),
        CrackWidthCoverScaling = CrackWidthCoverScaling.None.Instance,
        ReinforcedCrackWidthCombination = ReinforcedCrackWidthCombination.QuasiPermanentInEveryClass,
        EffectiveTensionDepthFloor = EffectiveTensionDepthFloor.None.Instance,
        ConcreteGrade = EnAnnexEGrades,
        MaximumVctEkv = null,
        ConcreteGradeXf = En206XfGrades,
        MaximumVctEkvXf = null,
        MinimumCoverDurabilityReference = "SFS-EN 1992-1-1 NA, Table 4.4N",
        MaxCrackWidthReference = "EC2 §7.3.1, Table 7.1N",
        CrackSafetyFactorReference = "EC2 §7.3.1",
        MinimumConcreteGradeReference = "EC2, Table E.1N (SFS NA)",
        MinimumConcreteGradeNote = "",
        MaximumVctEkvReference = "",
        CoverModel = SimpleExposureCoverModel.Instance,
        CrackingModel = FctmCrackingModel.Instance,
    };

    /// <summary>
    /// Swedish NA based on EKS 11.
    /// </summary>
    public static NationalAnnexProfile SwedishEks11 { get; } = new()
    {
        Name = "Swedish National Annex (EKS 11)",
        CountryCode = "SE",
        VersionCode = "eks11",
        GammaConcrete = 1.50,
        GammaSteel = 1.15,
        GammaConcreteAccidental = 1.2,
        GammaSteelAccidental = 1.0,
        AlphaCC = 1.0,
        AlphaCT = 1.0,
        MinimumYieldStrength = Pressure.FromMegapascals(400),
        MaximumYieldStrength = Pressure.FromMegapascals(600),
        CoverTolerance = Length.FromMillimeters(10),
        CotThetaMin = 1.0,
        CotThetaMax = 2.5,
        CotThetaFCompressionFlange = RecommendedCotThetaFCompression,
        CotThetaFTensionFlange = RecommendedCotThetaFTension,
        WebFlangeShearK = 0.4,
        IsStructuralClassUsed = false,
        UsesSafetyClassFactor = true,
        KFactor = new KFactorCurve(
            LoBreakMm: 200,
            HiBreakMm: 680,
            Lo: 0.90,
            Hi: 0.50),
        // EKS 11 Avd. D kap. 2.1.1 Allmänt råd 22: k3 = 7·φ / c ≤ 1.0.
        CrackSpacingK3Model = new CrackSpacingK3Model.PhiOverCover("EKS 11 Avd. D kap. 2.1.1 Allmänt råd 22 §"),
        VMinCoefficient = 0.035,
        CRdcModel = new CRdcModel.Constant(0.18),
        ShearConcreteStrengthLimit = new ShearConcreteStrengthLimit.Unlimited(),
        BarClearSpacingK1 = RecommendedBarClearSpacingK1,
        InclinedBranchStrainLimit = RecommendedInclinedBranchStrainLimit,
        MomentRedistributionLimits = MomentRedistributionLimits.Recommended,
        MinimumShearReinforcementCoefficient = new MinimumShearReinforcementCoefficient.Recommended(),
        BeamLinkSpacingLimits = new BeamLinkSpacingLimits.Recommended(),
        ShearAxialStressK1 =
            new ShearAxialStressK1.Recommended(),
        CotThetaUnderAxialTension = new CotThetaUnderAxialTension.Recommended(),
        BiaxialShearDemand = new BiaxialShearDemand.EachDirectionAlone(),
        SlabMaxSpacing = RecommendedSlabMaxSpacing,
        // EKS 11 Avd. D kap. 2.1.1 Allmänt råd 28: As,min = 0.002·Ac.
        ColumnMinimumReinforcement = new ColumnMinimumReinforcement.AreaOnly(0.002, "EKS 11 Avd. D kap. 2.1.1 Allmänt råd 28 §"),
        BeamMaximumReinforcement = new MaximumReinforcement.Unlimited(),
        ColumnMaximumReinforcement = new MaximumReinforcement.Unlimited(),
        ColumnLinkSpacing = RecommendedColumnLinkSpacing,
        ColumnMinimumBarDiameter = RecommendedColumnMinimumBarDiameter,
        WallMinimumVerticalReinforcement = new WallMinimumVerticalReinforcement.WaivedBelowSlenderness(18, 0.001),
        WallMaximumVerticalReinforcement =
            RecommendedWallMaximumVerticalReinforcement,
        LowerPrestressFactor = RecommendedLowerPrestressFactor,
        UpperPrestressFactor = RecommendedUpperPrestressFactor,
        ServiceabilityStressLimits = SwedishStressLimits("EKS 11 Avd. D kap. 2.1.1 Allmänt råd 19 §"),
        PrestressBondedCrackControlScheme =
            new PrestressBondedCrackControlScheme.NationalGeneralCrackWidth(),
        // EKS 11 Table D-1.
        SimpleCover = new ExposureTable<Length>()
        {
            X0 = Length.FromMillimeters(25),
            XC1 = Length.FromMillimeters(20),
            XC2 = Length.FromMillimeters(25),
            XC3 = Length.FromMillimeters(30),
            XC4 = Length.FromMillimeters(30),
            XD1 = Length.FromMillimeters(40),
            XD2 = Length.FromMillimeters(45),
            XD3 = Length.FromMillimeters(50),
            XS1 = Length.FromMillimeters(40),
            XS2 = Length.FromMillimeters(45),
            XS3 = Length.FromMillimeters(50),
        },
        // EKS 11 Table D-2.
        SimpleCrackWidth = new ExposureTable<Length?>()
        {
            X0 = Length.FromMillimeters(0.4),
            XC1 = Length.FromMillimeters(0.4),
            XC2 = Length.FromMillimeters(0.3),
            XC3 = Length.FromMillimeters(0.3),
            XC4 = Length.FromMillimeters(0.3),
            XD1 = Length.FromMillimeters(0.2),
            XD2 = Length.FromMillimeters(0.2),
            XD3 = Length.FromMillimeters(0.2),
            XS1 = Length.FromMillimeters(0.2),
            XS2 = Length.FromMillimeters(0.2),
            XS3 = Length.FromMillimeters(0.2),
        },
        CrackWidthCoverScaling = CrackWidthCoverScaling.None.Instance,
        ReinforcedCrackWidthCombination = ReinforcedCrackWidthCombination.QuasiPermanentInEveryClass,
        EffectiveTensionDepthFloor = EffectiveTensionDepthFloor.None.Instance,
        // SS-EN 206:2013 Tabell F.1 (recommendation only).
        ConcreteGrade = new ExposureTable<(string Grade, bool IsExempted)>()
        {
            // The grades match EnAnnexEGrades cell for cell, but every flag is false, so each
            // grade counts only as a recommendation. The MinimumConcreteGradeNote set further down
            // gives the reason shown to users. The EKS 12 and BFS profiles inherit this table
            // unchanged through `with`, and only change the note text.
            X0 = ("C12/15", false),
            XC1 = ("C20/25", false),
            XC2 = ("C25/30", false),
            XC3 = ("C30/37", false),
            XC4 = ("C30/37", false),
            XD1 = ("C30/37", false),
            XD2 = ("C30/37", false),
            XD3 = ("C35/45", false),
            XS1 = ("C30/37", false),
            XS2 = ("C35/45", false),
            XS3 = ("C35/45", false),
        },
        // SS 137003:2015 Tabell 8a.
        MaximumVctEkv = new ExposureTable<double?>()
        {
            X0 = null,
            XC1 = 0.9,
            XC2 = 0.6,
            XC3 = 0.55,
            XC4 = 0.55,
            XD1 = 0.45,
            XD2 = 0.45,
            XD3 = 0.4,
            XS1 = 0.45,
            XS2 = 0.45,
            XS3 = 0.4,
        },
        ConcreteGradeXf = new FreezeThawTable<(string Grade, bool IsExempted)>()
        {
            // The same four grades as En206XfGrades, with false flags, for the same reason as the
            // Swedish ExposureTable above. The Swedish profile pairs this table with
            // MaximumVctEkvXf, whose limits fall from 0.6 for XF1 to 0.45 for XF4. No other
            // profile sets those limits.
            XF1 = ("C30/37", false),
            XF2 = ("C25/30", false),
            XF3 = ("C30/37", false),
            XF4 = ("C30/37", false),
        },
        MaximumVctEkvXf = new FreezeThawTable<double?>()
        {
            XF1 = 0.6,
            XF2 = 0.55,
            XF3 = 0.50,
            XF4 = 0.45,
        },
        MinimumCoverDurabilityReference = "EKS 11, Table D-1",
        MaxCrackWidthReference = "EKS 11, Table D-2",
        CrackSafetyFactorReference = "EKS 11, Table D-3",
        MinimumConcreteGradeReference = "SS-EN 206:2013 Tabell F.1",
        MinimumConcreteGradeNote = "EKS 11 §42 rejects EN 1992-1-1 Annex E.\nTherefore this is only a recommendation, not a requirement.",
        MaximumVctEkvReference = "SS 137003:2015 Tabell 8a",
        CoverModel = SwedishRuleMapCoverModel.Instance,
        CrackingModel = Fctk005OverZetaCrackingModel.Instance,
    };

    /// <summary>
    /// Swedish NA based on EKS 12.
    /// </summary>
    public static NationalAnnexProfile SwedishEks12 { get; } = SwedishEks11 with
    {
        Name = "Swedish National Annex (EKS 12)",
        VersionCode = "eks12",
        MinimumCoverDurabilityReference = "EKS 12, Table D-1",
        MaxCrackWidthReference = "EKS 12, Table D-2",
        CrackSafetyFactorReference = "EKS 12, Table D-3",
        MinimumConcreteGradeNote =
            "EKS 12 §42 rejects EN 1992-1-1 Annex E.\nTherefore this is only a recommendation, not a requirement.",
        // EKS 12 Avd. D kap. 2.1.1 Allmänt råd 22 (k3 = 7φ/c, ≤ 1.0).
        CrackSpacingK3Model = new CrackSpacingK3Model.PhiOverCover("EKS 12 Avd. D kap. 2.1.1 Allmänt råd 22 §"),
        // EKS 12 Avd. D kap. 2.1.1 Allmänt råd 19.
        ServiceabilityStressLimits = SwedishStressLimits("EKS 12 Avd. D kap. 2.1.1 Allmänt råd 19 §"),
        // EKS 12 Avd. D kap. 2.1.1 Allmänt råd 28.
        ColumnMinimumReinforcement = new ColumnMinimumReinforcement.AreaOnly(0.002, "EKS 12 Avd. D kap. 2.1.1 Allmänt råd 28 §"),
    };

    /// <summary>
    /// Swedish NA based on BFS 2024:6 / SIS NA 2025.
    /// </summary>
    // BFS 2024:6 replicates EKS 11/12 numerically: k3 = 7φ/c, k_σc = 1.0
    // and As,min = 0.002·Ac.
    public static NationalAnnexProfile SwedishBfs2024_6 { get; } = SwedishEks12 with
    {
        Name = "Swedish National Annex (BFS 2024:6 / SIS NA 2025)",
        VersionCode = "bfs2024_6",
        // EN 1992-1-1 Annex E is informative and BFS 2024:6 makes no choice on it.
        MinimumCoverDurabilityReference = "BFS 2024:6 (as EKS 12, Table D-1)",
        MaxCrackWidthReference = "BFS 2024:6 (as EKS 12, Table D-2)",
        CrackSafetyFactorReference = "BFS 2024:6 (as EKS 12, Table D-3)",
        MinimumConcreteGradeNote =
            "EN 1992-1-1 Annex E is informative, and BFS 2024:6 makes no choice on it.\n" +
            "Therefore this is only a recommendation, not a requirement.",
        CrackSpacingK3Model =
            new CrackSpacingK3Model.PhiOverCover("BFS 2024:6 (k3 = 7φ/c as EKS 11 Avd. D kap. 2.1.1 Allmänt råd 22 §)"),
        ServiceabilityStressLimits = SwedishStressLimits(
            "BFS 2024:6 (k3 = 1,0 as EKS 11 Avd. D kap. 2.1.1 Allmänt råd 19 §)"),
        // As,min = 0.002·Ac, as EKS 11.
        ColumnMinimumReinforcement = new ColumnMinimumReinforcement.AreaOnly(
            0.002,
            "BFS 2024:6 (As,min = 0,002Ac as EKS 11 Avd. D kap. 2.1.1 Allmänt råd 28 §)"),
    };

    /// <summary>
    /// Short helper that returns Length.FromMillimeters(mm). UnitsNet.Length is the same type as
    /// the Length imported by the using directive, so Mm(0.4) equals Length.FromMillimeters(0.4).
    /// It is a static method, so NordicCrackWidth can call it while the Finnish property
    /// initializer runs, even though the helper is declared further down.
    /// </summary>
    private static UnitsNet.Length Mm(double mm) => UnitsNet.Length.FromMillimeters(mm);

    /// <summary>
    /// Helper that returns Pressure.FromMegapascals(mpa). For example, MPa(65) gives the same
    /// Pressure as the Norwegian ShearConcreteStrengthLimit argument written out in full.
    /// </summary>
    private static UnitsNet.Pressure MPa(double mpa) => Pressure.FromMegapascals(mpa);

    /// <summary>
    /// The Danish profile sets GammaConcrete to 1.45 here, where the other profiles set 1.50. A
    /// const is a compile-time value, so the Danish initializer above can read it safely, even
    /// though the declaration comes later. A static readonly field in the same place would still
    /// hold 0 when that initializer ran.
    /// </summary>
    private const double DanishGammaConcrete = 1.45;

    /// <summary>
    /// Copies ServiceabilityStressLimits.Recommended and replaces only K3Steel, setting it to
    /// AnnexChoice(1.0, citation). All other limits keep the recommended values. Each Swedish
    /// version needs its own citation but the same factor of 1.0, so the citation is a parameter.
    /// It is called once for EKS 11, once for EKS 12 and once for BFS 2024:6, and each call builds
    /// a separate copy.
    /// </summary>
    private static ServiceabilityStressLimits SwedishStressLimits(string k3Citation) =>
        ServiceabilityStressLimits.Recommended with
        {
            K3Steel = new SteelStressLimitFactor.AnnexChoice(1.0, k3Citation),
        };

    /// <summary>
    /// Builds a new table on each call, and only the Finnish profile calls it. Compared with the
    /// Danish inline table, XC2 to XC4 are 0.3 mm here instead of 0.4 mm, and XS2 is 0.2 mm instead
    /// of 0.3 mm. The other classes match. X0 holds 0.4 mm, the value the Finnish comment gives for
    /// the table's blank X0 cell.
    /// </summary>
    private static ExposureTable<Length?> NordicCrackWidth()
        => new()
        {
            X0 = Mm(0.4),
            XC1 = Mm(0.4),
            XC2 = Mm(0.3),
            XC3 = Mm(0.3),
            XC4 = Mm(0.3),
            XD1 = Mm(0.3),
            XD2 = Mm(0.2),
            XD3 = Mm(0.2),
            XS1 = Mm(0.3),
            XS2 = Mm(0.2),
            XS3 = Mm(0.2),
        };
}

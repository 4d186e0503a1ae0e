/*
 * Answers each national-annex query from one NationalAnnexProfile, mostly by forwarding a single
 * profile field, with a few members combining several. Minimum cover uses the profile's simple
 * cover table when it has one. Otherwise it uses the cover model, with default durability inputs
 * and reinforcing steel. Crack width limits come from the cover model and may then be scaled by a
 * cover factor, which compares each stated nominal cover with its modelled c_min,dur. Cracking
 * stress first asks the cover model for the crack safety factor and then hands it to the cracking
 * model. The instance keeps no state beyond the profile it was built with.
 */
using System.Diagnostics;
using ZalroNo.DesignCodes.Eurocode2.Durability;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

/// <summary>
/// A national annex built from a <see cref="NationalAnnexProfile"/>, which is data.
/// </summary>
public sealed class DataDrivenNationalAnnex(NationalAnnexProfile profile) : IEurocode2NationalAnnex
{
    public NationalAnnexProfile Profile => profile;

    #region Identity

    public string Name => profile.Name;

    public string CountryCode => profile.CountryCode;

    public string NaVersionCode => profile.VersionCode;

    #endregion

    #region Flat factors

    public double GammaConcrete => profile.GammaConcrete;

    public double GammaSteel => profile.GammaSteel;

    public double GammaConcreteAccidental => profile.GammaConcreteAccidental;

    public double GammaSteelAccidental => profile.GammaSteelAccidental;

    public double AlphaCC => profile.AlphaCC;

    public double AlphaCT => profile.AlphaCT;

    #endregion

    #region Reinforcement stress and ratio limits

    public Pressure MinimumYieldStrength => profile.MinimumYieldStrength;

    public Pressure MaximumYieldStrength => profile.MaximumYieldStrength;

    public Length CoverTolerance => profile.CoverTolerance;

    public double CotThetaMin => profile.CotThetaMin;

    public double CotThetaMax => profile.CotThetaMax;

    /// <summary>
    /// The profile's prestressed limit is optional; when it is null, the ordinary CotThetaMax
    /// applies to prestressed members as well.
    /// </summary>
    public double CotThetaMaxPrestressed => profile.CotThetaMaxPrestressed ?? profile.CotThetaMax;

    public CotThetaFRange CotThetaFCompressionFlange => profile.CotThetaFCompressionFlange;

    public CotThetaFRange CotThetaFTensionFlange => profile.CotThetaFTensionFlange;

    public double WebFlangeShearK => profile.WebFlangeShearK;

    public bool IsStructuralClassUsed => profile.IsStructuralClassUsed;

    public bool UsesSafetyClassFactor => profile.UsesSafetyClassFactor;

    #endregion

    #region Stress increase / Prestressing safety factor

    public Pressure GetUnbondedTendonStressIncrease() => profile.UnbondedTendonStressIncrease;

    public double GetPrestressingSteelSafetyFactor() => profile.PrestressingSteelSafetyFactor;

    public PrestressBondedCrackControlScheme PrestressBondedCrackControlScheme => profile.PrestressBondedCrackControlScheme;

    public SlabMaxSpacing SlabMaxSpacing => profile.SlabMaxSpacing;

    public ColumnMinimumReinforcement ColumnMinimumReinforcement => profile.ColumnMinimumReinforcement;

    #endregion

    #region Beam/Column/Wall reinforcement

    public MaximumReinforcement BeamMaximumReinforcement => profile.BeamMaximumReinforcement;

    public MaximumReinforcement ColumnMaximumReinforcement => profile.ColumnMaximumReinforcement;

    public ColumnLinkSpacing ColumnLinkSpacing => profile.ColumnLinkSpacing;

    public Length ColumnMinimumBarDiameter => profile.ColumnMinimumBarDiameter;

    public WallMinimumVerticalReinforcement WallMinimumVerticalReinforcement => profile.WallMinimumVerticalReinforcement;

    public WallMaximumVerticalReinforcement WallMaximumVerticalReinforcement => profile.WallMaximumVerticalReinforcement;

    #endregion

    #region Prestress factors / Serviceability stress limits

    public LowerPrestressFactor LowerPrestressFactor => profile.LowerPrestressFactor;

    public ServiceabilityStressLimits ServiceabilityStressLimits => profile.ServiceabilityStressLimits;

    public UpperPrestressFactor UpperPrestressFactor => profile.UpperPrestressFactor;

    public string MaxCrackWidthReference => profile.MaxCrackWidthReference;

    public string CrackSafetyFactorReference => profile.CrackSafetyFactorReference;

    #endregion

    #region Durability labels

    public string MinimumConcreteGradeReference => profile.MinimumConcreteGradeReference;

    public string MinimumConcreteGradeNote => profile.MinimumConcreteGradeNote;

    public string MaximumVctEkvReference => profile.MaximumVctEkvReference;

    public string CrackingStressFormulaLabel => profile.CrackingModel.FormulaLabel;

    public string CrackingStressPlainLabel => profile.CrackingModel.PlainLabel;

    #endregion

    #region Strength mathematics

    public CrackingStressForm CrackingStressForm => profile.CrackingModel.Form;

    public double GetKFactor(Length height) => profile.KFactor.Evaluate(height);

    public double GetCrackSpacingK3(Length phi, Length cover) => profile.CrackSpacingK3Model.Evaluate(phi, cover);

    public CrackSpacingK3Model CrackSpacingK3Model => profile.CrackSpacingK3Model;

    /// <summary>
    /// Computes coefficient × k^1.5 × √fck, where fck has first passed through the profile's shear
    /// strength limit and is read in megapascals. For example, coefficient 0.035, k = 2 and a
    /// limited fck of 25 MPa give 0.035 × 2.828 × 5 ≈ 0.495.
    /// </summary>
    public double GetVMin(double k, Pressure fck) =>
        profile.VMinCoefficient *
            Math.Pow(k, 1.5) *
            Math.Sqrt(profile.ShearConcreteStrengthLimit.Apply(fck).Megapascals)
        ;

    public double VMinCoefficient => profile.VMinCoefficient;

    public ShearConcreteStrengthLimit ShearConcreteStrengthLimit => profile.ShearConcreteStrengthLimit;

    #endregion

    public BarClearSpacingK1 BarClearSpacingK1 => profile.BarClearSpacingK1;

    public InclinedBranchStrainLimit InclinedBranchStrainLimit => profile.InclinedBranchStrainLimit;

    public MomentRedistributionLimits MomentRedistributionLimits => profile.MomentRedistributionLimits;

    public MinimumShearReinforcementCoefficient MinimumShearReinforcementCoefficient => profile.MinimumShearReinforcementCoefficient;

    public BeamLinkSpacingLimits BeamLinkSpacingLimits => profile.BeamLinkSpacingLimits;

    public ShearAxialStressK1 ShearAxialStressK1 => profile.ShearAxialStressK1;

    public CotThetaUnderAxialTension CotThetaUnderAxialTension => profile.CotThetaUnderAxialTension;

    public BiaxialShearDemand BiaxialShearDemand => profile.BiaxialShearDemand;

    public CRdcModel CRdcModel => profile.CRdcModel;

    /// <summary>
    /// γ_C is a parameter rather than GammaConcrete, so the caller chooses which partial factor
    /// divides the model's base value.
    /// </summary>
    public double GetCRdc(double gammaConcrete, ShearAggregate aggregate) => profile.CRdcModel.Evaluate(gammaConcrete, aggregate);

    #region Durability

    public Length GetMinimumCover(ExposureClass exposureClass)
    {
        // A simple cover table, when the profile has one, takes precedence and the cover model is
        // not consulted.
        if (profile.SimpleCover is { } table)
        {
            return table.For(exposureClass);
        }

        // Without caller inputs, the cover model is queried with default DurabilityInputParameters
        // and reinforcing steel, and the profile itself is passed along.
        CoverDurability durability = profile.CoverModel.MinimumCoverDurability(exposureClass, new DurabilityInputParameters(), SteelType.Reinforcing, profile);
        // Only a Modelled result carries a c_min,dur. Any other outcome throws
        // InvalidOperationException naming the result type and the profile.
        return durability is CoverDurability.Modelled modelled
            ? modelled.CMinDur
            : throw new InvalidOperationException($"Reinforcing c_min,dur must be Modelled but was {durability.GetType().Name} for '{profile.Name}'.");
    }

    public Pressure GetCrackingStress(Pressure fctm, Pressure fctk_005, ExposureClass exposureClass, DurabilityInputParameters durability)
    {
        // θk is derived from the same exposure class and durability inputs as the stress, so the
        // cracking model always sees a factor matched to them.
        double θk = GetCrackSafetyFactor(exposureClass, durability);
        return profile.CrackingModel.CrackingStress(fctm, fctk_005, θk);
    }

    #region NA.2
    /// <remarks>Profile-driven: an exposure ladder with one per-class maximum.</remarks>
    public Length? GetMaxCrackWidth(ExposureClass exposureClass) => profile.SimpleCrackWidth.For(exposureClass);
    #endregion

    /// <summary>
    /// Returns the grade together with the flag the profile's table reports for that class.
    /// </summary>
    public (string Grade, bool HadFlag) GetMinimumConcreteGrade(ExposureClass exposureClass) => profile.ConcreteGrade.For(exposureClass);

    /// <summary>
    /// Returns null when the profile has no w/c table at all, as well as whenever the table itself
    /// yields null.
    /// </summary>
    public double? GetMaximumVctEkv(ExposureClass exposureClass) => profile.MaximumVctEkv?.For(exposureClass);

    public (string Grade, bool HadFlag) GetMinimumConcreteGrade(FreezeThawClass freezeThawClass) => profile.ConcreteGradeXf.For(freezeThawClass);

    public double? GetMaximumVctEkv(FreezeThawClass freezeThawClass) => profile.MaximumVctEkvXf?.For(freezeThawClass);

    /// <summary>Minimum cover indexed by freeze/thaw class (XF1–XF4). Deferred – not determined.</summary>
    public Length? GetMinimumCover(FreezeThawClass freezeThawClass) => null;

    /// <summary>Maximum crack width indexed by freeze/thaw class (XF1–XF4). Deferred – not determined.</summary>
    public Length? GetMaxCrackWidth(FreezeThawClass freezeThawClass) => null;

    /// <summary>
    /// The cover model receives the profile back, so it can read other annex values while it works.
    /// </summary>
    public CoverDurability GetMinimumCoverDurability(ExposureClass exposureClass, DurabilityInputParameters durability, SteelType steelType) =>
        profile.CoverModel.MinimumCoverDurability(exposureClass, durability, steelType, profile);

    /// <summary>
    /// Unlike the one-argument overload, which reads the profile's simple crack-width table, this
    /// overload asks the cover model with the caller's durability inputs.
    /// </summary>
    public Length? GetMaxCrackWidth(ExposureClass exposureClass, DurabilityInputParameters durability) =>
        profile.CoverModel.MaxCrackWidth(exposureClass, durability, profile);
    #endregion

    #region CrackWidth
    public CrackWidthCoverScaling CrackWidthCoverScaling => profile.CrackWidthCoverScaling;

    public ExposureTable<ReinforcedCrackWidthCombination> ReinforcedCrackWidthCombination => profile.ReinforcedCrackWidthCombination;

    public EffectiveTensionDepthFloor EffectiveTensionDepthFloor => profile.EffectiveTensionDepthFloor;

    /// <summary>
    /// If the profile does no cover scaling, the result is NotScaled. A cover ratio scales only
    /// when it applies to this exposure class and column, and only then are the covers compared.
    /// </summary>
    public CrackWidthCoverFactor GetCrackWidthCoverFactor(ExposureClass exposureClass, DurabilityInputParameters durability, MemberNominalCovers covers, CrackWidthColumn column)
    {
        return profile.CrackWidthCoverScaling.Match
        (
            _ => CrackWidthCoverFactor.NotScaled.Instance,
            ratio => ratio.Scales(exposureClass, column)
                ? CoverFactor(ratio, exposureClass, durability, covers)
                : CrackWidthCoverFactor.NotScaled.Instance
        );
    }

    public Length? GetMaxCrackWidth(ExposureClass exposureClass, DurabilityInputParameters durability, MemberNominalCovers covers)
    {
        // With no tabulated width there is nothing to scale, so the result is null and no cover
        // factor is computed.
        if (GetMaxCrackWidth(exposureClass, durability) is not { } tableWidth)
        {
            return null;
        }

        // Only the middle arm changes the width, multiplying the table width by the factor's
        // value. The other two arms return the table width unchanged. This overload always reads
        // the reinforced-or-unbonded column.
        return GetCrackWidthCoverFactor(exposureClass, durability, covers, CrackWidthColumn.ReinforcedOrUnbonded).Match
        (
            _ => tableWidth,
            factor => tableWidth * factor.Value,
            _ => tableWidth
        );
    }

    /// <summary>
    /// Each stated nominal cover is turned into a Scaled factor against its own modelled c_min,dur,
    /// capped by the ratio's cap, and the smallest factor value is kept.
    /// </summary>
    private CrackWidthCoverFactor CoverFactor(CrackWidthCoverScaling.CoverRatio ratio, ExposureClass exposureClass, DurabilityInputParameters durability, MemberNominalCovers covers)
    {
        CrackWidthCoverFactor.Scaled? maximum = null;
        // Reinforcing is checked before prestressing. If reinforcing cannot be modelled, the
        // method returns before the prestressing cover is looked at.
        foreach ((SteelType steel, Length? cover) in new (SteelType, Length?)[] { (SteelType.Reinforcing, covers.Reinforcing), (SteelType.Prestressing, covers.Prestressing) })
        {
            if (cover is not { } nominal)
            {
                // A steel type without a nominal cover on this member plays no part in the factor.
                continue;
            }

            switch (GetMinimumCoverDurability(exposureClass, durability, steel))
            {
                case CoverDurability.NotModelled notModelled:
                    // A single unmodelled steel makes the whole factor NotDetermined, even when
                    // the other steel already produced a scaled value.
                    return new CrackWidthCoverFactor.NotDetermined(notModelled.Reason);
                case CoverDurability.Modelled modelled:
                    CrackWidthCoverFactor.Scaled scaled = new(nominal, modelled.CMinDur, modelled.Reference, steel, ratio.Cap);
                    // Keeps the smaller value. For example, factors 1.2 for reinforcing and 0.9
                    // for prestressing leave 0.9.
                    if (maximum is null || scaled.Value < maximum.Value)
                    {
                        maximum = scaled;
                    }
                    continue;
            }
        }

        // If both covers are null, no factor was built and UnreachableException is thrown.
        return maximum ?? throw new UnreachableException("MemberNominalCovers holds at least one cover.");
    }
    #endregion
    #region crack safety factor
    /// <summary>
    /// Comes from the cover model, with the same inputs that GetCrackingStress forwards.
    /// </summary>
    public double GetCrackSafetyFactor(ExposureClass exposureClass, DurabilityInputParameters durability) =>
        profile.CoverModel.CrackSafetyFactor(exposureClass, durability);
    #endregion
}

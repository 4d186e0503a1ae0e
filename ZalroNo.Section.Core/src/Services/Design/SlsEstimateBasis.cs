using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Eurocode2.Versions;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DesignCodes;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>The SLS inputs for a crack-width estimate, read off the current application state:
/// the SLS load cases, the evaluated crack-width limit state (and its companion), the material
/// values and the allowable crack width.</summary>
/// <remarks><see cref="Cases"/> are the state's SLS load combinations, each reduced to its limit
/// state and its moment about the x axis.</remarks>
public sealed record SlsEstimateBasis
{
    public required IReadOnlyList<SlsEstimateCase> Cases { get; init; }
    public required LimitState CrackWidthLimitState { get; init; }
    public required LimitState? CrackWidthCompanionLimitState { get; init; }
    public required double CrackingStress_MPa { get; init; }
    public required double Fctm_MPa { get; init; }
    public required double Fck_MPa { get; init; }
    public required double Ecm_MPa { get; init; }
    public required double Es_MPa { get; init; }
    public required BondCondition Bond { get; init; }
    public required CrackWidthStrainLevel CrackWidthStrainLevel { get; init; }
    public required bool CharacteristicCompressionLimitApplies { get; init; }
    public required AllowableCrackWidth MaxCrackWidth { get; init; }
    public required IEurocode2Version Version { get; init; }
    public required IEurocode2NationalAnnex NationalAnnex { get; init; }

    /// <summary><see langword="null"/> for a slab or a prestressed section, when there are no SLS
    /// combinations, or when any SLS combination carries an axial force or a moment about the y axis.</summary>
    public static SlsEstimateBasis? Resolve(ApplicationState state, Eurocode2DesignCode designCode, IEurocode2NationalAnnex na)
    {
        // Slabs and prestressed sections have no basis.
        if (state.IsSlab || state.Prestressing.IsPrestressed)
            return null;

        // Materialized once because the cases are counted, scanned twice and projected below.
        var cases = state.GetAllLoadCombinationsWithResults()
            .Where(lc => lc.LimitState.IsSls())
            .ToList();
        // No SLS combinations means there is nothing to estimate, so there is no basis.
        if (cases.Count == 0)
            return null;

        // The estimate covers uniaxial bending about x only: any case with an axial force or a
        // moment about y refuses the basis.
        if (cases.Any(lc => !ForceRegime.IsNoDemand(lc.N_kN) || !ForceRegime.IsNoDemand(lc.My_kNm)))
            return null;

        // The regime depends on both the national annex and the exposure class. It supplies the
        // code-prescribed combination and its companion.
        var regime = ReinforcedCrackWidthCombinations.For(na, state.ExposureClassParameters.ExposureClass);
        LimitState codePrescribed = regime.CodePrescribed;

        // The evaluated crack-width combination: the override setting's choice, given whether any
        // case uses the code-prescribed combination.
        var setting = state.DesignCheckSettings.Overrides(OverridableCheck.CrackWidth).EvaluatedCombination;
        // The second argument tells the setting whether any SLS case actually uses the
        // code-prescribed combination.
        LimitState evalLimitState = setting.Resolve(
            codePrescribed,
            cases.Any(lc => lc.LimitState == codePrescribed));

        var grade = state.Concrete.Grade;
        double fctm = grade.Fctm_MPa.Value;
        // The exposure is resolved once and feeds both the cracking criterion and the XD/XF/XS
        // compression flag.
        var exposure = EngineInputs.ExposureOf(state.ExposureClassParameters, na);

        // Cases keep the order of the filtered combinations. Only Mx is carried, because every
        // case was required above to show no axial force and no moment about y.
        return new SlsEstimateBasis
        {
            Cases = cases
                .Select(lc => new SlsEstimateCase(lc.LimitState, lc.Mx_kNm))
                .ToList(),
            CrackWidthLimitState = evalLimitState,
            CrackWidthCompanionLimitState = SectionCheckEngine.CompanionEvaluatedAlongside(
                regime.Companion, codePrescribed, evalLimitState, setting),
            CrackingStress_MPa = SectionCheckEngine.CrackingCriterion(na, exposure, grade, null).Criterion.Megapascals,
            Fctm_MPa = fctm,
            Fck_MPa = grade.Fck_MPa,
            Ecm_MPa = designCode.Version.SecantModulus(grade).Value.Megapascals,
            Es_MPa = DesignCheckService.ReinforcementEs(state).Megapascals,
            Bond = DesignCheckService.ReinforcementBond(state),
            CrackWidthStrainLevel = state.DesignCheckSettings.CrackWidthStrainLevel,
            CharacteristicCompressionLimitApplies = exposure.IsXdXfOrXs,
            MaxCrackWidth = DesignCheckService.GetEffectiveMaxCrackWidth(state, na),
            Version = designCode.Version,
            NationalAnnex = na,
        };
    }
}

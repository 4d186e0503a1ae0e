using ZalroNo.DesignCodes.Reinforcement;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.Parameters;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.NumericExtensions;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// The approximate SLS stage one of <see cref="DesignCheckService"/> reads for a rectangular design.
/// Each SLS load case is reinforced with the design's longitudinal bars and solved once by <see cref="EC2SlsEstimator"/>; the
/// uncracked section is tried against the cracking stress and, where it cracks, replaced by the cracked section. So one solve per
/// case serves all three SLS checks that case drives: the crack width (§7.3), the concrete compression cap (§7.2(2)) and the
/// reinforcement stress cap (§7.2(5)).
/// </summary>
/// <remarks>
/// <list type="bullet">
/// <item>Here the candidate's reinforcement — changed rebar, changed cover — reaches the solve.</item>
/// <item>The geometry is the candidate's own rectangle.</item>
/// <item>A non-rectangular design has no estimate at all.</item>
/// </list>
/// </remarks>
public static class SlsEstimate
{
    /// <returns>
    /// The stage-one utilizations for the rectangular design <paramref name="candidate"/>: the reinforcement stress cap, the
    /// compression cap and the crack width, in that order.
    /// <list type="bullet">
    /// <item><see cref="DesignCheckType.SlsSteelStress"/> — the worst characteristic case's |σs|,max over k3·fyk.</item>
    /// <item><see cref="DesignCheckType.SlsConcreteStress"/> — the worst characteristic case's σc,max over k1·fck; present only where
    /// the basis says the limit applies (see <see cref="SlsEstimateBasis.CharacteristicCompressionLimitApplies"/>).</item>
    /// <item><see cref="DesignCheckType.SlsCrackWidth"/> — the worst case's crack width over its limit. <c>0.0</c> when no basis case cracks.</item>
    /// </list>
    /// Each is <see cref="Deflated"/> on the way out, stating it low by a margin.
    /// Empty when there is no SLS product, <paramref name="section"/> is a <c>PrestressedSection</c>, the candidate is not rectangular,
    /// or there is no reinforcement — exactly the cases the estimate does not cover.
    /// </returns>
    public static IReadOnlyList<(DesignCheckType Type, double Utilization)> Utilizations(
        ApplicationState candidate,
        ConcreteSection section,
        DesignContext ctx)
    {
        var sls = ctx.Sls;
        if (sls is null) return Array.Empty<(DesignCheckType, double)>();
        // Prestressed sections always get no estimate, whatever the geometry.
        if (section is PrestressedSection) return Array.Empty<(DesignCheckType, double)>();

        // The candidate's own geometry, not the basis'.
        if (candidate.Geometry is not RectangularGeometryState rect) return Array.Empty<(DesignCheckType, double)>();

        // Every current longitudinal bar, with the catalogue area for its diameter.
        var estimatedBars = candidate.Reinforcement.Bars
            .Select(b => new EstimatedBar(b.Y, ReinforcementBarCatalog.BarAreaMm2(b.Diameter), b.Diameter))
            .ToList();

        // No bars, no estimate.
        if (estimatedBars.Count == 0) return Array.Empty<(DesignCheckType, double)>();

        // One solve per SLS load case, shared by the reads below: only the load differs between them.
        var solved = new Dictionary<SlsEstimateCase, CaseSolve>();
        CaseSolve SolveCase(SlsEstimateCase c)
        {
            if (!solved.TryGetValue(c, out var s))
            {
                // The dictionary key is a record struct, so cases with the same limit state and
                // moment share one solve. 120 kNm becomes 1.2e8 N·mm.
                s = solved[c] = new CaseSolve(new SlsEstimateInputs
                {
                    B_mm = rect.Width, H_mm = rect.Height, Bars = estimatedBars,
                    M_Ed_Nmm = c.M_Ed_kNm * 1e6,
                    Es_MPa = sls.Es_MPa,
                    Ecm_MPa = sls.Ecm_MPa
                });
            }
            return s;
        }

        // The SLS states of one limit-state kind; null where any of its solves fails.
        List<SlsSectionState>? StatesOf(LimitState limitState)
        {
            var states = new List<SlsSectionState>();
            foreach (var c in sls.Cases)
            {
                if (c.LimitState != limitState) continue;
                // Cracking here is judged against fctm, not the CrackingStress_MPa the crack width
                // check uses.
                var s = SolveCase(c).At(sls.Fctm_MPa);
                // One failed solve drops both characteristic checks, not just that case.
                if (s is null) return null;
                states.Add(s);
            }
            return states;
        }

        // These coefficients follow the design code's annex. The crack width check reads
        // sls.NationalAnnex instead.
        var coefficients = StressLimitCoefficients.For(ctx.DesignCode.NationalAnnex);
        var result = new List<(DesignCheckType Type, double Utilization)>();

        var states = StatesOf(LimitState.SLS_Characteristic);
        // Without characteristic cases neither the steel stress nor the compression check is
        // reported.
        if (states is not null && states.Count > 0)
        {
            result.Add((DesignCheckType.SlsSteelStress,
                Deflated(states.Max(s => s.MaxAbsSteel_MPa) / (coefficients.K3Steel.Value * ctx.F_yk_MPa), 0.05)));

            if (sls.CharacteristicCompressionLimitApplies)
                result.Add((DesignCheckType.SlsConcreteStress,
                    Deflated(states.Max(s => s.SigmaC_MPa) / (coefficients.K1Characteristic * sls.Fck_MPa), 0.05)));
        }

        // Crack width — which limit applies is the basis's to decide (SlsEstimateBasis.MaxCrackWidth).
        var crack = CrackWidthUtilization(candidate, section, rect, sls, SolveCase);
        // A null result leaves the crack width out, so the list holds at most steel stress,
        // compression and crack width, in that order.
        if (crack is { } u) result.Add((DesignCheckType.SlsCrackWidth, u));

        return result;
    }

    /// <summary>The utilization stated low by <paramref name="margin"/>.</summary>
    private static double Deflated(double raw, double margin) => raw / (1.0 + margin);

    private static double? CrackWidthUtilization(
        ApplicationState candidate,
        ConcreteSection section,
        RectangularGeometryState rect,
        SlsEstimateBasis sls,
        Func<SlsEstimateCase, CaseSolve> solve)
    {
        var basisLimit = sls.MaxCrackWidth;
        if (basisLimit is null) return null;

        // A stated limit is used as is; a cover-dependent one is re-read for the candidate's own cover.
        var limit = basisLimit.Match<AllowableCrackWidth>(
            stated => stated,
            _ => CandidateWMax(candidate, sls),
            _ => CandidateWMax(candidate, sls));

        // Cracking is judged here against CrackingStress_MPa across every case of every limit
        // state. Where none cracks, the result is an unscaled 0.0 rather than a dropped check.
        if (!sls.Cases.Any(c => solve(c).Cracks(sls.CrackingStress_MPa))) return 0.0;

        var cases = sls.Cases.Where(c => c.LimitState == sls.CrackWidthLimitState).ToList();
        // Without a case of the crack width limit state the check is dropped entirely, even if
        // companion cases exist. Where the companion kind equals the main one, cases appear twice,
        // which leaves the maximum unchanged.
        if (cases.Count == 0) return null;
        cases.AddRange(sls.Cases.Where(c => c.LimitState == sls.CrackWidthCompanionLimitState));

        var worst = 0.0;
        foreach (var c in cases)
        {
            var state = solve(c).Cracked;
            // One failed cracked solve drops the whole crack width check, not just this case.
            if (state is null) return null;
            // A case with no tensile bar stress adds nothing. If every case is skipped, worst
            // stays 0.0.
            if (state.MaxTensileSteel_MPa <= 0.0) continue;

            var parameters = CrackParameters(section, rect, sls, state);
            // One failed tension frame also drops the whole check.
            if (parameters is null) return null;

            var check = EC2CrackWidthChecker.Check(sls.Version, sls.NationalAnnex, parameters, limit);
            worst = Math.Max(worst, check.UtilizationRatio);
        }
        return Deflated(worst, 0.05);
    }

    /// <summary>
    /// The exception leaves Utilizations, so a candidate without its own limit fails the whole
    /// estimate instead of losing one check.
    /// </summary>
    private static AllowableCrackWidth CandidateWMax(ApplicationState candidate, SlsEstimateBasis sls) =>
        DesignCheckService.GetEffectiveMaxCrackWidth(candidate, sls.NationalAnnex)
            ?? throw new InvalidOperationException("The basis read a crack width limit for this exposure class, so the candidate's own must exist.");

    private static CrackWidthParameters? CrackParameters(
        ConcreteSection section,
        RectangularGeometryState rect,
        SlsEstimateBasis sls,
        SlsSectionState state)
    {
        var h = rect.Height;
        // The face follows the solved moment's sign, so a hogging case measures from the top.
        var tensionFace = state.TensionAtBottom ? TensionFace.Bottom(section) : TensionFace.Top(section);
        var frame = CrackWidthNaFrame.HorizontalBending(
            section,
            tensionFace,
            h.Millimeters(),
            state.D_mm.Millimeters(),
            state.X_mm.Millimeters(),
            EffectiveTensionDepthRule.For(sls.NationalAnnex));
        if (frame is null) return null;

        return CrackWidthParameters.Create(
            state.MaxTensileSteel_MPa.Megapascals(),
            sls.Fck_MPa.Megapascals(),
            sls.Fctm_MPa.Megapascals(),
            sls.Es_MPa.Megapascals(),
            sls.Ecm_MPa.Megapascals(),
            frame.Bars.Cover_mm.Millimeters(),
            frame.Bars.PhiEq_mm.Millimeters(),
            frame.Bars.Spacing_mm?.Millimeters(),
            state.D_mm.Millimeters(),
            h.Millimeters(),
            state.X_mm.Millimeters(),
            frame.MostStrainedBar,
            frame.EffectiveTensionArea,
            frame.Bars.AsEff,
            sls.Bond,
            frame.Scope,
            sls.CrackWidthStrainLevel,
            LoadDuration.LongTerm,
            0.0,
            null);
    }

    private sealed class CaseSolve
    {
        private readonly Lazy<SlsSectionState?> _uncracked;
        private readonly Lazy<SlsSectionState?> _cracked;

        public CaseSolve(SlsEstimateInputs inputs)
        {
            // Neither solve runs until read, so the cracked solve runs only for cases that need
            // it. The lazies are not thread-safe, so each CaseSolve stays within one call of
            // Utilizations.
            _uncracked = new(() => EC2SlsEstimator.Uncracked(inputs), false);
            _cracked = new(() => EC2SlsEstimator.Cracked(inputs), false);
        }

        /// <summary>The cracked solve — for the crack width estimate, which assumes the section is cracked.</summary>
        public SlsSectionState? Cracked => _cracked.Value;

        /// <summary>Whether the uncracked section cracks at <paramref name="crackingStress_MPa"/>.</summary>
        public bool Cracks(double crackingStress_MPa)
        {
            var uncracked = _uncracked.Value;
            // A failed uncracked solve counts as not cracking, so At then returns that null and
            // the case fails.
            return uncracked is not null && EC2SlsEstimator.Cracks(uncracked, crackingStress_MPa);
        }

        /// <summary>
        /// The cracked solve where the uncracked section cracks at <paramref name="crackingStress_MPa"/>, otherwise the uncracked one.
        /// </summary>
        public SlsSectionState? At(double crackingStress_MPa) => Cracks(crackingStress_MPa) ? _cracked.Value : _uncracked.Value;
    }
}

/// <summary>
/// One stage-one SLS load case: the limit state it reads and its design moment <c>M_Ed</c>.
/// </summary>
public readonly record struct SlsEstimateCase(LimitState LimitState, double M_Ed_kNm);

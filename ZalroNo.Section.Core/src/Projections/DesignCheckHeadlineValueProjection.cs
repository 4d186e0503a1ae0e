using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using ZalroNo.Section.DesignCodes.EN1168;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The formula-with-values the design-check table shows in its *Value* column for a row that has
/// no single governing number — the same Formula-with-values a demand/capacity headline row carries
/// as `DesignCheckRow.Headline`.
///
/// A stress row shows its headline stress, or nothing.
/// </summary>
public static class DesignCheckHeadlineValueProjection
{
    /// <summary>
    /// The headline's formula-with-values, or `null` for a *Checked* row carrying no headline value.
    /// </summary>
    /// <param name="checkType">The row's check type.</param>
    /// <param name="popup">The row's typed check result; `null` when the row is unchecked.</param>
    public static string? Compute(DesignCheckType checkType, IPopupDesignResult? popup)
        => Parts(checkType, popup)?.Formula;

    /// <summary>
    /// As <see cref="Compute(DesignCheckType, IPopupDesignResult?)"/>, on a utilization the instance
    /// already brought to the table — the standing decides first: a row that withholds its figure, or
    /// whose utilization states its cause, shows no headline.
    /// </summary>
    public static string? Compute(
        DesignCheckType checkType, IPopupDesignResult? popup,
        RowStanding standing, RowUtilization utilization)
        => Parts(checkType, popup, standing, utilization)?.Formula;

    /// <summary>
    /// As <see cref="Parts(DesignCheckType, IPopupDesignResult?)"/>, on an instance's standing and
    /// utilization: a row that runs but fails withholds its headline — no symbol, no amount.
    /// </summary>
    public static HeadlineParts? Parts(
        DesignCheckType checkType, IPopupDesignResult? popup,
        RowStanding standing, RowUtilization utilization)
    {
        // The standing is checked before the check-type switch is reached, so a withheld or
        // self-explaining row returns null even when its popup holds a figure. It also never
        // reaches the casts or the NotSupportedException arms in the two-argument overload.
        return standing.WithholdsFigure
            || DesignCheckNarrativeProjection.StatesItsCause(utilization)
            ? null // a check that ran and failed shows no headline figure — text has to lead
            : Parts(checkType, popup);
    }

    /// <summary>
    /// The headline's symbol and amount for a row, or `null` when the row carries none.
    /// </summary>
    public static HeadlineParts? Parts(DesignCheckType checkType, IPopupDesignResult? popup) => popup is null
        ? null
        : checkType switch
        {
            DesignCheckType.UlsBending => popup switch
            {
                // The governing row: the peak tension the cracking-proximity ratio is taken against.
                BendingDesignResult { CrackingProximityGoverns: true, CrackingProximity: { } proximity } => OfStep(proximity.PeakTension),
                BendingDesignResult bending => BendingHeadline(bending),

                // An Informational breakdown of one scan angle's section response — the envelope row
                // it accompanies carries the figure a reader sees, so no headline is printed here.
                BendingScanReading => null,

                _ => throw new NotSupportedException(
                    $"Unhandled bending result '{popup.GetType().Name}' for {nameof(DesignCheckType.UlsBending)}.")
            },
            DesignCheckType.UlsShearVRdMaxChecked or DesignCheckType.UlsShear => ((ShearDesignResult)popup).Capacity.ReportedResistance is { } resistance
                ? Of(resistance)
                : null,
            DesignCheckType.UlsTorsionVRdMaxChecked or DesignCheckType.UlsTorsion => Of(((TorsionDesignResult)popup).Capacity.T_Rdmax),
            DesignCheckType.UlsTorsionPlasticChecked => null,
            DesignCheckType.SlsConcreteStressChecked or DesignCheckType.SlsConcreteStress => ConcreteStressHeadline((SlsConcreteStressResult)popup),
            DesignCheckType.SlsConcreteStressLongitudinalChecked or DesignCheckType.SlsConcreteStressQuasiPermanent => ConcreteStressHeadline((SlsConcreteStressResult)popup),
            DesignCheckType.SlsSteelStress => popup switch
            {
                SlsSteelStressResult steel => StressHeadline(symbol: "σ_s", label: "peak steel tensile stress", steel.MaxTension),
                BarAnchorageStressResult anchorage => AnchorageHeadline(anchorage),

                _ => throw new NotSupportedException(
                    $"Unhandled steel-stress result '{popup.GetType().Name}' for {nameof(DesignCheckType.SlsSteelStress)}.")
            },
            DesignCheckType.SlsCrackWidth => popup switch
            {
                CrackWidthDesignResult crack => Of(crack.W_k),
                CrackWidthWithoutLimitResult uncapped => Of(uncapped.W_k),
                BarAnchorageStressResult anchorage => AnchorageHeadline(anchorage),

                _ => throw new NotSupportedException(
                    $"Unhandled crack-width result '{popup.GetType().Name}' for {nameof(DesignCheckType.SlsCrackWidth)}.")
            },
            DesignCheckType.UlsPunchingShear => null,
            DesignCheckType.SlsPunchingShear => null,
            DesignCheckType.SlsConePunchingShear => null,
            DesignCheckType.UlsFatigue => null,
            DesignCheckType.UlsSkinReinforcement => null,
            DesignCheckType.PrestressingTendonStressJacking or DesignCheckType.PrestressJacking => StressHeadline("σ_p0", "tendon stress at jacking", ((TendonStressLimitResult)popup).AppliedStress),
            DesignCheckType.PrestressingTendonStressTransfer or DesignCheckType.PrestressInitialForce => StressHeadline("σ_pm0", "initial tendon stress", ((TendonStressLimitResult)popup).AppliedStress),
            DesignCheckType.PrestressingConcreteStressTransfer or DesignCheckType.PrestressTransferConcrete => StressHeadline("σ_c", "peak concrete stress at transfer", ((TransferConcreteStressResult)popup).MaxCompression),
            DesignCheckType.SlsTendonStress or DesignCheckType.SlsPrestressTendonStress => StressHeadline("σ_p", "peak tendon stress", ((SlsSteelStressResult)popup).MaxTension),
            DesignCheckType.SlsDecompression or DesignCheckType.PrestressDecompression => StressHeadline("σ_c,crit", "critical concrete stress", ((DecompressionResult)popup).CriticalConcreteStress),
            DesignCheckType.SlsGroupedTendonDecompression => null,
            DesignCheckType.SlsMinReinforcementCrackControl => popup is SlsMinReinforcementCrackControlResult { CreditsBondedTendons: true, Utilization.Numerator: StepExpr numerator }
                ? OfStep(numerator) // the ratio's numerator when bonded tendons are credited
                : Of(((SlsMinReinforcementCrackControlResult)popup).As_min),
            DesignCheckType.SlsSkinReinforcement => Of(((SkinReinforcementResult)popup).As_surf_req),
            DesignCheckType.SlsRestraintCrackWidth => Of(popup switch
            {
                SlsRestraintCrackWidthResult summary => summary.Governing.W_k,
                SlsInternalRestraintCrackWidthResult internalResult => internalResult.W_k,

                _ => throw new NotSupportedException(
                    $"Unhandled restraint result '{popup.GetType().Name}' for {nameof(DesignCheckType.SlsRestraintCrackWidth)}.")
            }),
            DesignCheckType.UlsLongitudinalChordAdequacy => popup switch
            {
                LongitudinalChordAdequacyResult chord => Of(chord.GoverningCapacity),

                // These popups carry no single capacity line to head the table.
                ChordBeyondBendingCapacityResult or StrainPlaneChordResult => null,

                _ => throw new NotSupportedException(
                    $"Unhandled chord result '{popup.GetType().Name}' for {nameof(DesignCheckType.UlsLongitudinalChordAdequacy)}.")
            },
            DesignCheckType.UlsStonWebShear or DesignCheckType.HollowCoreWebShear => Of(((HollowCoreWebShearResult)popup).V_Rd),
            DesignCheckType.UlsVecWebShear or DesignCheckType.FireShearAtSupport => Of(((HollowCoreWebShearResult)popup).V_Rd),
            DesignCheckType.UlsBridgedCorewebShear or DesignCheckType.HollowCoreToppingShearTension => Of(((HollowCoreToppedWebShearResult)popup).Tau_Rd),
            DesignCheckType.UlsBridgedWebBursting or DesignCheckType.HollowCoreSpallingAtRelease => Of(((HollowCoreSpallingResult)popup).Sigma_sp),
            DesignCheckType.UlsBridgedSpalling => null,
            DesignCheckType.UlsWebFlangeShearChecked or DesignCheckType.UlsWebFlangeShear => Of(((WebFlangeShearResult)popup).Resistance),
            DesignCheckType.SlsStressLimitationCombination => null,
            DesignCheckType.UlsTorsionBrittle or DesignCheckType.PrestressBrittleFailure => ((BrittleFailureResult)popup).ReducedResistance is { } reduced
                ? new HeadlineParts(reduced.ToSymbol(), reduced.Result)
                : null,
            DesignCheckType.UlsWeakInteraction or DesignCheckType.UlsInterfaceShear => Of(((InterfaceShearResult)popup).Resistance),
            DesignCheckType.FireThickness or DesignCheckType.FireSlabThickness => ((HollowCoreFireThicknessResult)popup).T_e is { } t_e
                ? Of(t_e)
                : null,
            DesignCheckType.FireAxisDistance1h or DesignCheckType.FireAxisDistance90min or DesignCheckType.FireAxisDistance60min or DesignCheckType.FireAxisDistance30min or DesignCheckType.FireAxisDistance
                or DesignCheckType.FireStrandAxisDistance or DesignCheckType.FireBeamAxisDistance or DesignCheckType.FireColumn or DesignCheckType.FireWall
                => Of(((FireAxisDistanceResult)popup).A_req),
            DesignCheckType.FireSlab => null,
            DesignCheckType.UlsCoreWebDemand or DesignCheckType.HollowCoreFilledCores => Of(((HollowCoreWebShearResult)popup).V_Rd),
            DesignCheckType.SlsCrackedState or DesignCheckType.MemberCrackedState => ((CrackedStateResult)popup).TensileStress is { } sigma && sigma.Evaluate() > 0
                ? new HeadlineParts(sigma.ToSymbol(), sigma.Result)
                : null,
            DesignCheckType.SlsTopFibreTension or DesignCheckType.MemberTopFibreTension => Signed(((TopFibreTensionResult)popup).TensileStress),
            DesignCheckType.MemberEndAnchorage => popup switch
            {
                BeamEndAnchorageResult { RequiredBars.Value.SquareMillimeters: > 0 } anchorage => Of(anchorage.RequiredBars),
                BeamEndAnchorageResult anchorage => OfStep(anchorage.AnchoredForce),
                EndAnchorageResult anchorage => OfStep(anchorage.AnchoredForce),
                AnchorageGateResult => null,

                _ => throw new NotSupportedException(
                    $"Unhandled anchorage result '{popup.GetType().Name}' for {nameof(DesignCheckType.MemberEndAnchorage)}.")
            },
            DesignCheckType.UlsColumnBucklingIsolated => null,
            DesignCheckType.UlsColumnBucklingFrame => null,
            DesignCheckType.UlsFramePdelta or DesignCheckType.UlsColumnBucklingFrameDeclined => null,
            DesignCheckType.SlsBeamDeflection => null,
            DesignCheckType.SlsColumnDeflection => null,
            DesignCheckType.UlsFlangeCompression => null,
            DesignCheckType.UlsFlangeShearReview => null,
            DesignCheckType.SlsLongitudinalStress or DesignCheckType.SlsTransverseStress or DesignCheckType.SlsMeanCompression
                or DesignCheckType.SlsPanelStress or DesignCheckType.SlsShearStress => null,
            DesignCheckType.UlsShearTorsionInteraction or DesignCheckType.UlsTorsionLinks or DesignCheckType.FireSolidSlabThickness
                or DesignCheckType.DetailingReinforcement or DesignCheckType.DetailingBarSpacing or DesignCheckType.DetailingCover or DesignCheckType.DetailingStirrups
                or DesignCheckType.DetailingSlabMaxSpacing or DesignCheckType.DetailingTendonSpacing or DesignCheckType.DetailingLinkMandrel
                or DesignCheckType.MemberBearingLength or DesignCheckType.LedgeTie or DesignCheckType.LedgeHangers or DesignCheckType.LedgeNode or DesignCheckType.LedgeNibLinks
                or DesignCheckType.LedgeSlabBearing or DesignCheckType.BeamSplittingAtRelease or DesignCheckType.BeamBurstingAtRelease or DesignCheckType.BeamSpallingAtRelease
                or DesignCheckType.BeamLateralStability or DesignCheckType.LinksNearASupport or DesignCheckType.MemberSag or DesignCheckType.MemberMovementAfterFinishes => null,
        };

    /// <summary>
    /// The headline's formula-with-values for a calculated value — uniform across every magnitude
    /// kind, so the renderer applies no per-type formatting.
    /// </summary>
    public static string Headline(ICalcResult calc)
        => Of(calc).Formula;

    private static HeadlineParts Of(ICalcResult calc)
        => new(calc.Symbol, calc.Result);

    private static HeadlineParts OfStep(StepExpr step)
        => new(step.ToSymbol(), step.Result);

    /// <summary>
    /// Only a strictly positive value gains a leading "+", prepended to whatever Result renders.
    /// For example, a value that evaluates to 1.2 shows as "+" followed by its usual text. Zero and
    /// negative values are left exactly as Result formats them, so zero carries no sign.
    /// </summary>
    private static HeadlineParts Signed(StepExpr step)
        => new(step.ToSymbol(), step.Evaluate() > 0 ? $"+{step.Result}" : step.Result);

    /// <summary>
    /// The anchorage stress is reported by magnitude only. The sign is dropped before the headline
    /// is built, so a stress of -250 MPa and one of 250 MPa both show as 250 MPa. The value is read
    /// back in megapascals to match the unit StressHeadline prints.
    /// </summary>
    private static HeadlineParts AnchorageHeadline(BarAnchorageStressResult anchorage)
        => StressHeadline(symbol: "σ_s", label: "bar stress at anchorage", UnitsNet.Pressure.FromMegapascals(Math.Abs(anchorage.Stress.Megapascals)));

    /// <summary>
    /// A pressure headline built under <paramref name="symbol"/> for <paramref name="label"/>.
    /// </summary>
    private static HeadlineParts StressHeadline(
        [NaturalNotation] string symbol, string label, UnitsNet.Pressure stress)
    {
        // The stress is read in megapascals whatever unit the Pressure was created in, so every
        // stress headline is printed in MPa. The label is attached through a with-expression on
        // the same Expr that supplies both the symbol and the amount.
        Expr headline = Expr.Var(symbol, stress.Megapascals, "MPa") with { Label = label };
        return new HeadlineParts(headline.ToSymbol(), headline.Result);
    }

    /// <summary>
    /// The peak-compression headline of a concrete-stress check.
    /// </summary>
    private static HeadlineParts ConcreteStressHeadline(SlsConcreteStressResult concrete)
        => StressHeadline(symbol: "σ_c", label: "peak concrete compressive stress", concrete.MaxCompression);

    /// <summary>
    /// The bending headline by regime: the axial resistance, the dominant moment resistance, or the
    /// resultant moment resistance.
    /// </summary>
    private static HeadlineParts BendingHeadline(BendingDesignResult result) => result.Regime switch
    {
        BendingRegime.AxialOnly => Of(result.N_Rd),
        BendingRegime.UniaxialMx or BendingRegime.UniaxialMy or BendingRegime.PureBending or BendingRegime.Eccentric => DominantMomentHeadline(result),
        BendingRegime.Biaxial => ResultantMomentHeadline(result.Mx_Rd.Value, result.My_Rd.Value),
    };

    /// <summary>
    /// The condition the headline figure stands under — the held axial force, or the axial resistance
    /// of a direct-path bending result; `null` for a check whose figure carries no condition.
    /// </summary>
    /// <param name="checkType">The row's check type.</param>
    /// <param name="popup">The row's typed check result.</param>
    public static string? Condition(DesignCheckType checkType, IPopupDesignResult? popup)
    {
        // The held-axial form needs load path HeldAxialForce and the N_Rd form needs Direct. At
        // most one of the two can match a given result, and the held form is tried first.
        string? held = HeldAxialCondition(checkType, popup);
        if (held is not null)
            return held;
        // This applies only to UlsBending rows in the UniaxialMy or Biaxial regime. A null
        // FailureState makes the is-pattern fail rather than throw. An axial resistance of exactly
        // 0 kN gives no condition, but any nonzero value, however small, is printed.
        if (checkType == DesignCheckType.UlsBending
            && popup is BendingDesignResult { Regime: BendingRegime.UniaxialMy or BendingRegime.Biaxial } bending
            && bending.FailureState?.LoadPath is UlsLoadPath.Proportional
            && bending.N_Rd.Value.Kilonewtons != 0)
            return $"at $N_{{Rd}}$ = {bending.N_Rd.ResultPlainText}";

        // AxialMode and UniaxialMx bending results, and every other check type, carry no condition
        // line.
        return null;
    }

    /// <summary>
    /// The condition the governing bending figure stands under when the held axial force decides the
    /// limit state; `null` otherwise.
    /// </summary>
    /// <param name="checkType">The row's check type.</param>
    /// <param name="popup">The row's typed check result.</param>
    /// <returns>The formula-with-values, typeset restriction for the row's condition line, or
    /// `null`.</returns>
    public static string? HeldAxialCondition(DesignCheckType checkType, IPopupDesignResult? popup)
        => checkType == DesignCheckType.UlsBending
           && popup is BendingDesignResult
           {
               // The nested property pattern fails when FailureState is null, so such a result
               // yields null instead of throwing. UniaxialMx and AxialMode never produce this
               // condition.
               Regime: BendingRegime.UniaxialMy or BendingRegime.Biaxial,
               FailureState.LoadPath: UlsLoadPath.ConstantAxial
           }
           ? $"at $N_{{Ed}}$ = {((BendingDesignResult)popup).N_Rd.ResultPlainText}"
           : null;

    /// <summary>
    /// The moment resistance about the axis carrying the larger-magnitude design moment.
    /// </summary>
    private static HeadlineParts DominantMomentHeadline(BendingDesignResult result)
        => Math.Abs(result.Mx_Ed.NewtonMeters) >= Math.Abs(result.My_Ed.NewtonMeters)
            ? Of(result.Mx_Rd)
            : Of(result.My_Rd);

    /// <summary>
    /// The resultant moment resistance headline for a Biaxial result.
    ///
    /// Material form: `$M_{Rd}$ = $\sqrt{M_{Rd,x}^2 + M_{Rd,y}^2}$` in kNm.
    /// </summary>
    private static HeadlineParts ResultantMomentHeadline(UnitsNet.Torque mx, UnitsNet.Torque my)
    {
        // Both components are squared, so their signs drop out and the magnitude is never
        // negative. For example, Mx_Rd = 300 kNm and My_Rd = 400 kNm give sqrt(90000 + 160000) =
        // 500 kNm. Both inputs are read in kilonewton-metres so the result matches the unit given
        // on the next line.
        double magnitude = Math.Sqrt(Math.Pow(mx.KilonewtonMeters, 2) + Math.Pow(my.KilonewtonMeters, 2));
        // The unit is fixed at kNm whatever unit the Torque values were created in, because the
        // magnitude above was computed in kilonewton-metres.
        Expr headline = Expr.Var(symbol: "M_Rd", magnitude, unit: "kNm") with { Label = "resultant moment resistance" };

        return new HeadlineParts(headline.ToSymbol(), headline.Result);
    }
}

/// <summary>
/// A headline formula-with-values, split into its symbol and amount.
/// </summary>
public sealed record HeadlineParts(string Symbol, string Amount)
{
    /// <summary>
    /// The full formula-with-values, `Symbol = Amount`.
    /// </summary>
    public string Formula => $"{Symbol} = {Amount}";
}

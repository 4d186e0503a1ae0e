/*
 * Runs the fire axis-distance check for a beam section, one result per fire combination. It
 * gathers the fire combinations and lets the pure-compression-member path answer first. It then
 * returns at the first condition the beam tables cannot cover: missing inputs, post-tensioning,
 * tension with moment, moment about y, and flange cases. For each remaining case it reads the axis
 * distance for the steel in the upper or lower half or both, and keeps the highest utilization. It
 * ranks the cases into one result with notes, attaching an anchorage bond when the governing case
 * has a bending reading. Three dictionaries keyed by case Id (upperHalves, fireReadings, results)
 * carry state between these stages.
 */
namespace ZalroNo.Section.DesignCodes.Checks.Engine;

using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.LoadCases;
using UnitsNet;
using UnitsNet.Units;

public static partial class SectionCheckEngine
{
    /// <summary>
    /// The early returns follow a fixed order, so when several inputs are missing only the first
    /// one found is reported. Axis distances are computed only after every gate passes.
    /// </summary>
    private static DesignCheckResult CalculateBeamFireCheck(SectionCheckInput basis, RichResultsBuilder rich, BeamFireOutline outline,
        FireRow compressionRow, FireClass fireClass, CancellationToken ct)
    {
        var ctx = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.FireBeamAxisDistance);
        var fireSection = basis.Project.FireSection.Value;
        var bound = FireCases(ctx);
        // A non-null result means the compression-member path has already answered the whole
        // check, so it is returned before any beam input is read.
        var pure = PureCompressionMemberDoor(ctx, bound, compressionRow);
        if (pure != null)
        {
            return pure;
        }
        if (fireSection.Support is not { } support)
        {
            return ctx.MissingInput(NoSupportConditionReason);
        }
        if (fireSection.Exposure is not { } exposure)
        {
            return ctx.MissingInput(NoExposureReason);
        }
        // Materialized once, because the counts here and the per-half filters in the loop both
        // reuse these lists.
        var bars = fireSection.Bars.ToList();
        var tendons = fireSection.Tendons.ToList();
        if (bars.Count + tendons.Count == 0)
        {
            return ctx.MissingInput(NoReinforcementReason);
        }
        // PostTensioned yields a message when the tensioning cannot be handled yet; it only
        // matters when tendons exist.
        if (tendons.Count > 0 && PostTensioned(fireSection.Tensioning) is { } pending)
        {
            return ctx.NotImplemented(pending);
        }
        // This test comes after the input checks, so a project missing support or exposure reports
        // that even when it has no fire combinations.
        if (bound.Count == 0)
        {
            return ctx.MissingInput(NoFireCombinationReason);
        }
        // Only cases that ResolvesBending accepts are checked and ranked, but the regime note at
        // the end still describes every case in bound.
        var loads = bound.Where(ResolvesBending).ToList();
        var perMetreUnits = PerMetreUnits.For(basis.Project.IsSlab);
        var forceUnit = perMetreUnits.ForceLabel;

        bool InTension(IDesignCase lc) => Regime(basis, lc) is ForceRegime.Tension;

        // A tension case with any Mx that counts as bending falls outside the tables, so the whole
        // check stops on the first such case.
        if (loads.FirstOrDefault(lc => InTension(lc) && Bends(lc.Forces.Mx_kNm)) is { } tensionWithMoment)
        {
            return ctx.NotImplemented(Copy.FireCheckCopy.TensionWithMoment(tensionWithMoment.Name));
        }
        if (loads.FirstOrDefault(lc => Bends(lc.Forces.My_kNm)) is { } bendsAboutY)
        {
            return ctx.NotImplemented(Copy.FireCheckCopy.BeamMomentAboutY(bendsAboutY.Forces.My_kNm,
                perMetreUnits.MomentLabel, bendsAboutY.Name));
        }
        if (outline.BottomFlange != null)
        {
            if (loads.FirstOrDefault(InTension) is { } tensionCase)
            {
                return ctx.NotImplemented(Copy.FireCheckCopy.BottomFlangeTension(tensionCase.Name));
            }
        }
        var allSides = exposure == BeamFireExposure.AllSides;
        // With all sides exposed, any non-tension case needs the ULS bonded section, and
        // HalvesToRead below also receives allSides.
        if (allSides && basis.UlsBondedSection == null && loads.Any(lc => !InTension(lc)))
        {
            return ctx.MissingInput(SectionUnavailableReasonFor(ctx.Basis));
        }
        // Maps each case to the halves to verify: true is the upper half and false the lower. A
        // case listing both is resolved in the loop by keeping the worse half.
        var upperHalves = loads.ToDictionary(lc => lc.Id, lc => HalvesToRead(basis, lc, allSides));

        // Hogging means Mx is negative and large enough that Bends counts it.
        bool Hogs(IDesignCase lc) => lc.Forces.Mx_kNm < 0d && Bends(lc.Forces.Mx_kNm);

        // Only all-sides exposure with an upper-half reading reaches this block. reversedMinimum
        // is true when the upper half is read although Mx does not hog, and it picks the message.
        if (loads.FirstOrDefault(lc => allSides && upperHalves[lc.Id].Contains(true)) is { } hoggingCase)
        {
            var reversedMinimum = !Hogs(hoggingCase);
            if (outline.IsTSection)
            {
                return ctx.NotImplemented(reversedMinimum
                    ? Copy.FireCheckCopy.ReversedMinimumHogsTSectionOnAllSides(hoggingCase.Name)
                    : Copy.FireCheckCopy.HoggingTSectionOnAllSides(hoggingCase.Name));
            }
            if (outline.BottomFlange != null && support == SupportCondition.Continuous)
            {
                return ctx.NotImplemented(Copy.FireCheckCopy.BottomFlangeTopTension(hoggingCase.Name));
            }
        }
        var fireReadings = new Dictionary<Guid, AnchorageReading>();
        // Continuous support gets an empty list, so fireReadings stays empty and no bonded section
        // is required for it.
        var bendingCases = support == SupportCondition.SimplySupported
            ? loads.Where(lc => !InTension(lc)).ToList()
            : new List<IDesignCase>();
        if (bendingCases.Count > 0)
        {
            var section = basis.UlsBondedSection;
            if (section == null)
            {
                return ctx.MissingInput(SectionUnavailableReasonFor(ctx.Basis));
            }
            fireReadings = FireReadings(basis, rich, section, bendingCases);
        }
        // The s and p suffixes are used only when bars and tendons are both present, so a single
        // kind of steel keeps unsuffixed symbols.
        var mixedSteel = bars.Count > 0 && tendons.Count > 0;
        var allSteel = new BeamFireSteel(bars, tendons,
            FireSteelNotation.Bars(mixedSteel ? "s" : null),
            FireSteelNotation.Strands(mixedSteel ? "p" : null),
            FireSteel.For(EC2PrestressingSteel.GradeByName(fireSection.StrandGrade)),
            new FireSteel.Reinforcing(basis.Project.ReinforcementFyk));
        var reading = new BeamFireReading(outline, exposure, fireClass.Duration, basis.DesignCode.GetSteelSafetyFactor());
        var results = new Dictionary<Guid, FireAxisDistanceResult>();
        var halfNotes = new List<string>();
        foreach (var load in loads)
        {
            ct.ThrowIfCancellationRequested();
            var tension = InTension(load);
            (FireAxisDistanceResult Result, string? Note)? governing = null;
            foreach (var upper in upperHalves[load.Id])
            {
                // The with expression copies the shared steel description and replaces only the
                // bars and tendons, keeping those whose half matches upper.
                var steel = allSteel with
                {
                    Bars = bars.Where(bar => InUpperHalf(outline, bar) == upper).ToList(),
                    Tendons = tendons.Where(bar => InUpperHalf(outline, bar) == upper).ToList(),
                };
                // An empty half ends the whole check, not just this case.
                if (steel.Bars.Count + steel.Tendons.Count == 0)
                {
                    return ctx.NotImplemented(upper
                        ? "Not verified: the axis distance is verified for the steel in the upper half of the beam, and it holds none."
                        : "Not verified: the axis distance is verified for the steel in the lower half of the beam, and it holds none.");
                }
                // The note is set only when this half holds less than all the steel, for example 3
                // of 5 bars gives a note and 5 of 5 gives none.
                var halfNote = steel.Bars.Count + steel.Tendons.Count < bars.Count + tendons.Count
                    ? upper ? "Steel below mid-depth is not counted." : "Steel above mid-depth is not counted."
                    : null;
                FireAxisDistanceResult axisDistance;
                // Non-tension cases on continuous support are verified by load level against
                // TableLoadLevel. Tension cases and the other supports take the demand path.
                if (!tension && support == SupportCondition.Continuous)
                {
                    var loadLevel = LoadLevel(ctx, load, perMetreUnits.MomentLabel);
                    if (loadLevel == null)
                    {
                        return ctx.MissingInput(NoUlsMomentForLoadLevelReason);
                    }
                    // A load level above the tabulated limit cannot be read from the tables, so
                    // the check reports the value and the case name.
                    if (loadLevel.Evaluate() > TableLoadLevel)
                    {
                        return ctx.NotImplemented(Copy.FireCheckCopy.LoadLevelAboveTables(loadLevel.Evaluate(), load.Name));
                    }
                    axisDistance = reading.Continuous(steel, new LimitCheck("Load level in fire", loadLevel,
                        LimitOperator.LessOrEqual, new Const(TableLoadLevel, null), "EN 1992-1-2 §5.2(3)"));
                }
                else
                {
                    FireBendingDemand demand;
                    string demandNote;
                    if (tension)
                    {
                        demand = new FireBendingDemand.Tension(
                            Expr.Var("N_Ed,fi", Force.FromKilonewtons(load.Forces.N_kN), ForceUnit.Kilonewton) with { Label = "design axial force in fire" },
                            reading.TensionResistance(steel));
                        demandNote = "$N_{Ed,fi}/N_{Rd}$ stands for $(E_{d,fi}/E_d)\\cdot(A_{s,req}/A_{s,prov})$, $N_{Rd}$ the cold tension resistance of all the steel.";
                    }
                    else
                    {
                        // The upper half reads the hogging demand and the lower half the sagging
                        // demand, both from this case's reading.
                        var bending = upper
                            ? FireHoggingDemand(basis, fireReadings[load.Id])
                            : FireDemand(basis, fireReadings[load.Id]);
                        if (bending == null)
                        {
                            return ctx.NoBendingResistance(load.Name, load.Id, "No bending resistance could be resolved for the fire combination.");
                        }
                        demand = bending;
                        demandNote = "$M_{Ed,fi}/M_{Rd}$ stands for $(E_{d,fi}/E_d)\\cdot(A_{s,req}/A_{s,prov})$, equal under an unchanged internal lever arm.";
                    }
                    var simplySupported = reading.SimplySupported(steel, demand, demandNote, tension);
                    // A null reading corresponds to a critical temperature below 350 °C. When this
                    // case has a fire reading, its anchorage bond is still attached to the result.
                    if (simplySupported == null)
                    {
                        var notVerified = ctx.NotImplemented("Not verified: $\\theta_{cr}$ is below 350 °C, where temperature profiles are needed (EN 1992-1-2 §5.2(8)).");
                        return fireReadings.TryGetValue(load.Id, out var anchorage)
                            ? notVerified with { Bond = AnchorageBond(basis, anchorage) }
                            : notVerified;
                    }
                    axisDistance = simplySupported;
                }
                // Only a strictly greater utilization replaces the current one, so on a tie the
                // earlier half and its note stay. For example, lower 0.8 then upper 0.8 keeps the
                // lower. A NaN ratio never compares greater, so it never replaces a kept half.
                if (governing is { } current && !(axisDistance.UtilizationRatio > current.Result.UtilizationRatio))
                {
                    continue;
                }
                governing = (axisDistance, halfNote);
            }
            // Relies on at least one half having been read for the case.
            results[load.Id] = governing!.Value.Result;
            var governingNote = governing.Value.Note;
            if (governingNote != null)
            {
                halfNotes.Add(governingNote);
            }
        }
        var notes = new List<string> { BeamRegimeNote(basis, bound, forceUnit, compressionRow) };
        // Distinct keeps a half note that repeats across cases from being printed more than once.
        notes.AddRange(halfNotes.Distinct());
        if (IsSeparating(fireClass))
        {
            notes.Add("REI is read as R: a beam has no separating function.");
        }
        if (support == SupportCondition.Continuous && loads.Any(lc => !InTension(lc)))
        {
            notes.Add("Read as continuous: redistribution at normal temperature at most 15 % (EN 1992-1-2 §5.6.2(2)) and top steel over each support to 0.3 $l_{eff}$ by Eq. (5.11) (§5.6.2(3)). Neither is verified, nor the wider section Table 5.7 asks at the first interior support (§5.6.2(6)).");
            if (outline.BottomFlange != null)
            {
                notes.Add("Verify the web width within two section depths of each interior support, or verify that spalling cannot occur (EN 1992-1-2 §5.6.2(5)).");
            }
        }
        if (fireReadings.Count > 0)
        {
            notes.Add("The steel stress divides by the cold bending resistance the bending row reads at this section.");
        }
        // The runner ranks the cases by looking each one up in results, so every case in loads
        // must have an entry there by now.
        DesignCheckResult result = CheckRunner<SectionCheckInput, IDesignCase>.RankToRowRequired(ctx, loads, fireCase => results[fireCase.Id], String.Join(" ", notes), ct);
        // The bond is attached only when the governing case was read for bending and AnchorageBond
        // yields a value.
        if (fireReadings.TryGetValue(result.GoverningLoadCaseId, out var governingReading)
            && AnchorageBond(basis, governingReading) is { } bond)
        {
            return result with { Bond = bond };
        }
        return result;
    }

    private static bool Bends(double m_kNm) => ForceRegime.Bends(m_kNm);

    /// <summary>
    /// Builds one text in three parts, joined by spaces: the flexural lines, then one line per fire
    /// case read as a tension member, then the compression-member lines. It covers every fire case
    /// passed in, not only the checked ones.
    /// </summary>
    private static string BeamRegimeNote(SectionCheckInput basis, IReadOnlyList<IDesignCase> fireCases,
        string forceUnit, FireRow? compressionRow)
    {
        var notes = FlexuralLines(basis, fireCases, forceUnit);
        foreach (var fireCase in fireCases)
        {
            if (Regime(basis, fireCase) is ForceRegime.Tension tension)
            {
                notes.Add(Copy.FireCheckCopy.ReadAsTensionMember(tension.N_kN, forceUnit, fireCase.Name));
            }
        }
        return String.Join(" ", [.. notes, .. CompressionMemberRegime(
            basis, fireCases, forceUnit, compressionRow)]);
    }
}

/*
 * Builds the popup details for one design check row from a finished run, and rebuilds them when
 * the user opens a non-governing load case. BuildCheckDetails finds the check's result and picks
 * the basis to read from. It then assembles the calculation steps, case steps first and bond steps
 * after, folding the bond's line into one step, plus a ranked load-case breakdown.
 * BuildCaseDetailsAsync starts from those governing details and swaps in the opened case's
 * content. A pseudo case is re-expressed in a copy of the run, while a combination is re-derived
 * by checking every row on a basis reduced to that one case.
 */
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services.Popups;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Insights;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.UI.Models;
using System.Collections.Immutable;
using CalculationStep = ZalroNo.UI.Models.CalculationStep;

namespace ZalroNo.Section.Core.Services;

/// <inheritdoc cref="IDesignCheckService"/>
public partial class DesignCheckService : IDesignCheckService, IStrutAngleProposer
{
    /// <summary>
    /// Builds the details behind one row's tile popup from a completed run.
    /// </summary>
    public DesignCheckDetails BuildCheckDetails(DesignCheckRun run, DesignCheckType checkType)
    {
        // Null when the run holds no result for this check type, which leads to the not-calculated
        // details below.
        DesignCheckResult? result = run.Results.FirstOrDefault(r => r.CheckType == checkType);
        // When the bond names a point to read at, later lookups of load cases, envelopes and steps
        // use the basis read there; otherwise they use the run's own inputs.
        DesignCheckBasis readingBasis = result?.Bond?.ReadAt is { } readAt
            ? run.Inputs.ReadingAt(readAt)
            : run.Inputs;
        RichResults rich = run.Rich;

        // The identity comes from the result when one exists, so the name, paragraph and category
        // match what was computed; the catalog only serves the not-calculated case.
        CheckIdentity id = result is not null
            ? new CheckIdentity(result.Category, result.DisplayName, result.Ec2Paragraph)
            : DesignCheckCatalog.Identity(checkType);

        string name = id.DisplayName;
        string paragraph = id.Ec2Paragraph;
        DesignCheckCategory category = id.Category;

        if (result is null)
        {
            // Not-calculated details carry a measured zero utilization, no governing case name, an
            // empty popup and no breakdown rows.
            return new DesignCheckDetails(
                checkType, name, paragraph, DesignCheckStatus.NotCalculated,
                "This check has not been calculated.", new RowUtilization.Measured(0d),
                null, PopupContent.Empty, []);
        }

        List<CalculationStep> bondSteps = new();
        List<CalculationStep> caseSteps = new();
        if (result.Bond is { } bond)
        {
            if (!bond.Walk.IsEmpty)
            {
                // The bond's derivation walk is turned into steps that go ahead of any gate step;
                // an empty walk adds nothing.
                bondSteps.AddRange(PopupBuilder.DerivationSteps(bond.Walk.AsSpan().ToArray()));
            }
        }

        LimitCheck? code = result.Bond?.Gate;
        if (code is not null)
        {
            bondSteps.Add(new CalculationStep(code.Description, code.ToLaTeX(), null, false, code.EurocodeRef));
        }

        List<LoadCaseUtilization> breakdown = new();
        // Detailing checks never get a breakdown, and they get steps only when the status has a
        // computed utilization, derived with no governing case.
        if (category == DesignCheckCategory.Detailing)
        {
            if (DesignCheckNarrativeProjection.HasComputedUtilization(result.Status))
            {
                caseSteps.AddRange(GetCalculationSteps(readingBasis, rich, checkType, result, null));
            }
        }
        else
        {
            // Cases at the evaluated limit state or the companion one; without an evaluated
            // limit state, every case of the category's state class.
            var combinations = readingBasis.LoadCases;
            // With an evaluated state, only cases at that state or the companion state are kept.
            // Without one, any non-ULS category takes the SLS cases and ULS takes the ULS cases.
            List<LoadCombinationState> cases = result.EvaluatedLimitState is { } evaluatedState
                ? combinations.Where(lc => lc.LimitState == evaluatedState
                    || lc.LimitState == result.CompanionLimitState).ToList()
                : category != DesignCheckCategory.ULS
                    ? combinations.Where(lc => lc.LimitState.IsSls()).ToList()
                    : combinations.Where(lc => lc.LimitState.IsUls()).ToList();

            // Load case breakdown rows, ranked by the run's per-case utilizations.
            if (DesignCheckNarrativeProjection.HasComputedUtilization(result.Status))
            {
                // An empty governing id skips the breakdown rows, but steps are still built below.
                if (result.GoverningLoadCaseId != Guid.Empty)
                {
                    // Each kept case ranks by the run's per-case utilization for this check, and a
                    // case missing from that map ranks at 0.0; duplicate case ids would make
                    // ToDictionary throw.
                    Dictionary<Guid, double> perCase = cases.ToDictionary(
                        lc => lc.Id,
                        lc => rich.PerCaseRankingUtilization.GetValueOrDefault(
                            (checkType, lc.Id), 0.0));
                    Dictionary<Guid, string> combinationNames = readingBasis.Envelopes
                        .ToDictionary(e => e.Id, e => e.Name);
                    breakdown.AddRange(LoadCaseBreakdownProjection.Compute(
                        cases, result.GoverningLoadCaseId, result.Utilization, perCase,
                        combinationNames));
                    // This check's pseudo cases are appended after the real cases. The governing
                    // one shows the row's own ratio so it agrees with the headline, and the others
                    // keep their stored utilization.
                    foreach (PseudoCaseUtilization pseudo in rich.PseudoCases
                                 .Where(p => p.Check == checkType))
                    {
                        bool governs = pseudo.Id == result.GoverningLoadCaseId;
                        breakdown.Add(new LoadCaseUtilization(
                            pseudo.Name, pseudo.Id,
                            governs
                                ? LoadCaseBreakdownProjection.CaseRatio(result.Utilization)
                                : pseudo.Utilization,
                            governs, pseudo.Id));
                    }
                }

                // Null when no kept case has the governing id, for example when a pseudo case or
                // an empty id governs; the steps are then derived without a case.
                LoadCombinationState? governing =
                    cases.FirstOrDefault(lc => lc.Id == result.GoverningLoadCaseId);

                caseSteps.AddRange(GetCalculationSteps(readingBasis, rich, checkType, result, governing));
            }
            else if (result.Status == DesignCheckStatus.Fail
                || (result.Status == DesignCheckStatus.Warning
                    && result.FlaggedUtilization))
            {
                // Without a computed utilization, steps are shown only for a fail or a flagged
                // warning.
                caseSteps.AddRange(GetCalculationSteps(readingBasis, rich, checkType, result, null));
            }
        }

        // The bond's line folds into the case's last step when there is no gate step,
        // otherwise into the last step of all.
        int gateFold = code is null ? caseSteps.Count - 1 : -1;
        // gateFold was taken before this append, so it still points at the last case step. It is
        // -1 when there were no case steps or when a gate step exists.
        caseSteps.AddRange(bondSteps);

        if (result.Bond?.Line is { } bondLine)
        {
            // Example: with 3 case steps, 2 walk steps and no gate, gateFold is 2 and the line
            // joins step 2. With a gate, the count is 3+3=6 and the target is step 5, the gate
            // step.
            int target = gateFold >= 0 ? gateFold : caseSteps.Count - 1;
            // A bond line with no bond steps is not folded anywhere.
            if (target >= 0 && bondSteps.Count > 0)
            {
                // Any existing annotation is kept and the bond line is appended after a space.
                caseSteps[target] = caseSteps[target] with
                {
                    Annotation = caseSteps[target].Annotation is { } s ? $"{s} {bondLine}" : bondLine,
                };
            }
        }

        // Only the step slot of the popup content is filled. Each breakdown row is marked open
        // exactly when it governs, so the popup opens on the governing case.
        return new DesignCheckDetails(
            checkType,
            name,
            paragraph,
            result.Status,
            result.Disclosure?.Caveat,
            result.Utilization,
            result.GoverningLoadCaseName,
            new PopupContent(
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                [],
                caseSteps.ToImmutableArray()),
            [..breakdown.Select(u => u with { IsOpen = u.IsGoverning })])
        {
            // The crack-width face sentence wins when present. Otherwise the result's own note is
            // shown only if there are breakdown rows. Prestressing is read from the run's inputs,
            // not the reading basis.
            FlaggedUtilization = result.FlaggedUtilization,
            Standing = result.Standing,
            BreakdownNote = CrackWidthFaceSummaryProjection.Sentence(
                                checkType, rich.CrackWidthCases,
                                run.Inputs.State.Prestressing.IsPrestressed)
                            ?? (breakdown.Count > 0 ? result.BreakdownNote : null),
        };
    }

    /// <summary>
    /// Derives <paramref name="checkType"/> at the named load case's utilization and returns
    /// its details — the details the popup shows on opening that case, in particular the
    /// case's own calculation steps in place of the governing case's.
    /// </summary>
    /// <exception cref="InvalidOperationException">
    /// Thrown when the case's own derivation is not governed by that case or produced no
    /// computed utilization.
    /// </exception>
    public async Task<DesignCheckDetails> BuildCaseDetailsAsync(
        DesignCheckRun run, DesignCheckType checkType, Guid loadCaseId, CancellationToken ct)
    {
        // The governing details come back unchanged when the id is not in the breakdown, already
        // governs, or has no derivation case id.
        DesignCheckDetails governing = BuildCheckDetails(run, checkType);

        LoadCaseUtilization? opened = governing.LoadCaseUtilizations
            .FirstOrDefault(u => u.LoadCaseId == loadCaseId);
        if (opened is null || opened.IsGoverning || opened.DerivationCaseId is not { } derivationCaseId)
        {
            return governing;
        }

        OpenedCase derivedFrom;
        DesignCheckDetails caseDetails;
        // The derivation id is matched against this check's pseudo cases first; any other id is
        // treated as a combination and re-derived alone.
        if (run.Rich.PseudoCases.FirstOrDefault(p => p.Check == checkType && p.Id == derivationCaseId)
            is { } pseudo)
        {
            // The pseudo path needs no new checking: it rebuilds the details from a run copy whose
            // result is re-expressed at that pseudo case.
            caseDetails = BuildCheckDetails(ExplainingPseudoCase(run, checkType, pseudo), checkType);
            derivedFrom = new OpenedCase.PseudoCase(opened.LoadCaseName);
        }
        else
        {
            // This may throw InvalidOperationException when the case alone does not govern or has
            // no computed utilization.
            caseDetails = await DeriveLoadCaseAloneAsync(run, checkType, derivationCaseId, ct);
            derivedFrom = new OpenedCase.Combination(opened.LoadCaseName);
        }

        // Identity, status, headline utilization and notes stay those of the governing case.
        // Example: opening row B with derived utilization u sets B open with ratio CaseRatio(u),
        // and every other row, the governing one included, closes.
        return governing with
        {
            Content = caseDetails.Content,
            NonGoverningOpened = derivedFrom,
            LoadCaseUtilizations = [..governing.LoadCaseUtilizations.Select(u =>
                u.LoadCaseId == loadCaseId
                    ? u with
                        {
                            IsOpen = true,
                            UtilizationRatio = LoadCaseBreakdownProjection.CaseRatio(caseDetails.Utilization),
                        }
                    : u with { IsOpen = false })],
        };
    }

    /// <summary>
    /// The run with the check's result re-expressed at the pseudo case: its derivation,
    /// utilization and case identity replace the governing case's.
    /// </summary>
    private static DesignCheckRun ExplainingPseudoCase(
        DesignCheckRun run, DesignCheckType checkType, PseudoCaseUtilization pseudo)
    {
        // The result is found by check type; this path is reached only from breakdown rows, which
        // exist only when a result does.
        DesignCheckResult result = run.Results.First(r => r.CheckType == checkType);
        // Replace swaps that one result inside the run copy. The limit state of the governing case
        // is cleared because a pseudo case has none here.
        return run with
        {
            Results = run.Results.Replace(result, result with
            {
                Popup = pseudo.Derivation,
                Utilization = RowUtilization.Of(pseudo.Utilization, new UnboundedCause.InItsDeficitShape()),
                GoverningLoadCaseId = pseudo.Id,
                GoverningLoadCaseName = pseudo.Name,
                GoverningCaseLimitState = null,
            }),
        };
    }

    /// <summary>
    /// Derives <paramref name="checkType"/> with the basis reduced to the one load case and
    /// returns the details of that derivation.
    /// </summary>
    private async Task<DesignCheckDetails> DeriveLoadCaseAloneAsync(
        DesignCheckRun run, DesignCheckType checkType, Guid loadCaseId, CancellationToken ct)
    {
        // The basis is cut down to the one load case for this check before every row is checked
        // again.
        DesignCheckBasis alone = run.Inputs.OpeningOneCase(checkType, loadCaseId);
        (IReadOnlyList<DesignCheckResult> results, RichResults rich) =
            await CheckEveryRowAsync(alone, ct);
        // The derived run pairs the reduced basis with the fresh results and rich data.
        DesignCheckRun derived = new(alone, [..results], rich, []);

        // Only a result governed by the opened case, with a computed utilization, has a
        // derivation of its own to show.
        DesignCheckResult res = derived.Results.First(r => r.CheckType == checkType);
        // Guards against showing a derivation that belongs to some other case or has no computed
        // ratio.
        if (res.GoverningLoadCaseId != loadCaseId || !DesignCheckNarrativeProjection.HasComputedUtilization(res.Status))
        {
            throw new InvalidOperationException(
                $"{checkType} on load case {loadCaseId} alone reads {res.Status} governed by " +
                $"'{res.GoverningLoadCaseName}', so the case has no derivation of its own to " +
                $"open.");
        }

        // The details of the derived run supply the content and utilization that the caller grafts
        // onto the governing details.
        return BuildCheckDetails(derived, checkType);
    }
}

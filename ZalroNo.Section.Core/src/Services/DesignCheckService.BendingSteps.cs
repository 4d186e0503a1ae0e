/*
 * Builds the ordered calculation steps shown for a bending check. When there is a governing
 * combination and a valid design result, it yields the inputs, then the resistance or verification
 * steps, then sub-derivations, the utilisation ratio and any remaining verification. Each
 * derivation pass is told which expressions are already on screen, including the bond walk, so
 * shared terms are not shown again. Without a usable result it yields a single step read off the
 * interaction surface, or nothing at all.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services.Popups;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.UI.Models;
using CalculationStep = ZalroNo.UI.Models.CalculationStep;

namespace ZalroNo.Section.Core.Services;

public partial class DesignCheckService : IDesignCheckService, IStrutAngleProposer
{
    /// <summary>
    /// The steps are produced lazily, so nothing is evaluated until the caller enumerates them.
    /// </summary>
    private static IEnumerable<CalculationStep> GetBendingCalculationSteps(
        DesignCheckResult result,
        LoadCombinationState? governingLoadCase,
        BendingDesignResult? rich,
        SectionAxisLetters axes)
    {
        if (governingLoadCase is not null && rich is { IsValid: true })
        {
            // The inputs are labelled as plain applied forces only when nothing adjusted or extended them.
            var hasAdjustedInputs = rich.Regime == BendingRegime.Irregular
                || rich.FailureState?.Basis == UlsUtilizationBasis.InteractionSurface
                || rich.EccentricityFloor?.WasApplied == true
                || rich.TensileShift is not null
                || rich.CrackingProximity is not null
                || rich.CompressionBlockStress is not null;

            // When a compression block stress exists, it is passed as a second input so its leaves
            // appear alongside those of the utilisation.
            IReadOnlyList<Expr> input = rich.CompressionBlockStress is null
                ? [rich.UtilizationExpr]
                : [rich.UtilizationExpr, rich.CompressionBlockStress];
            var inputs = hasAdjustedInputs
                ? "Inputs"
                : "Applied forces and moments";
            foreach (var step in PopupBuilder.InputSteps(input, inputs))
                yield return step;

            // The cracking arm and its proximity factor, when both were read.
            (StepExpr Arm, StepExpr Eta)? cracking =
                rich is { CrackingArm: { } crackingArm, CrackingProximity.Eta: { } eta }
                    ? (crackingArm, eta)
                    : null;

            // With a cracking read the verification leads in place of the resistance steps.
            var verificationFirst = cracking.HasValue && rich.Verification is not null;
            // Verification is either shown here or in the final block, never both, because the
            // final block checks the same flag.
            var resistanceSteps = verificationFirst
                ? PopupBuilder.VerificationSteps(rich.Verification!)
                : BuildResistanceSteps(rich, axes);
            foreach (var step in resistanceSteps)
                yield return step;

            if (rich.CompressionBlockStress is Expr stress)
                foreach (var step in PopupBuilder.DerivationSteps(stress))
                    yield return step;

            // A missing bond result counts as an empty walk, so the lists of known expressions
            // below simply leave it out.
            var bondWalk = result.Bond?.Walk ?? ImmutableArray<StepExpr>.Empty;

            // For the irregular regime the utilisation expression is not expanded any further.
            if (rich.Regime != BendingRegime.Irregular)
            {
                IReadOnlyList<Expr> known = [.. bondWalk];
                foreach (var step in PopupBuilder.DerivationStepsBeyond([rich.UtilizationExpr], known))
                    yield return step;
            }

            if (cracking is { } armRead)
            {
                // The known list grows at each pass: the arm excludes the utilisation and the bond
                // walk, and eta further excludes the arm, so each term is derived once.
                IReadOnlyList<Expr> known = [rich.UtilizationExpr, .. bondWalk];
                foreach (var step in PopupBuilder.DerivationStepsBeyond([armRead.Arm], known))
                    yield return step;
            }

            // The ratio sits between the arm and eta derivations, so the proximity factor is
            // explained after the number it qualifies.
            yield return new CalculationStep(
                "Utilisation ratio",
                PopupBuilder.UtilizationDerivation(rich.UtilizationExpr, rich.UtilizationRatio),
                rich.UtilizationExpr is NamedExpr named ? named.Annotation : null,
                false, null, null, null);

            if (cracking is { } etaRead)
            {
                IReadOnlyList<Expr> known = [rich.UtilizationExpr, etaRead.Arm, .. bondWalk];
                foreach (var step in PopupBuilder.DerivationStepsBeyond([etaRead.Eta], known))
                    yield return step;
            }

            if (!verificationFirst && rich.Verification is { } verification)
            {
                foreach (var step in PopupBuilder.VerificationSteps(verification))
                    yield return step;
            }
        }
        else if (DesignCheckNarrativeProjection.HasComputedUtilization(result.Status)
                 && result.Popup is BendingScanReading scan)
        {
            // No ultimate state was solved: only the reading off the interaction surface is shown.
            yield return new CalculationStep(
                "Utilisation ratio",
                scan.UtilizationExpr.ToDerivation(),
                "Read off the interaction surface. No ultimate state could be solved for the governing combination, so no derivation follows.",
                false, null, null, null);
        }
    }
}

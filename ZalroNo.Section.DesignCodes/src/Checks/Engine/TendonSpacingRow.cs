using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DomainObjects.LoadCases;

using System;
using System.Collections.Generic;
using System.Linq;
using static ZalroNo.Section.DesignCodes.Eurocode2.TendonSpacingEvaluator;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>
/// The tendon spacing and cover row: built from the presented tendon spacing the registry read out of 
/// the project, and switched off when the strands are accepted as placed. The one place the row's 
/// reading-to-result wiring lives.
/// </summary>
internal static class TendonSpacingRow
{
    /// <summary>
    /// Both rules share this text for the case with no governing pair.
    /// </summary>
    private const string NeedsTwoTendons = "Needs at least two tendons";

    /// <summary>Adds the tendon spacing row; the absent signal builds nothing.</summary>
    public static void AddTo(List<DesignCheckResult> results, SectionCheckInput basis, RichResultsBuilder rich)
    {
        if (Build(basis, rich) is { } result)
        {
            results.Add(result);
        }
    }

    /// <returns>
    /// The tendon spacing and cover row for <paramref name="basis"/>'s tendon layout, or `null` when no 
    /// tendon spacing signal was read out.
    /// </returns>
    private static DesignCheckResult Build(SectionCheckInput basis, RichResultsBuilder rich)
    {
        // No signal, or a signal without a value, builds no row, and AddTo then adds nothing.
        if (basis.Project.TendonSpacing is not { Value: { } reading })
        {
            return null;
        }

        var rule = reading.Rule;
        var ctx = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.DetailingTendonSpacing)
            .WithClause(rule.Clause);
        var aggregateSize_mm = basis.Project.MaxAggregateSize_mm;

        // The switch lists no default arm, so a reading kind not named here throws at run time.
        // Supplier positions produce a switched-off row rather than a measurement.
        return reading switch
        {
            TendonSpacingReading.Discrete discrete => Discrete(
                ctx,
                basis,
                discrete,
                rule,
                aggregateSize_mm),
            TendonSpacingReading.SmearedSlab smeared => SmearedSlab(
                ctx,
                smeared,
                rule,
                aggregateSize_mm),
            TendonSpacingReading.SuppliersPositions => ctx.SwitchedOff(
                "Not checked: the strands are accepted as placed.",
                CheckSwitch.StrandDetailing),
        };
    }

    /// <returns>
    /// The latitude caveat the tendon spacing row carries: the provided spacing against the minimum, and 
    /// the clause.
    /// </returns>
    private static string TestEvidenceLatitudeCaveat(TendonSpacingRule rule, MinimumTendonSpacingResult result) =>
        FormattableString.Invariant(
            $"{result.S_provided.Value.Millimeters:F1} < {result.S_min.Value.Millimeters:F1} mm - {rule.EurocodeRef}");


    /// <summary>
    /// The discrete rule's minimum clear spacing: the governing tendon pair against the rule and the 
    /// maximum aggregate size.
    /// </summary>
    /// <param name="ctx">The cross-cutting context the row speaks through.</param>
    /// <param name="basis">The basis the row is built for, read for its test evidence.</param>
    /// <param name="reading">The discrete tendons the spacing pass measured over.</param>
    /// <param name="rule">The rule the design pass presented.</param>
    /// <param name="aggregateSize_mm">The project's maximum aggregate size.</param>
    private static DesignCheckResult Discrete(
        CheckContext<SectionCheckInput, IDesignCase> ctx,
        SectionCheckInput basis,
        TendonSpacingReading.Discrete reading,
        TendonSpacingRule rule,
        double aggregateSize_mm)
    {
        var spacing = Evaluate(reading.Disks, rule, aggregateSize_mm);
        // With fewer than two tendons there is no pair to measure.
        if (spacing.GoverningPair is not { } pair)
        {
            return ctx.NothingToCheck(NeedsTwoTendons);
        }

        // Only the discrete rule passes the governing pair itself. The smeared call stops at the
        // aggregate size.
        var result = EC2DetailingChecker.BuildMinimumTendonSpacing(
            rule,
            pair.Direction,
            pair.GoverningDiameter_mm,
            pair.ClearSpacing_mm,
            aggregateSize_mm,
            pair);

        var row = ctx.GeometryRow(result.UtilizationRatio, result);

        // A failing row passes under the test evidence latitude when the project carries test evidence,
        // with the failing reading carried as the caveat.
        if ((row.Status == DesignCheckStatus.Fail) && (basis.Project.TestEvidence is { } evidence))
        {
            // The caveat prints both spacings to one decimal in invariant culture, so the decimal
            // point does not follow the locale, e.g. "38.0 < 40.0 mm - " followed by the rule's
            // reference.
            return ctx.PassUnderTestEvidenceLatitude(
                row,
                TestEvidenceLatitudeCaveat(rule, result),
                DetailingCopy.TendonSpacingTestEvidenceLatitude(evidence),
                new TestEvidenceBasis.OverTheClauseFigure(evidence));
        }


        return row;
    }

    /// <summary>The smeared rule's minimum clear spacing between the strands of the smeared slab.</summary>
    private static DesignCheckResult SmearedSlab(
        CheckContext<SectionCheckInput, IDesignCase> ctx,
        TendonSpacingReading.SmearedSlab reading,
        TendonSpacingRule rule,
        double aggregateSize_mm)
    {
        // A missing governing triple, as with fewer than two strands, fails this pattern and
        // yields the same no-check row as the discrete rule.
        if (reading.Governing is not (var s_clear, var direction, var diameter))
        {
            return ctx.NothingToCheck(NeedsTwoTendons);
        }

        // The diameter goes before the clear spacing here, the same order as the discrete call.
        var result = EC2DetailingChecker.BuildMinimumTendonSpacing(rule, direction, diameter, s_clear, aggregateSize_mm, null);

        // Unlike the discrete rule, a failing smeared row is returned as is, with no test evidence
        // latitude.
        return ctx.GeometryRow(result.UtilizationRatio, result);
    }
}

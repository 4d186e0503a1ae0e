/*
 * Packs the topped unit's inputs and a caller-supplied shear check delegate into a
 * ToppedUnitShearScope, whose Rows method then builds the result over the topped section and its
 * stated splits.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    /// <summary>The topped unit's rows over its stated splits, ranked by the scope that checks each split.</summary>
    private static DesignCheckResult RankToppedSplits<TResult>(
        CheckContext<SectionCheckInput, IDesignCase> ctx, SectionCheckInput basis, HollowCorePlank plank,
        IReadOnlyList<IDesignCase> cases,
        Func<ConcreteSection, ToppedSection, SectionShearGeometry, Length, Force, Force, ShearCalculationOptions, TResult> check,
        string detailNote, ToppedSection topped, LoadingConditionSplits.Stated splits, CancellationToken ct)
        where TResult : class, IPopupDesignResult
        => new ToppedUnitShearScope<TResult>
        {
            // The scope is filled through its initializer before Rows is called, because Rows
            // takes only the topped section and the splits; everything else it works with,
            // including the check delegate, comes from these fields.
            basis = basis,
            ctx = ctx,
            cases = cases,
            plank = plank,
            check = check,
            detailNote = detailNote,
            ct = ct,
        }.Rows(topped, splits);
}

/*
 * Declares private record types that carry intermediate values between the check engine's steps: a
 * ledge strut reading, the governing reinforcement-limit case, fire check families, flexural steel
 * values, loaded ties and cracked states.
 */
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.DomainObjects.Bending;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.NumericExtensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Linq.Expressions;
using System.Numerics;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    /// <summary>
    /// A reading is either Refused, which holds a finished result row, or Placed, which holds the
    /// tie model, bars and loaded ties.
    /// </summary>
    private abstract record LedgeStrutReading
    {
        public sealed record Refused(DesignCheckResult Row) : LedgeStrutReading;

        public sealed record Placed(LedgeTieModel Model, FlangeTransverseBars Bars, IReadOnlyList<LoadedTie> Ties) : LedgeStrutReading
        {
            /// <summary>
            /// Grouped once at construction by case Id, so a `with` copy that replaces Ties keeps
            /// the old grouping; a case without ties yields an empty sequence.
            /// </summary>
            public ILookup<Guid, LoadedTie> ByCase { get; } = Ties.ToLookup(tie => tie.Case.Id);
        }
    }

    private readonly record struct ReinforcementLimitGoverning(
        IDesignCase Case,
        ReinforcementLimitsResult Result,
        StepExpr MaxSteel);

    /// <summary>
    /// Types lists the check types of the family, and Rows produces its result rows for a given
    /// fire class.
    /// </summary>
    private sealed record FireFamily(
        DesignCheckType[] Types,
        Func<FireClass, IEnumerable<DesignCheckResult>> Rows);

    private readonly record struct FlexuralSteel(double D_mm, StepExpr Provided, StepExpr Bars);

    private sealed record LoadedTie(IDesignCase Case, LedgeReaction Ledge, TieScalars Tie);

    private abstract partial record CrackedStates
    {
        public sealed partial record Staged : CrackedStates
        {
        }
    }
}

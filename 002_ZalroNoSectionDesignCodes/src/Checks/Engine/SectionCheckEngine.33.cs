using ZalroNo.Geometry;
using ZalroNo.Maths;
using ZalroNo.Section.Analysis.Engine;
using ZalroNo.Section.DesignCodes.Checks.Engine.Evaluation;
using ZalroNo.Section.DesignCodes.Checks.Engine.Geometry;
using ZalroNo.Section.DesignCodes.Checks.Engine.Loads;
using ZalroNo.Section.DesignCodes.Checks.Engine.Materials;
using ZalroNo.Section.DesignCodes.Checks.Engine.Shapes;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DesignCodes.Checks.Results;
using ZalroNo.Section.DesignCodes.Checks.Runtime;
using ZalroNo.Section.DesignCodes.Concrete;
using ZalroNo.Section.DesignCodes.Drafting;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2.Ssi;
using ZalroNo.Section.DesignCodes.Eurocode3.Material;
using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.DesignCodes.Steel;
using ZalroNo.Section.DomainObjects.Bending;
using ZalroNo.Section.DomainObjects.Catalog;
using ZalroNo.Section.DomainObjects.Concrete;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Faces;
using ZalroNo.Section.DomainObjects.Plates;
using ZalroNo.Section.DomainObjects.Sections;
using ZalroNo.Section.DomainObjects.Sections.Section;
using ZalroNo.Section.DomainObjects.Shapes;
using ZalroNo.Section.DomainObjects.ShearConnectors;
using ZalroNo.Section.DomainObjects.Steel;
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
    private abstract record LedgeStrutReading
    {
        /// <summary>
        /// Carries a finished result row to report in place of a tie model.
        /// </summary>
        public sealed record Refused(DesignCheckResult Row) : LedgeStrutReading;

        public sealed record Placed(LedgeTieModel Model, FlangeTransverseBars Bars, IReadOnlyList<LoadedTie> Ties) : LedgeStrutReading
        {
            /// <summary>
            /// Built once in the constructor from Ties. A with-expression that swaps Ties keeps the
            /// old lookup. Cases with no tie give an empty group, not an error.
            /// </summary>
            public ILookup<Guid, LoadedTie> ByCase { get; } = Ties.ToLookup(tie => tie.Case.Id);
        }
    }

    private readonly record struct ReinforcementLimitGoverning(
        IDesignCase Case,
        ReinforcementLimitsResult Result,
        StepExpr MaxSteel);

    /// <summary>
    /// Record equality compares Types by array reference, not by content. Rows is run separately
    /// for each fire class.
    /// </summary>
    private sealed record FireFamily(
        DesignCheckType[] Types,
        Func<FireClass, IEnumerable<DesignCheckResult>> Rows);

    private readonly record struct FlexuralSteel(double D_mm, StepExpr Provided, StepExpr Bars);

    private sealed partial record NibLinks
    {
        /// <summary>
        /// Required_mm2PerM is a bar area per metre run of ledge, in mm²/m.
        /// </summary>
        public NibLinks(
            LedgeSide Side,
            double Required_mm2PerM,
            double ShearRatio,
            string RowNote,
            string Reason)
        {
            this.Side = Side;
            this.Required_mm2PerM = Required_mm2PerM;
            this.ShearRatio = ShearRatio;
            this.RowNote = RowNote;
            this.Reason = Reason;
        }
    }

    /// <summary>
    /// Ties are grouped by Case.Id, so distinct case objects sharing an Id land in one ByCase
    /// group.
    /// </summary>
    private sealed record LoadedTie(IDesignCase Case, LedgeReaction Ledge, TieScalars Tie);

    private abstract partial record CrackedStates
    {
        public sealed partial record Staged : CrackedStates
        {
        }
    }
}

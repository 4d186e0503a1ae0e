using ZalroNo.DesignCodes.Eurocode2;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

public static partial class FailureStateWalk
{
    /// <summary>One layer's numbers: the stress the layer takes, and which force it sends back.
    /// <see cref="Value"/> is a <see cref="Var"/> for a value that is solved plainly, or the
    /// inline formula otherwise; <see cref="ForceNote"/> describes the layer's force.</summary>
    private sealed record LayerStress(Expr Value, string ForceNote);

    /// <summary>A limit strain line through its neutral axis depth <see cref="X"/>: every fibre's
    /// strain is <see cref="Limit"/> times its distance from that depth (below it in tension,
    /// above it in compression) over <see cref="Lever"/>. <see cref="Heads"/> are the unknowns
    /// the plane's fibres call for.</summary>
    private sealed record StrainPlane(
        Var X,
        Expr Limit,
        Expr Lever,
        Expr FaceStrain,
        List<UltimateBarTerm> GoverningLayer,
        IReadOnlyList<Expr> Heads
    )
    {
        /// <summary>This point's fibre: its depth in tension, its height in compression.</summary>
        public Expr At(Expr depth, bool tension) =>
            tension ? Limit * (depth - X) / Lever : Limit * (X - depth) / Lever;
    }

    /// <summary>One strand layer at a depth: bonded strands with their bonded terms, or unbonded
    /// strands with their unbonded terms.</summary>
    private abstract record StrandLayer(Length Depth)
    {
        /// <summary>
        /// Depth is passed to the base record, so a layer's depth reads the same through
        /// StrandLayer whether bonded or unbonded. Record equality compares Terms by list
        /// reference, so two layers holding equal terms in separate lists are not equal.
        /// </summary>
        public sealed record Bonded(Length Depth, IReadOnlyList<UltimateBondedStrandTerm> Terms)
            : StrandLayer(Depth);

        /// <summary>
        /// Each layer holds one kind of term, so bonded and unbonded terms never share a layer. A
        /// depth carrying both kinds needs two layers, one Bonded and one Unbonded, at the same
        /// Depth.
        /// </summary>
        public sealed record Unbonded(Length Depth, IReadOnlyList<UltimateUnbondedStrandTerm> Terms)
            : StrandLayer(Depth);
    }

    /// <summary>The walk's inputs: the bar layers, the strand layers by depth, the grades to
    /// annotate the roots by, and the corner bar layers that sit beside their row.</summary>
    private sealed partial record Layers(
        IReadOnlyList<List<UltimateBarTerm>> Bars,
        IReadOnlyList<StrandLayer> Strands,
        IReadOnlyDictionary<object, Grade> Grades,
        IReadOnlySet<List<UltimateBarTerm>> CornersBesideTheirRow
    );

    /// <summary>A grade's key and an unknown's display tag.</summary>
    /// <param name="Key">The grade's own value.</param>
    /// <param name="Tag">The unknown's diagnostic name.</param>
    private sealed partial record Grade(object Key, string Tag);

    /// <summary>Two roots the failure state walk met that disagree.</summary>
    /// <param name="BetweenGrades">The pair is two different grades' roots.</param>
    private sealed record Conflict(
        string Symbol,
        double First,
        double Second,
        bool BetweenGrades
    );
}

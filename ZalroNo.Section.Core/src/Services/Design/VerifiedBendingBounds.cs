using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using UnitsNet;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// Derives a lower bound on the bending utilization of a reinforcement layout
/// from layouts that were already checked and failed.
///
/// <para>
/// A layout that failed at utilization η under the design moment M has a
/// capacity of M / η. It is stored as a lesson together with its sagging force
/// envelope. A later layout on a cross-section that is no wider and no higher
/// than the lesson's is compared envelope-wise with that lesson: the estimated
/// moment change ceiling bounds the new capacity from above, and M divided by
/// that bound is a lower bound on the new utilization.
/// </para>
/// <para>
/// Only pure sagging with a positive design moment, at least one bar and an
/// elastic-plastic steel yielding at f_yd in both directions is covered.
/// </para>
/// </summary>
internal sealed class VerifiedBendingBounds
{
    private sealed record Lesson(
        double Capacity_kNm,
        double Width_mm,
        double Height_mm,
        SaggingForceEnvelope Envelope);

    private ImmutableList<Lesson> _lessons = [];

    /// <summary>
    /// Records a layout that failed the bending check (utilization above 1).
    /// The lesson's capacity is the design moment divided by the utilization.
    /// </summary>
    public void Teach(
        ReinforcementState reinforcement,
        double bendingEta,
        DesignContext context)
    {
        // These checks match those in LowerBoundEta, so a lesson is only ever compared under the
        // assumptions it was made with.
        if (bendingEta <= 1d
            || !context.PureSagging
            || context.MaxM_Ed_kNm <= 0d
            || reinforcement.Bars.Count == 0
            || context.LessonSteel is not BendingLessonSteel.ElasticPlasticYieldingAtFydBothWays steel)
        {
            return;
        }

        // With M = 300 kNm and η = 1.2 the capacity is 250 kNm.
        Lesson lesson = new(
            context.MaxM_Ed_kNm / bendingEta,
            context.Width_mm,
            context.Height_mm,
            EnvelopeOf(reinforcement, context, steel));

        // Update retries the lambda when another Teach races it, so no lesson is lost; the lambda
        // may run more than once and must stay free of side effects.
        ImmutableInterlocked.Update(
            ref _lessons,
            lessons => lessons.Add(lesson));
    }

    /// <summary>
    /// A lower bound on the bending utilization of the given layout from the
    /// recorded lessons, or null when none applies.
    /// </summary>
    public double? LowerBoundEta(
        ReinforcementState reinforcement,
        DesignContext context)
    {
        if (!context.PureSagging
            || context.MaxM_Ed_kNm <= 0d
            || reinforcement.Bars.Count == 0
            || context.LessonSteel is not BendingLessonSteel.ElasticPlasticYieldingAtFydBothWays steel)
        {
            return null;
        }

        // Read once, so lessons added during the loop neither disturb it nor get seen halfway.
        ImmutableList<Lesson> lessons = _lessons;
        if (lessons.IsEmpty)
        {
            return null;
        }

        // The largest bound over all lessons on a cross-section at least as
        // wide and as high as this one.
        SaggingForceEnvelope? requirementEnvelope = null;
        double? bound = null;

        foreach (Lesson lesson in lessons)
        {
            if (lesson.Width_mm < context.Width_mm
                || lesson.Height_mm < context.Height_mm)
            {
                continue;
            }

            // Built only once and only when some lesson fits, so queries that match nothing pay no
            // envelope cost.
            requirementEnvelope ??= EnvelopeOf(reinforcement, context, steel);

            var ceiling = EC2MomentEstimator.EstimateMomentChangeCeiling(
                lesson.Envelope,
                requirementEnvelope);

            // A lesson without a ceiling gives no bound and must not count as zero.
            if (!ceiling.HasValue)
            {
                continue;
            }

            Torque change = ceiling.Value;
            // Capacity ceiling with a 1.001 saturation factor and a 15% cushion
            // on the estimated moment change.
            double inflated = 1.001
                * (lesson.Capacity_kNm + change.KilonewtonMeters)
                + 0.15 * System.Math.Abs(change.KilonewtonMeters);

            // The largest bound is the tightest one that still holds. With capacity 200 kNm and
            // change 20 kNm, inflated is 1.001 × 220 + 3 = 223.22; at M = 250 kNm that gives 1.12.
            bound = System.Math.Max(
                bound.GetValueOrDefault(),
                context.MaxM_Ed_kNm / inflated);
        }

        return bound;
    }

    /// <summary>
    /// Bar depth is Height minus Y, so Y counts from the bottom edge.
    /// </summary>
    private static SaggingForceEnvelope EnvelopeOf(
        ReinforcementState reinforcement,
        DesignContext context,
        BendingLessonSteel.ElasticPlasticYieldingAtFydBothWays steel) =>
        EC2MomentEstimator.EstimateSaggingForceEnvelope(
            context.Width_mm,
            [.. reinforcement.Bars.Select(bar => new BarAtDepth(
                context.Height_mm - bar.Y,
                bar.Diameter))],
            context.F_cd_MPa,
            steel.F_yd_MPa,
            steel.Es_MPa,
            context.Block);
}

using System.Collections.Immutable;
using UnitsNet;

namespace ZalroNo.Section.Member;

/// <summary>
/// Where the section-loop's ultimate shear read(s) dv at distance d from a support face into the span -
/// the read at that shoulder of the near-support shear section (Art. 9.3.2) - held as the de-coupled
/// near-support stirrup spans the next seat's step publishes. A stage's own dv (Art. 7.6.2.2) is taken at
/// each face it bears at, with distance d inward of it (Art. 7.8.3) - plus a point load between the face
/// and that d taken at its own x (Art. 7.6.2.2 / 2.5.2.6.3) - so the issue holds:
/// <list type="bullet">
///   <item><see cref="Spans.ReadAtD"/> - the stirrups spaced by the uniform push's seat step at the d shoulder;</item>
///   <item><see cref="Spans.ReadHere"/> - <b>extra</b> stirrups spaced by its push-summed seat step at the load's
///     own x, a strict superset of the d shoulder's (a step only folds a load's shear in). On a load-free span no
///     point load intervenes, so ReadAtD alone publishes.</item>
/// </list>
/// Shared by <see cref="SectionPlacement"/> and <see cref="Output"/> (which reads the step at the spacing shoulders
/// this names). A span is named only in a stage the step checks <b>and</b> that actually reads it - an unstressed,
/// unanchored end, or one the loaded stage never strains, reads a null dv and folds no zone - so absence is a design
/// fact, never a suppressed overwrite.
/// </summary>
internal static class NearSupportShear
{
    /// <summary>
    /// Where one stage reads dv at a support face's d shoulder - the face, the d inward of it, and which way the
    /// span reaches (so a load located at the same place but on the other span is told apart).
    /// </summary>
    internal sealed record Span(Stage Stage, double Face_m, double D_m, bool FromTheLeft)
    {
        /// <summary>The d shoulder's own arclength x (Art. 7.8.3).</summary>
        public double At_m => FromTheLeft ? Face_m + D_m : Face_m - D_m;

        /// <summary>True when x is on this span between the face and its d shoulder.</summary>
        public bool Covers(double x_m) => FromTheLeft
            ? x_m >= Face_m - SamePlace_m && x_m < At_m - SamePlace_m
            : x_m <= Face_m + SamePlace_m && x_m > At_m + SamePlace_m;
    }

    /// <summary>A point load held at its own x - the span it loads and where it sits.</summary>
    internal sealed record PointLoadSpan(Span Span, double PointLoad_m);

    /// <summary>
    /// The near-support shear spans - the read(s) at each d shoulder (<see cref="ReadAtD"/>) and then those plus
    /// a point load held at its own x (<see cref="ReadHere"/>).
    /// </summary>
    internal sealed record Spans(
        ImmutableArray<Span> ReadAtD,
        ImmutableArray<PointLoadSpan> ReadHere)
    {
        /// <summary>True when no stage reads shear into a span.</summary>
        public bool IsEmpty => ReadAtD.IsEmpty && ReadHere.IsEmpty;

        /// <summary>True when x lands between any shoulder and a support face, so a section sits here.</summary>
        public bool Cover(double x_m) =>
            ReadAtD.Any(span => span.Covers(x_m)) || ReadHere.Any(held => held.Span.Covers(x_m));
    }

    /// <summary>
    /// Shared tolerance for "the same x". DepthAt looks a face up within this distance because
    /// SectionPlacement keeps whichever position it placed first within 1 µm. The key found for a
    /// face can therefore sit up to 1 µm off it, so this must not be tighter than Coincident_m
    /// there.
    /// </summary>
    private const double SamePlace_m = 1e-6;

    /// <summary>All the near-support shear spans the placement and output hold - see on <see cref="NearSupportShear"/>.</summary>
    internal static Spans Of<TState>(
        MemberDefinition definition,
        ISectionStep<TState> step,
        IReadOnlyDictionary<double, SectionResult<TState>> solvedAt)
    {
        // Each kept span lands in exactly one of these two lists: ReadHere when a point load sits
        // between its face and its d shoulder, ReadAtD otherwise.
        var spans = ImmutableArray.CreateBuilder<Span>();
        var pointLoadSpans = ImmutableArray.CreateBuilder<PointLoadSpan>();
        // Output order follows Stages.InOrder, and within a stage the left face comes before the
        // right.
        foreach (var stage in Stages.InOrder)
        {
            var supports = definition.StageChain[stage].Supports;
            // The left inner face reads d into the span to its right, and the right inner face
            // reads d to its left.
            foreach (var (face_m, fromTheLeft) in new[] { (supports.LeftInnerFace_m, true), (supports.RightInnerFace_m, false) })
                if (DepthAt(step, solvedAt, face_m, stage) is { } d_m)
                {
                    // With inner faces at 0.3 and 10.3 and d = 0.9, the left shoulder sits at 1.2
                    // and the right at 9.4.
                    var span = new Span(stage, face_m, d_m, fromTheLeft);
                    // The shoulder must fall strictly between the two inner faces. When d reaches
                    // past the opposite face, the span is dropped rather than clamped.
                    if (span.At_m > supports.LeftInnerFace_m
                        && span.At_m < supports.RightInnerFace_m
                        && !(step.Facts.LargestCoreArea_m2 > 0)    // section method - a post-tensioned girder's core holds no stirrup
                        && definition.IsCheckedAtUltimateIn(stage)) // a deck-only stage carries no d_v - mirrors Output's guard
                    {
                        // Only loads whose window covers this stage count. When several qualify,
                        // the one nearest the face is held.
                        if (PointLoadWithin(definition, stage, face_m, span.At_m) is { } pointLoad_m)
                            pointLoadSpans.Add(new PointLoadSpan(span, pointLoad_m));
                        else
                            spans.Add(span);
                    }
                }
        }
        return new Spans(spans.ToImmutable(), pointLoadSpans.ToImmutable());
    }

    /// <summary>
    /// The stages whose girder end is <b>unanchored</b> - its bearing outside the governing bridge's bearings, with
    /// no tie through them - one stage per <i>end</i>. An unanchored end's section folds the full point load present
    /// between its bearing and d<sub>v2</sub> - the strut the elastic principal-tension stirrups of the outermost
    /// section carry (Art. 5.8.3.6.2). A stage that bears the end and carries load through every point load at or
    /// above both's depth is found via the step's own <see cref="ISectionStep{TState}.EndAnchorageHolds"/>, so a stage
    /// that anchors the end drops out; read at every placed section, not just the outermost.
    /// </summary>
    internal static ImmutableDictionary<Stage, UnanchoredEnds> UnanchoredEnds<TState>(
        MemberDefinition definition,
        ISectionStep<TState> step,
        IReadOnlyDictionary<double, SectionResult<TState>> solvedAt)
    {
        // A pt-girder core holds no stirrup - the section is the only place a load's strut force is read - and a load
        // off the top of the deck slab is no cross section's strut force either, so neither holds this.
        if (step.Facts.LargestCoreArea_m2 > 0
            || !definition.Loads.OfType<MemberLoad.Point>().Any(point => point.OnTheTopFace))
            return ImmutableDictionary<Stage, UnanchoredEnds>.Empty;
        // A stage with both ends anchored gets no entry, so a missing key reads as "both ends
        // anchored".
        var unanchored = ImmutableDictionary.CreateBuilder<Stage, UnanchoredEnds>();
        foreach (var stage in Stages.InOrder)
        {
            // Each end, independently - one bearing's anchorage says nothing about the other. An end is unanchored
            // when the step reads its anchorage as not holding at any placed section on that half.
            bool holds(bool left) =>
                solvedAt.Where(pair => pair.Key <= definition.Length_m / 2 == left)
                        .Select(pair => pair.Value.Stages[stage])
                        .OfType<StageOutcome<TState>.Solved>()
                        .Any(solved => step.EndAnchorageHolds(solved) is false);
            // True when some solved section on that half reads EndAnchorageHolds as false. A
            // section at exactly L/2 counts to the left half. A null reading or an unsolved stage
            // outcome counts toward neither.
            var left = holds(left: true);
            var right = holds(left: false);
            if (left || right)
                unanchored.Add(stage, new UnanchoredEnds(left, right));
        }
        return unanchored.ToImmutable();
    }

    /// <summary>
    /// True when x_m lies between a top-face point load and an <i>unanchored</i> support whose distance to the load is
    /// under twice the section height.
    /// </summary>
    internal static bool BetaReaches(
        MemberDefinition definition,
        SectionFacts facts,
        ImmutableDictionary<Stage, UnanchoredEnds> unanchored,
        double x_m) =>
        unanchored.Any(pair =>
        {
            // Distances are taken from the support centerline X_m, not the inner face. With height
            // 1.0, support at 0.5 and a top-face load at 2.3, the gap is 1.8 < 2.0. Every x in
            // [0.5, 2.3], give or take 1 µm, then reaches.
            var supports = definition.StageChain[pair.Key].Supports;
            return new[] { (pair.Value.Left, supports.Left.X_m), (pair.Value.Right, supports.Right.X_m) }
                       .Where(end => end.Item1)
                       .Any(end =>
                           definition.Loads.OfType<MemberLoad.Point>().Any(point =>
                               point.OnTheTopFace
                               && Math.Abs(point.X_m - end.Item2) < 2 * facts.Height_m
                               && x_m >= Math.Min(point.X_m, end.Item2) - SamePlace_m
                               && x_m <= Math.Max(point.X_m, end.Item2) + SamePlace_m));
        });

    /// <summary>A point load's x located in the span between the face and its d shoulder -
    /// or null when none is. Nearest the face wins; the load's stirrup draw still sits at its own x.</summary>
    private static double? PointLoadWithin(MemberDefinition definition, Stage stage, double face_m, double at_m) =>
        definition.Loads.OfType<MemberLoad.Point>()
            .Where(point => point.Window.Covers(stage)
                            && point.X_m >= Math.Min(face_m, at_m) - SamePlace_m
                            && point.X_m <= Math.Max(face_m, at_m) + SamePlace_m)
            .Select(point => (double?)point.X_m)
            .OrderBy(x_m => Math.Abs(x_m!.Value - face_m))
            .FirstOrDefault();

    /// <summary>A stage's own dv at this face - null when no section was solved there for the stage.</summary>
    private static double? DepthAt<TState>(
        ISectionStep<TState> step,
        IReadOnlyDictionary<double, SectionResult<TState>> solvedAt,
        double face_m,
        Stage stage) =>
        solvedAt.FirstOrDefault(pair => Math.Abs(pair.Key - face_m) <= SamePlace_m).Value?.Stages[stage]
            is StageOutcome<TState>.Solved solved
            ? step.ShearEffectiveDepth_m(solved)
            : null;
}

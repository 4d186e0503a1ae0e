using System;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// A load on the element as the elevation view needs it. It is built once and read by both the
/// checking plan and the drawing, so the two cannot say different things.
/// </summary>
public abstract record ElevationLoad {
    private readonly string name;
    private readonly PrecastLoadCategory category;
    private readonly double magnitude;
    private readonly ImmutableArray<TextPart> full;
    private readonly ElevationLoadSource source;
    /// <summary>
    /// Where the load runs along the axis.
    /// </summary>
    public abstract LoadExtent Extent { get; }

    /// <summary>
    /// The constructor is private, so only the nested Distributed and Concentrated records can
    /// derive. That keeps switches over the two shapes complete.
    /// </summary>
    private ElevationLoad(
        ElevationLoadSource source,
        string name,
        ImmutableArray<TextPart> full,
        PrecastLoadCategory category,
        double magnitude) {
        this.source = source;
        this.name = name;
        this.full = full;
        this.category = category;
        this.magnitude = magnitude;
    }

    /// <summary>
    /// The entered load's own name, or "Self-weight", "Joint grout", "Structural topping".
    /// </summary>
    public string Name {
        get => name;
    }

    /// <summary>
    /// The code's load category.
    /// </summary>
    public PrecastLoadCategory Category {
        get => category;
    }

    /// <summary>
    /// The peak intensity, as an absolute value.
    /// </summary>
    public double Magnitude {
        get => magnitude;
    }

    /// <summary>
    /// The label, as text parts.
    /// </summary>
    public ImmutableArray<TextPart> Full {
        get => full;
    }

    /// <summary>
    /// The label as plain text.
    /// </summary>
    public string Label {
        // The plain text is rebuilt from the parts on every read.
        get => PrecastElementCopy.Plain(Full);
    }

    /// <summary>
    /// Where the load comes from: an entered load, or the member's own weight, grout or topping.
    /// </summary>
    public ElevationLoadSource Source {
        get => source;
    }

    /// <summary>
    /// The member's own weight over its whole length, stepped where its runs carry different
    /// intensities.
    /// </summary>
    public static ElevationLoad SelfWeight(double length_m, SelfWeightAlong selfWeight) {
        var source = new ElevationLoadSource.SelfWeight();
        // A uniform weight keeps empty steps and shares of one, so it draws as a plain constant
        // load.
        return new Distributed(source, "Self-weight", MemberDrawingCopy.LoadLabel("Self-weight", LoadCopy.SelfWeightValue(selfWeight), new PrecastLoadCategory.Permanent()), 0d, length_m, 1d, 1d, new PrecastLoadCategory.Permanent(), Peak(selfWeight)) { Steps = selfWeight switch {
            SelfWeightAlong.Uniform => ImmutableArray<ElevationStep>.Empty,
            SelfWeightAlong.Varying varying => Stepped(varying.Runs),
            _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(selfWeight)
        } };
    }

    /// <summary>
    /// The joint grout over the whole length, stepped like the self-weight.
    /// </summary>
    public static ElevationLoad JointGrout(double length_m, SelfWeightAlong grout) {
        var source = new ElevationLoadSource.JointGrout();
        return new Distributed(source, "Joint grout", MemberDrawingCopy.LoadLabel("Joint grout", LoadCopy.SelfWeightValue(grout), new PrecastLoadCategory.Permanent()), 0d, length_m, 1d, 1d, new PrecastLoadCategory.Permanent(), Peak(grout)) { Steps = grout switch {
            SelfWeightAlong.Uniform => ImmutableArray<ElevationStep>.Empty,
            SelfWeightAlong.Varying varying => Stepped(varying.Runs),
            _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(grout)
        } };
    }

    /// <summary>
    /// The structural topping over the whole length — its wet weight while wet, its hardened
    /// weight otherwise.
    /// </summary>
    public static ElevationLoad Topping(double length_m, ToppingWeight weight, bool wet) {
        // Only one of the two topping weights is drawn, chosen by the wet flag, and the label name
        // follows the same flag.
        var along = wet ? weight.Wet : weight.Hardened;
        var source = new ElevationLoadSource.Topping();
        return new Distributed(source, "Structural topping", MemberDrawingCopy.LoadLabel(LoadCopy.ToppingWeightName(wet), LoadCopy.SelfWeightValue(along), new PrecastLoadCategory.Permanent()), 0d, length_m, 1d, 1d, new PrecastLoadCategory.Permanent(), Peak(along)) { Steps = along switch {
            SelfWeightAlong.Uniform => ImmutableArray<ElevationStep>.Empty,
            SelfWeightAlong.Varying varying => Stepped(varying.Runs),
            _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(along)
        } };
    }

    /// <summary>
    /// Max throws here too on an empty run list. The peak is the largest absolute intensity, so an
    /// upward run can set it.
    /// </summary>
    private static double Peak(SelfWeightAlong weight) => weight switch {
        SelfWeightAlong.Uniform uniform => Math.Abs(uniform.Downward_kNPerM),
        SelfWeightAlong.Varying varying => varying.Runs.Max(run => Math.Abs(run.Downward_kNPerM)),
        _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(weight)
    };

    /// <summary>
    /// The steps of a varying weight, ordered by station, each at its intensity as a share of the
    /// greatest; empty where the greatest is not positive or all runs carry the same intensity.
    /// </summary>
    private static ImmutableArray<ElevationStep> Stepped(ImmutableArray<SelfWeightRun> runs) {
        // LINQ Max throws on an empty sequence, so a varying weight must hold at least one run.
        var most = runs.Max(run => run.Downward_kNPerM);
        // Both tests are written as negations so that a NaN greatest intensity, like zero or a
        // negative one, yields no steps. With all runs equal, the load draws as plain constant
        // instead. Example: runs of 2, 3 and 4 kN/m give shares 0.5, 0.75 and 1.
        return !(most > 0) || runs.Select(run => run.Downward_kNPerM).Distinct().Count() <= 1
            ? ImmutableArray<ElevationStep>.Empty
            : ImmutableCollectionsMarshal.AsImmutableArray(runs.OrderBy(run => run.From_m).Select(run => new ElevationStep(run.From_m, run.To_m, run.Downward_kNPerM / most)).ToArray());
    }

    /// <summary>
    /// The record of an entered load: its name and category, its label, and where it runs.
    /// </summary>
    public static ElevationLoad Of(PrecastLoad load, double length_m) {
        ArgumentNullException.ThrowIfNull(load);

        // The entered load's id goes into the source so the drawing and the checking plan can
        // trace each record back to the load it came from.
        var source = new ElevationLoadSource.Entered(load.Id);
        var name = load.Name;
        var figure = LoadCopy.ValueOf(load.Shape);
        return load.Shape switch {
            PrecastLoadShape.Point point => new Concentrated(source, name, MemberDrawingCopy.LoadLabel(name, figure, load.Category), point.X_m, load.Category, Math.Abs(point.Downward_kN)),
            PrecastLoadShape.Uniform uniform => Spread(source, name, figure, uniform.Along, length_m, 1d, 1d, load.Category, Math.Abs(uniform.Downward_kNPerM2)),
            PrecastLoadShape.Trapezoid trapezoid => Spread(source, name, figure, trapezoid.Along, length_m, Share(trapezoid.StartDownward_kNPerM2, trapezoid.EndDownward_kNPerM2), Share(trapezoid.EndDownward_kNPerM2, trapezoid.StartDownward_kNPerM2), load.Category, Math.Max(Math.Abs(trapezoid.StartDownward_kNPerM2), Math.Abs(trapezoid.EndDownward_kNPerM2))),
            PrecastLoadShape.Line line => Spread(source, name, figure, line.Along, length_m, 1d, 1d, load.Category, Math.Abs(line.Downward_kNPerM)),
            PrecastLoadShape.LedgeLine ledgeLine => Spread(source, name, figure, ledgeLine.Along, length_m, 1d, 1d, load.Category, Math.Abs(ledgeLine.LeftDownward_kNPerM + ledgeLine.RightDownward_kNPerM)),
            _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(load.Shape)
        };
    }

    // One end's share of the larger of the two ends; one where neither carries anything.
    private static double Share(double value, double other) {
        var largest = Math.Max(Math.Abs(value), Math.Abs(other));
        // The negated test also returns one for a NaN largest value, so both ends then draw at the
        // full peak. Example: ends of 2 and 5 give this end 0.4 and the other 1.
        return !(largest > 0) ? 1d : Math.Abs(value) / largest;
    }

    /// <summary>
    /// A distributed load over the whole member or over its stated stretch.
    /// </summary>
    private static Distributed Spread(ElevationLoadSource.Entered source, string name, string figure, PrecastExtent along, double length_m, double startShare, double endShare, PrecastLoadCategory category, double magnitude)
        => along switch {
            PrecastExtent.FullLength => new Distributed(source, name, MemberDrawingCopy.LoadLabel(name, figure, category), 0d, length_m, startShare, endShare, category, magnitude),
            PrecastExtent.Between between => new Distributed(source, name, MemberDrawingCopy.LoadLabel(name, figure, category, between.Start_m, between.End_m), between.Start_m, between.End_m, startShare, endShare, category, magnitude),
            _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(along)
        };

    /// <summary>
    /// A load spread over a stretch or the whole member, evenly, sloped or stepped.
    /// </summary>
    public sealed record Distributed : ElevationLoad {
        /// <summary>
        /// Starting from Empty rather than a default array means reading Steps never meets a
        /// default ImmutableArray, whose members throw.
        /// </summary>
        private readonly ImmutableArray<ElevationStep> steps = ImmutableArray<ElevationStep>.Empty;
        private readonly double start_m;
        private readonly double end_m;
        private readonly double startShare;
        private readonly double endShare;
        public Distributed(ElevationLoadSource source, string name, ImmutableArray<TextPart> full, double start_m, double end_m, double startShare, double endShare, PrecastLoadCategory category, double magnitude) : base(source, name, full, category, magnitude) {
            this.start_m = start_m;
            this.end_m = end_m;
            this.startShare = startShare;
            this.endShare = endShare;
        }

        /// <summary>
        /// Where the stretch starts along the axis.
        /// </summary>
        public double Start_m { get => start_m; }

        /// <summary>
        /// Where the stretch ends along the axis.
        /// </summary>
        public double End_m { get => end_m; }

        /// <summary>
        /// The share of the peak at the start, from 0 to 1; one for a constant load.
        /// </summary>
        public double StartShare { get => startShare; }

        /// <summary>
        /// The share of the peak at the end, from 0 to 1; one for a constant load.
        /// </summary>
        public double EndShare { get => endShare; }

        /// <summary>
        /// Whether the two ends carry different shares of the peak.
        /// </summary>
        public bool IsSloped { get => StartShare != EndShare; }

        /// <summary>
        /// The steps of a stepped profile, one per run; empty otherwise.
        /// </summary>
        public ImmutableArray<ElevationStep> Steps { get => steps; init => steps = value; }

        /// <inheritdoc />
        public override LoadExtent Extent => new LoadExtent.Between(Start_m, End_m);
    }

    /// <summary>
    /// A point load at one station.
    /// </summary>
    public sealed record Concentrated : ElevationLoad {
        private readonly double x_m;

        public Concentrated(ElevationLoadSource source, string name, ImmutableArray<TextPart> full, double x_m, PrecastLoadCategory category, double magnitude) : base(source, name, full, category, magnitude) => this.x_m = x_m;

        /// <summary>
        /// The point's x along the axis, from the near end.
        /// </summary>
        public double X_m { get => x_m; }

        /// <inheritdoc />
        public override LoadExtent Extent => new LoadExtent.At(X_m);
    }
}

/// <summary>
/// One run of a stepped load: its stretch and its intensity as a share of the peak.
/// </summary>
public sealed record ElevationStep(double From_m, double To_m, double Share);

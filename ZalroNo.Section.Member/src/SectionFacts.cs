using System;
using System.Collections.Immutable;

using ZalroNo.Section.DomainObjects.Materials;

namespace ZalroNo.Section.Member;

/// <summary>
/// What a step is given to work out its answer about one section: its size, its concrete, its
/// strand and the context it was built in.
/// </summary>
public sealed record SectionFacts
{
    /// <summary>
    /// Shorthand for a section with no width offset, no joint allowance and no cuts.
    /// </summary>
    public SectionFacts(double height_m, double width_m,
        double concreteArea_m2, double notionalSize_m,
        ConcreteGrade concrete,
        ImmutableArray<StrandLayerLengths> strandLayers)
        : this(height_m, width_m, concreteArea_m2, notionalSize_m, concrete, strandLayers,
            0, 0, new SectionCuts.NotTaken())
    { }

    /// <summary>
    /// Throws ArgumentException on the first value that fails, naming the value and its unit.
    /// </summary>
    public SectionFacts(double height_m, double width_m,
        double concreteArea_m2, double notionalSize_m,
        ConcreteGrade concrete,
        ImmutableArray<StrandLayerLengths> strandLayers,
        double nominalToRealWidthOffset_m,
        double jointAllowance_m,
        SectionCuts cuts)
    {
        // Every dimension must be finite: sizes above zero, offsets zero or more.
        if (!(height_m > 0) || !double.IsFinite(height_m))
            throw new ArgumentException(
                $"A section needs a height above zero; got {height_m} m.");
        // NaN fails every check here, since no comparison with it is true; infinities are caught
        // by IsFinite.
        if (!(width_m > 0) || !double.IsFinite(width_m))
            throw new ArgumentException(
                $"A section needs a width above zero; got {width_m} m.");
        if (!(concreteArea_m2 > 0) || !double.IsFinite(concreteArea_m2))
            throw new ArgumentException(
                $"A section needs a concrete area above zero; got {concreteArea_m2} m².");
        // Notional size example: a 1.2 m by 0.2 m rectangle has A_c = 0.24 m² and u = 2.8 m, so h0
        // = 0.48 / 2.8 ≈ 0.171 m.
        if (!(notionalSize_m > 0) || !double.IsFinite(notionalSize_m))
            throw new ArgumentException(
                $"A section needs a notional size h0 = 2A_c/u above zero; got {notionalSize_m} m.");
        // The offsets, unlike the sizes, may be zero, which stands for no offset or no joint.
        if (!(nominalToRealWidthOffset_m >= 0) || !double.IsFinite(nominalToRealWidthOffset_m))
            throw new ArgumentException(
                $"A section's nominal-to-real width offset must be zero or more; got {nominalToRealWidthOffset_m} m.");
        if (!(jointAllowance_m >= 0) || !double.IsFinite(jointAllowance_m))
            throw new ArgumentException(
                $"A section's joint allowance must be zero or more; got {jointAllowance_m} m.");

        // Only the numbers are checked; the grade, strand layers and cuts are kept as given.
        Height_m = height_m;
        Width_m = width_m;
        ConcreteArea_m2 = concreteArea_m2;
        NotionalSize_m = notionalSize_m;
        Concrete = concrete;
        StrandLayers = strandLayers;
        NominalToRealWidthOffset_m = nominalToRealWidthOffset_m;
        JointAllowance_m = jointAllowance_m;
        Cuts = cuts;
    }

    /// <summary>
    /// The properties set by init below do not pass through these checks, so their values are taken
    /// as given.
    /// </summary>
    public double Height_m { get; }
    public double Width_m { get; }
    public double ConcreteArea_m2 { get; }
    public double NotionalSize_m { get; }
    public ConcreteGrade Concrete { get; }

    /// <summary>
    /// The strand the section carries, layer by layer.
    /// </summary>
    public ImmutableArray<StrandLayerLengths> StrandLayers { get; }

    /// <summary>
    /// Each debonded layer together with the lengths at its ends where it carries no force.
    /// Empty where nothing is debonded.
    /// </summary>
    public ImmutableArray<(StrandLayerLengths Strands, DebondedLengths Ends)> DebondedLayers { get; init; } =
        ImmutableArray<(StrandLayerLengths Strands, DebondedLengths Ends)>.Empty;

    /// <summary>
    /// How far the real width lies from the nominal one; zero where they are the same.
    /// </summary>
    public double NominalToRealWidthOffset_m { get; }

    /// <summary>
    /// The allowance for a joint at this section; zero where there is none.
    /// </summary>
    public double JointAllowance_m { get; }

    /// <summary>
    /// The cuts made into the section, or <see cref="SectionCuts.NotTaken"/> where there are none.
    /// </summary>
    public SectionCuts Cuts { get; }

    /// <summary>
    /// Whether the section is measured as a beam.
    /// </summary>
    public bool IsBeam { get; init; }

    /// <summary>
    /// Whether the section is measured as a slab strip.
    /// </summary>
    public bool IsSlabStrip { get; init; }

    /// <summary>
    /// How the section was cured; not stated unless given.
    /// </summary>
    public HeatCuring HeatCuring { get; init; } = new HeatCuring.NotStated();

    /// <summary>
    /// The supports at the ends of the section, where given.
    /// </summary>
    public LedgeBearings LedgeBearings { get; init; }

    /// <summary>
    /// The area of the largest opening in the panel the section goes through - zero where there
    /// is none.
    /// </summary>
    public double LargestCoreArea_m2 { get; init; }

    /// <summary>
    /// The in-situ topping, for a section that has one.
    /// </summary>
    public ToppingFacts? Topping { get; init; }

    /// <summary>
    /// The stages held while the slabs are placed; empty where there are none.
    /// </summary>
    public ImmutableArray<Stage> HeldWhileTheSlabsArePlaced { get; init; } =
        ImmutableArray<Stage>.Empty;
}

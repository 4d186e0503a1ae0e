namespace ZalroNo.Section.Core.Services.FixLevers;

/// <summary>
/// A single change to a section's reinforcement, dimensions or concrete class.
/// </summary>
public abstract record LeverChange
{
    /// <summary>
    /// The constructor is private so that only types nested in LeverChange can call it; the records
    /// declared here reach it because nested types may use the enclosing type's private members.
    /// This keeps the set of changes to the ones listed in this file, so code that matches on a
    /// LeverChange can treat these records as every case. A new kind of change has to be added here
    /// as another nested record, with its Kind chosen. LinkSpacing and LinkDiameter both report
    /// LeverKind.Links, so grouping by Kind alone will not tell them apart.
    /// </summary>
    private LeverChange()
    {
    }

    /// <summary> The kind of lever the change belongs to.</summary>
    public abstract LeverKind Kind { get; }

    /// <summary> An addition of bars to one layer.</summary>
    /// <param name="Face">The face carrying the bars.</param>
    /// <param name="Diameter_mm">The bar diameter.</param>
    /// <param name="From">The bar count on entry.</param>
    /// <param name="To">The bar count the layer should take.</param>
    public sealed record BarsAdded(
        LayerFace Face,
        double Diameter_mm,
        int From,
        int To) : LeverChange
    {
        /// <inheritdoc />
        public override LeverKind Kind => LeverKind.BarCount.Instance;
    }

    /// <summary> A shift of one layer's bar diameter.</summary>
    /// <param name="Face">The face carrying the layer.</param>
    /// <param name="Count">The number of bars in the layout.</param>
    /// <param name="From_mm">The layout's diameter on entry.</param>
    /// <param name="To_mm">The diameter the layout should take.</param>
    public sealed record LayerDiameter(
        LayerFace Face,
        int Count,
        double From_mm,
        double To_mm) : LeverChange
    {
        /// <inheritdoc />
        public override LeverKind Kind => LeverKind.BarDiameter.Instance;
    }

    /// <summary> A shift of one link layout's spacing.</summary>
    /// <param name="From_mm">The spacing on entry.</param>
    /// <param name="To_mm">The spacing the layout should take.</param>
    public sealed record LinkSpacing(
        double From_mm,
        double To_mm) : LeverChange
    {
        /// <inheritdoc />
        public override LeverKind Kind => LeverKind.Links.Instance;
    }

    /// <summary> A shift of one link layout's diameter.</summary>
    /// <param name="From_mm">The diameter on entry.</param>
    /// <param name="To_mm">The diameter the layout should take.</param>
    public sealed record LinkDiameter(
        double From_mm,
        double To_mm) : LeverChange
    {
        /// <inheritdoc />
        public override LeverKind Kind => LeverKind.Links.Instance;
    }

    /// <summary>
    /// The addition of a link layout to a section.
    /// </summary>
    /// <param name="Diameter_mm">The diameter of each link leg.</param>
    /// <param name="Spacing_mm">The longitudinal spacing of the links.</param>
    /// <param name="Legs">The number of legs per link.</param>
    public sealed record LinksAdded(
        double Diameter_mm,
        double Spacing_mm,
        int Legs) : LeverChange
    {
        /// <inheritdoc />
        public override LeverKind Kind => LeverKind.LinksAdded.Instance;
    }

    /// <summary> A shift of the section's height.</summary>
    /// <param name="From_mm">The height on entry.</param>
    /// <param name="To_mm">The height the section should take.</param>
    public sealed record Height(
        double From_mm,
        double To_mm) : LeverChange
    {
        /// <inheritdoc />
        public override LeverKind Kind => LeverKind.SectionHeight.Instance;
    }

    /// <summary> A shift of the section's width.</summary>
    /// <param name="From_mm">The width on entry.</param>
    /// <param name="To_mm">The width the section should take.</param>
    public sealed record Width(
        double From_mm,
        double To_mm) : LeverChange
    {
        /// <inheritdoc />
        public override LeverKind Kind => LeverKind.SectionWidth.Instance;
    }

    /// <summary> A shift of the concrete class.</summary>
    /// <param name="From">The class on entry.</param>
    /// <param name="To">The class the section should take.</param>
    public sealed record ConcreteClass(
        string From,
        string To) : LeverChange
    {
        /// <inheritdoc />
        public override LeverKind Kind => LeverKind.ConcreteClass.Instance;
    }
}

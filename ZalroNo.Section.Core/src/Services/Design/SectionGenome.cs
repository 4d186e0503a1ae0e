namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// The phenotype of a solution, ie the values for the variables to be optimised
/// </summary>
/// <remarks>
/// All values are integers. They can be exponents, micro dimensions or cents.
/// In all cases we are using the smallest available precision of the measurement type; for millimetres can be represent as being micrometres
/// </remarks>
public sealed record SectionGenome
{
    /// <summary>
    /// Complete optimisation data about whichever section type is being optimised
    /// </summary>
    public required GeometryGenes Geometry { get; init; }

    /// <summary>
    /// The height of the lowest row of reinforcement in a section. This rung is the one closest to the floor.
    /// </summary>
    public required int BottomRungAboveTheFloor { get; init; }

    /// <summary>
    /// The height of the highest row of reinforcement in a section. This rung is the one closest to the top.
    /// </summary>
    public required int TopRungAboveTheFloor { get; init; }

    /// <summary>
    /// The setback (distance / spacing) of the side bars from the edge of the section
    /// </summary>
    public required int SideRung { get; init; }

    /// <summary>
    /// A number between <see langword="0"/> and <code>
    /// <see cref="BottomRungAboveTheFloor"/> / ( <see cref="BottomRungAboveTheFloor"/> + <see cref="TopRungAboveTheFloor"/>
    /// ) </code>
    /// . Zero has all bars in the top rung of the main reinforcing and one has all bars in the bottom. A value in between has bars distributed
    /// between the rungs (biased to the bottom).
    /// </summary>
    public required int Bias { get; init; }

    /// <summary>
    /// Link size, stored like every other dimension here as an integer in the smallest unit of its
    /// measurement.
    /// </summary>
    public required int LinkDiameter { get; init; }
    /// <summary>
    /// A count of legs rather than a measurement, so the smallest-unit rule does not apply to it.
    /// </summary>
    public required int LinkLegs { get; init; }
    public required int LinkSpacing { get; init; }

    /// <summary>
    /// Held in the smallest unit like the rung heights. Nothing in this record ties it to
    /// BottomRungAboveTheFloor, TopRungAboveTheFloor or SideRung, so keeping them consistent is up
    /// to whoever builds the genome.
    /// </summary>
    public required int Cover { get; init; }
}

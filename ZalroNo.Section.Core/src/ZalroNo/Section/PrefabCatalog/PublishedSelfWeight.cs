namespace ZalroNo.Section.PrefabCatalog;

/// <summary>
/// The self-weight a handbook publishes beside a section, in the shape a
/// handbook publishes it in.
/// </summary>
/// <remarks>
/// <para>
/// <see cref="Bare"/> is the unjointed weight, and every shear figure a
/// producer reads off this record is read off it.
/// </para>
/// <para>
/// <see cref="Jointed"/> and <see cref="GroutedChannelPerMetre_kg"/> are
/// only set where the handbook publishes a grouted channel for the unit.
/// </para>
/// <para>
/// <see cref="Basis"/> states how <see cref="Bare"/> was obtained.
/// </para>
/// </remarks>
public sealed record PublishedSelfWeight
{
    /// <summary>
    /// Self-weight of the cross-section <em>without</em> any grouted channel.
    /// </summary>
    /// <remarks>
    /// This is the figure every shear producer must read.
    /// </remarks>
    public required PublishedPerSquareMetre Bare { get; init; }

    /// <summary>How <see cref="Bare"/> was obtained.</summary>
    public required PublishedSelfWeightBasis Basis { get; init; }

    /// <summary>
    /// <see cref="Bare"/> normalised over the unit's module width, in
    /// millimetres; <c>null</c> where no such normalisation applies.
    /// </summary>
    public required double? NormalisedOverModuleWidth_mm { get; init; }

    /// <summary>
    /// Where the handbook printed this; <c>null</c> where nothing was printed.
    /// </summary>
    public required string? Citation { get; init; }

    /// <summary>
    /// Self-weight of the cross-section <em>with</em> the normal grouted
    /// channel. <c>null</c> where the handbook publishes no grouted channel
    /// for it.
    /// </summary>
    public PublishedPerSquareMetre? Jointed { get; init; }

    /// <summary>
    /// The grouted channel on its own, in kilograms per metre of length.
    /// <c>null</c> where no grouted channel is published.
    /// </summary>
    public double? GroutedChannelPerMetre_kg { get; init; }
}

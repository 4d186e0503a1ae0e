namespace ZalroNo.Section.Core.State;

/// <summary>
/// The concrete of a calculation request: the <b>structural grade</b> the
/// design is checked in, and the aggregate and stress-block settings that
/// go with it.
/// </summary>
public sealed record ConcreteState
{
    /// <summary>
    /// The grade a project starts with before any owner chose one.
    /// </summary>
    public static ZalroNo.Section.DomainObjects.Materials.ConcreteGrade SeedGrade { get; } =
        ZalroNo.Section.DomainObjects.Materials.StandardMaterials.Concrete.Named("C30/37")!;

    /// <summary>The structural grade the design is checked in.</summary>
    public required ZalroNo.Section.DomainObjects.Materials.ConcreteGrade Grade { get; init; }

    /// <summary>
    /// Largest aggregate, in millimetres; 16 mm by default.
    /// </summary>
    public double MaxAggregateSize_mm { get; init; } = 16.0;

    /// <summary>
    /// Whether the coarse aggregate is of the stronger kind; handed to the
    /// shear checks with the aggregate size.
    /// </summary>
    public bool StrongCoarseAggregate { get; init; }

    /// <summary>
    /// The aggregate description behind the shear checks: the maximum
    /// aggregate size and whether the coarse aggregate is strong.
    /// </summary>
    public ZalroNo.DesignCodes.Eurocode2.NationalAnnexes.ShearAggregate ShearAggregate() =>
        new(
            UnitsNet.Length.FromMillimeters(MaxAggregateSize_mm),
            StrongCoarseAggregate);

    /// <summary>
    /// Designer-owned: the concrete compression zone's stress block follows
    /// the parabola-rectangle diagram rather than <c>λ</c>, <c>η</c>.
    /// </summary>
    public bool UseParabolicRectangular { get; init; } = false;

    /// <summary>
    /// Every instance field of the record feeds the hash. The static SeedGrade does not.
    /// </summary>
    public int ComputeHash() => HashCode.Combine(
        MaxAggregateSize_mm, StrongCoarseAggregate, UseParabolicRectangular, Grade);
}

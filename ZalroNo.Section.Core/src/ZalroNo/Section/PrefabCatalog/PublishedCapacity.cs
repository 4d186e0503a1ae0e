namespace ZalroNo.Section.PrefabCatalog;

/// <summary>
/// A hollow-core profile's declared published capacity values — its ultimate moment,
/// its nominal moment and its ultimate shear — together with the published inputs of the
/// design-guide row they were matched to and the methods and citation behind them.
/// </summary>
public sealed record PublishedCapacity
{
    /// <summary>
    /// The matched row's pattern name.
    /// </summary>
    public required string PatternName { get; init; }

    /// <summary>
    /// The declared ultimate moment, in kN·m.
    /// </summary>
    public required double M_u_kNm { get; init; }

    /// <summary>
    /// The declared nominal moment, in kN·m.
    /// </summary>
    public required double M_r_kNm { get; init; }

    /// <summary>
    /// The declared ultimate shear, in kN.
    /// </summary>
    public required double V_u_kN { get; init; }

    /// <summary>
    /// The declared number of strands.
    /// </summary>
    public required int StrandCount { get; init; }

    /// <summary>
    /// The declared initial prestress force per strand, in kN.
    /// </summary>
    public required double ForcePerStrand_kN { get; init; }

    /// <summary>
    /// The declared concrete grade.
    /// </summary>
    public required string ConcreteGrade { get; init; }

    /// <summary>
    /// The basis on which the capacity values were established.
    /// </summary>
    public required PublishedCapacityBasis Basis { get; init; }

    /// <summary>
    /// The method by which the shear capacity was established.
    /// </summary>
    public required string ShearMethod { get; init; }

    /// <summary>
    /// The method by which the moment capacities were established.
    /// </summary>
    public required string MomentMethod { get; init; }

    /// <summary>
    /// The source the capacity values are cited from.
    /// </summary>
    public required string Citation { get; init; }
}

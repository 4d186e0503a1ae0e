using System.Text.Json.Serialization;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// The arrangement of prestressing steel in the cross-section.
/// </summary>
[JsonDerivedType(typeof(DiscreteStrands), "discrete")]
[JsonDerivedType(typeof(SmearedSlabStrands), "smearedSlab")]
public abstract record PrestressLayout
{
    /// <summary>Total strands in the arrangement.</summary>
    [JsonIgnore]
    public abstract int StrandCount
    {
        get;
    }

    /// <summary>Total prestressing steel area, A<sub>ps</sub> (mm²).</summary>
    [JsonIgnore]
    public abstract double TotalStrandArea_mm2
    {
        get;
    }

    /// <summary>The arrangement's initial prestress force (N).</summary>
    [JsonIgnore]
    public abstract double InitialPrestressForce_N
    {
        get;
    }

    /// <summary>Initial stresses of the arrangement's prestressing steel (MPa).</summary>
    [JsonIgnore]
    public abstract IReadOnlyList<double> InitialStresses_MPa
    {
        get;
    }

    /// <summary>Whether the arrangement carries no prestressing steel.</summary>
    [JsonIgnore]
    public abstract bool IsEmpty
    {
        get;
    }

    /// <summary>
    /// Resolves each strand's position, area and identity for the given strip width.
    /// </summary>
    public abstract IEnumerable<(double X, double Y, double Area_mm2, Guid StrandId)> ResolvePlacements(double stripWidth_mm);

    /// <summary>
    /// Groups the prestressing steel into tendon levels for the given strip width.
    /// </summary>
    public abstract IReadOnlyList<TendonLevel> TendonLevels(double stripWidth_mm);

    /// <summary>Folds the arrangement into a hash value.</summary>
    public abstract int ComputeHash();

    /// <summary>Dispatches on the kind of arrangement.</summary>
    public abstract TResult Match<TResult>(Func<DiscreteStrands, TResult> discrete, Func<SmearedSlabStrands, TResult> smeared);

    /// <summary>
    /// Only types in this assembly can derive from this record, so the two Match cases cover every
    /// layout.
    /// </summary>
    private protected PrestressLayout()
    {
    }

    /// <summary>The resolved strand positions for the given strip width.</summary>
    public IEnumerable<(double x, double y)> ResolvePositions(double stripWidth_mm) =>
        ResolvePlacements(stripWidth_mm).Select(p => (p.X, p.Y));

    /// <summary>
    /// True only when both layouts are the same kind and match element by element in the same
    /// order, using exact double equality. Counts are checked first because Zip stops at the
    /// shorter list. Strand Ids and initial stresses are not compared, so layouts that differ only
    /// in those count as the same arrangement.
    /// </summary>
    public bool IsTheSameArrangementAs(PrestressLayout other) => Match(
        mine => other is DiscreteStrands stated
             && mine.IndividualStrandDiameter_mm == stated.IndividualStrandDiameter_mm
             && mine.Strands.Count == stated.Strands.Count
             && mine.Strands.Zip(stated.Strands, (placed, stated) =>
                    placed.X == stated.X && placed.Y == stated.Y && placed.StrandCount == stated.StrandCount && placed.A_p_strand_mm2 == stated.A_p_strand_mm2).All(same => same),
        mine => other is SmearedSlabStrands stated
             && mine.Layers.Count == stated.Layers.Count
             && mine.Layers.Zip(stated.Layers, (placed, stated) =>
                    placed.A_p_strand_mm2 == stated.A_p_strand_mm2 && placed.Diameter_mm == stated.Diameter_mm && placed.Spacing_mm == stated.Spacing_mm && placed.Depth_Y_mm == stated.Depth_Y_mm)
                .All(same => same));
}

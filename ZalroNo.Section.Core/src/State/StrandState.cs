namespace ZalroNo.Section.Core.State;

/// <summary>
/// A single prestressing strand placement in the cross-section.
/// </summary>
public sealed record StrandState
{
    /// <summary>Stable identity of the strand.</summary>
    public Guid Id
    {
        get; init;
    }

    /// <summary>
    /// Horizontal position of the strand.
    /// </summary>
    public double X
    {
        get; init;
    }

    /// <summary>
    /// Vertical position of the strand.
    /// </summary>
    public double Y
    {
        get; init;
    }

    /// <summary>Strands represented at this one location.</summary>
    public int StrandCount
    {
        get; init;
    } = 1;

    /// <summary>Nominal cross-sectional area per strand, A<sub>ps</sub> (mm²).</summary>
    public double A_p_strand_mm2
    {
        get; init;
    } = 150;

    /// <summary>Initial stress per strand (MPa).</summary>
    public double InitialStress_MPa
    {
        get; init;
    } = 1395;

    /// <summary>
    /// Each call draws a new Guid, so two strands created at the same point stay distinct. Area and
    /// stress keep their defaults of 150 mm² and 1395 MPa.
    /// </summary>
    public static StrandState Create(double x, double y, int strandCount = 1) => new() { Id = Guid.NewGuid(), X = x, Y = y, StrandCount = strandCount };
}

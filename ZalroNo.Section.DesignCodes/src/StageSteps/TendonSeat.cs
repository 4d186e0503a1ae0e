namespace ZalroNo.Section.DesignCodes.StageSteps;

/// <summary>
/// Discriminated union for tendon seating location: either embedded in concrete or within a void (duct).
/// </summary>
public abstract record TendonSeat
{
    /// <summary>
    /// Private so that seat kinds live here. Matches over InConcrete and InVoid need a new branch
    /// for each added kind.
    /// </summary>
    private TendonSeat() { }

    /// Tendon seated in solid concrete.
    public sealed record InConcrete : TendonSeat;

    /// Tendon seated within a void (duct).
    public sealed record InVoid : TendonSeat;
}

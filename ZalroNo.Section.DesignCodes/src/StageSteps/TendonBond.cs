namespace ZalroNo.Section.DesignCodes.StageSteps;

/// <summary>
/// Discriminated union for tendon bond: pretensioned with a bonded length,
/// or post-tensioned and grouted after transfer with a seat location.
/// </summary>
public abstract record TendonBond
{
    /// <summary>
    /// Private so that bond kinds are declared here. Code telling Pretensioned from
    /// PostTensionedGroutedAfterTransfer must handle any kind added alongside them.
    /// </summary>
    private TendonBond() { }

    /// Pre-tensioned tendon with its bonded length in metres.
    public sealed record Pretensioned(double BondedLength_m) : TendonBond;

    /// Post-tensioned tendon grouted after transfer, seated in concrete or in a void.
    public sealed record PostTensionedGroutedAfterTransfer(TendonSeat Seat) : TendonBond;
}

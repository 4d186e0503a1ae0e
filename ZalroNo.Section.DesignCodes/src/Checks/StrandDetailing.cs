namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>
/// The design standard's notional row spacing of a pretensioned strand: the check is done only when
/// the user gates the row at Spacing Duct and Layer Positions, so a pass certifies the row at the
/// spacing the standard checks it at, not only the alignment the user entered.
/// </summary>
public abstract record StrandDetailing
{
    /// <summary>
    /// The private constructor keeps the cases closed to the two nested records, so a match over
    /// them is complete.
    /// </summary>
    private StrandDetailing() { }

    public sealed record Checked : StrandDetailing;

    public sealed record SuppliersPositions : StrandDetailing;

    /// <summary>
    /// True maps to Checked and false to SuppliersPositions.
    /// </summary>
    public static StrandDetailing Of(bool check)
    {
        return check
                ? new Checked()
                : new SuppliersPositions();
    }
}

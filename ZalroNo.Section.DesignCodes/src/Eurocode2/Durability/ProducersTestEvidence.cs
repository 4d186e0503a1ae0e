namespace ZalroNo.Section.DesignCodes.Eurocode2.Durability;

/// <summary>
/// Under-test proof for a prestressing tendon: the layout, the shortfalls whose splitting check is waived,
/// the exposed shortfalls and the strand count.
/// </summary>
public sealed record ProducersTestEvidence(string Layout, IReadOnlyList<CoverShortfall> SplittingWaived, IReadOnlyList<CoverShortfall> ExposedShortfalls, int StrandCount);

/// <summary>
/// A provided-versus-required cover pairing, in millimetres.
/// </summary>
public sealed record CoverShortfall
{
    /// <summary>
    /// The constructor is private, so Of is the only way to build one. Every instance therefore
    /// pairs the nominal covers of a result whose verdict is Inadequate.
    /// </summary>
    private CoverShortfall(double provided_mm, double required_mm)
    {
        Provided_mm = provided_mm;
        Required_mm = required_mm;
    }

    /// <summary>
    /// From C_nom_provided, converted to millimetres.
    /// </summary>
    public double Provided_mm { get; }

    /// <summary>
    /// From C_nom_required, converted to millimetres.
    /// </summary>
    public double Required_mm { get; }

    /// <summary>
    /// The shortfall of <paramref name="item"/>, or `null` when
    /// <paramref name="item"/> is not inadequate.
    /// </summary>
    public static CoverShortfall? Of(CoverAdequacyResult item) =>
        item.Verdict is CoverVerdict.Inadequate
            ? new CoverShortfall(item.C_nom_provided.Value.Millimeters, item.C_nom_required.Value.Millimeters)
            : null;
}

namespace ZalroNo.Section.DesignCodes.StageSteps;

/// <summary>What rode in: the opening stress of each innermost fibre and its slope over it — one plane
/// for an unopened badge, the meeting fibres' own values where a banding or an opening reached them
/// — and the curvatures accumulated to this age, the continuous plains plus the
/// opening step the running stage adds. A value, not a length: the
/// opening resets it; the flat wire stays single for the checked age.</summary>
internal sealed record DifferentialHistory(double[] OpeningValues, double[] OpeningSlopes, DifferentialCurvatures Curvatures)
{
    /// <summary>
    /// The arrays are cloned so the copy's opening values can change without altering this history;
    /// the curvatures record is shared.
    /// </summary>
    public DifferentialHistory Copy() =>
        new((double[])OpeningValues.Clone(), (double[])OpeningSlopes.Clone(), Curvatures);
}

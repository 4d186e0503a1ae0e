namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The reasons an inclined hardening branch is declined, written once and read back by the
/// inclined page, its reason block and the row verdict.
/// </summary>
public static class InclinedBranchCopy
{
    /// <summary>
    /// The result line when the hardening-branch switch is on and the dropdown has no hardening
    /// branch to offer for the bar's grade.
    /// </summary>
    public const string NoBranchHeading = "No hardening branch for this bar";

    /// <summary>
    /// The sentence saying why a grade without a ductility class has no tabulated hardening branch.
    /// </summary>
    public static string NoTabulatedBranchEnd(string gradeName)
        => "The National Annex tabulates the hardening branch's strain limit for ductility classes A, B and C only, and "
         + gradeName + " has no class. Choose Elastic-Plastic under Stress-Strain Model for this bar.";
}

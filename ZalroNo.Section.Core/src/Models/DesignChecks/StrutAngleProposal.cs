namespace ZalroNo.Section.Core.Models.DesignChecks;

/// <summary>
/// Verdict types of the strut angle check.
/// </summary>
public abstract record StrutAngleProposal {
    /// <summary>
    /// Only the nested cases can call this, so the set of verdicts stays closed.
    /// </summary>
    private StrutAngleProposal() { }

    /// <summary>
    /// Nothing to design.
    /// </summary>
    public sealed record NothingToPropose : StrutAngleProposal {
        /// <summary>
        /// Records compare by value, so every instance equals this shared one.
        /// </summary>
        public static NothingToPropose Instance { get; } = new();
    }

    /// <summary>
    /// A candidate met every check. CotTheta is the cotangent of the chosen strut angle.
    /// </summary>
    public sealed record Passes(double CotTheta) : StrutAngleProposal;

    /// <summary>
    /// No single angle met every check. Steepest, Flattest and Nearest describe
    /// the candidate range; CaseId and CaseName identify the governing case;
    /// Block carries the governing block.
    /// </summary>
    public sealed record NoSingleAngle(double Steepest, double Flattest, double Nearest, Guid CaseId, string CaseName, StrutAngleBlock Block) : StrutAngleProposal;
}

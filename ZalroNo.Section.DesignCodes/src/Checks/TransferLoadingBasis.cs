using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Loads;

namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>
/// The loading the transfer stage is verified under: the prestress alone, or the actions of the
/// combination designated as acting at transfer.
/// </summary>
public abstract record TransferLoadingBasis
{
    /// <summary>No combination acts at transfer: the prestress alone is verified.</summary>
    public sealed record PrestressAlone : TransferLoadingBasis
    {
        /// <summary>
        /// This sentence is fixed text. It is used only when no combination is designated for
        /// transfer.
        /// </summary>
        public override string Disclosure =>
                "No load combination is designated as acting at transfer, so the transfer stage is verified "
                + "under the prestress alone.";
    }

    /// <summary>
    /// The combination's name feeds the disclosure, and its actions are carried for the transfer
    /// verification.
    /// </summary>
    public sealed record FromCombination(string CombinationName, DesignActions Actions) : TransferLoadingBasis
    {
        /// <summary>
        /// The wording for this case comes from the shared copy helper, keyed on the combination
        /// name.
        /// </summary>
        public override string Disclosure => TransferLoadingCopy.FromCombination(CombinationName);
    }

    /// <summary>
    /// A combination was designated for transfer but no longer exists in the
    /// project: the gate reads the prestress alone.
    /// </summary>
    public sealed record DesignatedCombinationMissing : TransferLoadingBasis
    {
        /// <summary>
        /// Both this case and PrestressAlone state that the transfer stage is verified under the
        /// prestress alone. This sentence also tells the user the designation was lost and how to
        /// restore it, so the two cases read differently.
        /// </summary>
        public override string Disclosure =>
                "The load combination designated as acting at transfer is no longer in this project, so the "
                + "transfer stage is verified under the prestress alone. Designate a transfer combination "
                + "again on the Prestressing page to include its actions.";
    }

    /// <summary>The sentence stating the loading the transfer stage was verified under.</summary>
    public abstract string Disclosure { get; }
}

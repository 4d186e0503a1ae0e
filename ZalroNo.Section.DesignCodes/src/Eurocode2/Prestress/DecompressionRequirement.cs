using ZalroNo.Section.DomainObjects.LoadCases;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Prestress;

/// <summary>
/// The limit-state — and optional resistant depth — to which decompression is checked
/// for a bonded member per EN 1992-1-1 §7.3.1(6): the whole bonded tendon length, or the
/// resistant depth <c>h − 2do</c> of the tendon array (Norwegian NA).
/// </summary>
public abstract record DecompressionRequirement
{
    /// <summary>
    /// Private, so only the two nested records can derive from this type, and code that matches on
    /// it faces a closed set of cases. Ec2Table71N always passes a null Companion.
    /// </summary>
    private DecompressionRequirement(
        Length depth,
        LimitState codePrescribed,
        LimitState? companion)
    {
        Depth = depth;
        CodePrescribed = codePrescribed;
        Companion = companion;
    }

    public Length Depth { get; }

    public LimitState CodePrescribed { get; }

    /// <summary>
    /// A second combination checked beside CodePrescribed. It is null when only one combination
    /// applies, as with Table 7.1N.
    /// </summary>
    public LimitState? Companion { get; }

    /// <summary>
    /// Eurocode 2 Table 7.1N — decompression checked at the code-prescribed combination,
    /// with no companion combination.
    /// </summary>
    public sealed record Ec2Table71N(
        Length Depth,
        LimitState CodePrescribed)
        : DecompressionRequirement(Depth, CodePrescribed, companion: null);

    /// <summary>
    /// Norwegian NA Table NA.71N — the inner bonded region (outermost reinforcement layer
    /// less the tendon diameter) is checked at the quasi-permanent combination, over the
    /// resistant depth <see cref="DecompressionRequirement.Depth"/>; every layer outside
    /// that region at the prescribed frequent combination, over the whole tendon length.
    /// </summary>
    public sealed record NorwegianTableNA71N(
        Length Depth,
        LimitState CodePrescribed,
        LimitState? Companion,
        string Citation)
        : DecompressionRequirement(Depth, CodePrescribed, Companion);
}

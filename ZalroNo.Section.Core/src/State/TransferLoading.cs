using System.Text.Json.Serialization;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// The actions active on the member when prestress is transferred to the concrete:
/// <c>None</c> for no additional actions, <c>FromCombination</c> for those of a load combination.
/// </summary>
[JsonDerivedType(typeof(None), "none")]
[JsonDerivedType(typeof(FromCombination), "fromCombination")]
public abstract record TransferLoading
{
    /// <summary>
    /// No actions beyond the prestress itself act at transfer.
    /// </summary>
    public
    sealed record None : TransferLoading;
    /// <summary>
    /// Transfer is checked with the actions of the referenced load combination.
    /// </summary>
    public
    sealed record FromCombination(LoadCombinationRef Combination) : TransferLoading;
}

namespace ZalroNo.Section.Core.ViewModels.Results;

/// <summary>
/// A caveat note on a card: its text, whether it is a warning, and whether it fails.
/// </summary>
public sealed record CardCaveat(string Text, bool IsWarning, bool Fails = false);

/// <summary>
/// A caveat together with the design check rows it applies to.
/// </summary>
public sealed record CardCaveatGroup(CardCaveat Caveat, IReadOnlyList<DesignCheckRowViewModel> Rows)
{
	/// <summary>Whether <paramref name="other"/> holds the same caveat and the same rows in order.</summary>
	public bool Matches(CardCaveatGroup other)
		=> Caveat == other.Caveat && Rows.SequenceEqual(other.Rows);
}

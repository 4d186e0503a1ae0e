using System.Collections.Immutable;

namespace ZalroNo.Section.Member;

/// <summary>The outcome of an ageing-coefficient resolution for multi-stage members.</summary>
internal abstract record AgeingResolution
{
	/// <summary>
	/// Private so only the nested records can derive, keeping exactly three outcomes.
	/// </summary>
	private AgeingResolution()
	{
	}

	public sealed record Resolved(PerStage<StageAgeing> Stages) : AgeingResolution;

	public sealed record Refused(ImmutableArray<string> Reasons) : AgeingResolution;

	public sealed record BreaksRule(RefusedAgeing Ageing) : AgeingResolution;
}

using System.Collections.Immutable;


namespace ZalroNo.Section.Core.Models.Design;

/// <summary>
/// What a <see cref="SearchRun"/> comes to: <see cref="Found"/>, <see cref="Rescued"/>,
/// <see cref="Infeasible"/> or <see cref="Refused"/>.
/// </summary>
public abstract record DesignRunOutcome
{
	/// <summary>
	/// Private, so only the nested records can derive, and these four cases are the only outcomes a
	/// run can have.
	/// </summary>
	private DesignRunOutcome() { }

	/// <summary>What was verified.</summary>
	/// <remarks>
	/// Empty for <see cref="Infeasible"/> and <see cref="Refused"/>.
	/// </remarks>
	public abstract ImmutableList<DesignProposal> Proposals { get; }

	/// <summary>At least one proposal was verified during the search.</summary>
	public sealed record Found : DesignRunOutcome
	{
		public Found(
			ImmutableList<DesignProposal> proposals,
			SearchRun run)
		{
			// Found always carries at least one proposal, so a caller never sees Found with
			// nothing in it.
			if (proposals.IsEmpty)
			{
				throw new ArgumentException(
					"A run that found no design is Infeasible, or Rescued where a design it verified after the " +
					"search passes.",
					nameof(proposals));
			}

			Proposals = proposals;
			Run = run;
		}

		public override ImmutableList<DesignProposal> Proposals { get; }

		public SearchRun Run { get; }
	}

	/// <summary>A design was verified, but <b>not</b> during the search.</summary>
	public sealed record Rescued(

		RescuedDesign Kind,
		DesignProposal Proposal,
		SearchRun Run) : DesignRunOutcome
	{
		/// <summary>
		/// Rescued always exposes exactly one proposal, the one verified after the search.
		/// </summary>
		public override ImmutableList<DesignProposal> Proposals => [Proposal];
	}
	/// <summary>
	/// No design could be verified.
	/// </summary>
	public sealed record Infeasible(

		InfeasibilityReason Reason,
		SearchRun Run)
		: DesignRunOutcome
	{
		public override ImmutableList<DesignProposal> Proposals => [];
	}
	/// <summary>The run was refused, with the sentence that says why.</summary>
	public sealed record Refused(string Sentence) : DesignRunOutcome
	{
		public override ImmutableList<DesignProposal> Proposals => [];
	}
}

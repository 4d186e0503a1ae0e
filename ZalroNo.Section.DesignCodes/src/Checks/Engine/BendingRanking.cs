namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>How a rebar configuration scan is to be set up, and then run, for this section and project.</summary>
internal abstract record BendingRanking
{
    /// <summary>
    /// The private constructor means only the nested records can derive, so OnSurface and
    /// ExactSolves are the only kinds of ranking.
    /// </summary>
    private BendingRanking()
    {
    }

    /// <summary>A configuration scan over the section's cross-section, run by <paramref name="Run"/>; <paramref name="Capped"/> gives the scan for a capped strand anchorage.</summary>
    public sealed record OnSurface(IBendingScan Run, Func<StrandAnchorage.Capped, IBendingScan> Capped) : BendingRanking;

    /// <summary>The section's strand rows do not lie on its surface, so its strands are solved exactly.</summary>
    public sealed record ExactSolves : BendingRanking;
}

namespace ZalroNo.Section.Core.PrecastElement;

using ZalroNo.Section.DesignCodes.Checks;

/// <summary>
/// One design-check row condensed over its charts: the reading that governs (the charted family's highest-utilization
/// chart, or the single reading otherwise), whether any chart of the family fails, and the family's highest-utilization
/// test-result reading.
/// </summary>
public sealed record FamilyReading(DesignCheckResult Governing, bool Fails, DesignCheckResult ByTest)
{
	/// <summary>The governing reading's row utilization.</summary>
	public RowUtilization Worst => this.Governing.Utilization;

	/// <summary>Whether the governing reading passes on its own test evidence
	/// (<see cref="PassesOnTestEvidenceAlone(DesignCheckResult)"/>).</summary>
	public bool PassesOnTestEvidence => FamilyReading.PassesOnTestEvidenceAlone(this.Governing);

	/// <summary>Whether <paramref name="check"/> passes on its test evidence alone, judged from its status and
	/// standing.</summary>
	public static bool PassesOnTestEvidenceAlone(DesignCheckResult check) =>
		Projections.DesignCheckNarrativeProjection.PassesOnTestEvidenceAlone(check.Status, check.Standing);
}

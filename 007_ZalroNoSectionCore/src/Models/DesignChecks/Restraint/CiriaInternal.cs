using ZalroNo.Section.DesignCodes.Eurocode2.Restraint;

namespace ZalroNo.Section.Core.Models.DesignChecks.Restraint;

public sealed record CiriaInternal {
	/// <summary>
	/// Must be set at initialization, though null is allowed.
	/// </summary>
	public required double? DeltaT_degC { get; init; }
	public required AggregateSelection Aggregate { get; init; }
}

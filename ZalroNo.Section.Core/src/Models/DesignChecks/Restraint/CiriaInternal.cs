using ZalroNo.Section.DesignCodes.Eurocode2.Restraint;

namespace ZalroNo.Section.Core.Models.DesignChecks.Restraint;

public sealed record CiriaInternal {
	/// <summary>
	/// Must be set at initialization, though null is allowed.
	/// </summary>
	public required double? DeltaT_degC { get; init; }
	/// <summary>The aggregate, as on the CIRIA edge and end factors; null until chosen.</summary>
	public AggregateSelection? Aggregate { get; init; }
}

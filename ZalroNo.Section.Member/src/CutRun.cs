namespace ZalroNo.Section.Member;

/// <summary>A run of a member's length, from <c>From_m</c> to <c>To_m</c> along
/// its X, where one cut-section covering (<see cref="CutCovering"/>) holds.
/// Where no block covers the run, the covering is
/// <see cref="CutCovering.Uncut"/>.</summary>
public sealed record CutRun(double From_m, double To_m, CutCovering Covering);

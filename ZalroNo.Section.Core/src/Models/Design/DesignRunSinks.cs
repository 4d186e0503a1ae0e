namespace ZalroNo.Section.Core.Models.Design;

/// <summary>
/// The two observers of a design run, bundled.
/// </summary>
/// <remarks>
/// <see cref="Silent" /> lets a caller that watches nothing spell neither.
/// </remarks>
public sealed record DesignRunSinks
{
	/// <summary>
	/// Both observers default to a no-op, so a caller that sets only one can still report to the
	/// other without checks.
	/// </summary>
	public IProgress<DesignProgress> Progress { get; init; } = NoOne<DesignProgress>.Listening;

	public IProgress<DesignProposal> Verified { get; init; } = NoOne<DesignProposal>.Listening;

	/// <summary>Nothing is watching: neither <see cref="Progress" /> nor <see cref="Verified" />.</summary>
	public static readonly DesignRunSinks Silent = new();

	private sealed class NoOne<T> : IProgress<T>
	{
		/// <summary>
		/// One shared instance per T, and Report discards every value.
		/// </summary>
		public static readonly IProgress<T> Listening = new NoOne<T>();
		public void Report(T value) { }
	}
}

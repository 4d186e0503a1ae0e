namespace ZalroNo.Section.PrefabCatalog;

/// <summary>A slab of a different width, sawn off the published one.</summary>
public sealed record SlabCut
{
	private readonly double _widthLeft_mm;

	/// <summary>Which side of the cross-section was sawn off.</summary>
	public required SawnEdge Edge { get; init; }

	/// <summary>
	/// How much cross-section is left, perpendicular to
	/// <see cref="Edge"/>; must be finite and greater than zero.
	/// </summary>
	public required double WidthLeft_mm
	{
		get => _widthLeft_mm;
		// Zero, negatives, infinity and NaN all throw here. The init accessor also runs for
		// with-expressions, so no SlabCut can hold such a width.
		init => _widthLeft_mm = value is > 0 and < double.PositiveInfinity && !double.IsNaN(value)
			? value
			: throw new ArgumentOutOfRangeException(
				nameof(WidthLeft_mm), value,
				"A sawn slab leaves a width greater than zero.");
	}
}

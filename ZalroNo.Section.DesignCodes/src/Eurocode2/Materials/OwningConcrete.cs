namespace ZalroNo.Section.DesignCodes.Eurocode2.Materials;

/// <summary>
/// The concrete body a grade belongs to: the section itself, a slab or a topping.
/// </summary>
public abstract record OwningConcrete
{
	/// <summary>
	/// The private constructor closes the hierarchy: only the three nested records can derive from
	/// it.
	/// </summary>
	private OwningConcrete()
	{
	}

	/// <summary>The section's own concrete.</summary>
	public sealed record TheSection : OwningConcrete;

	/// <summary>A slab's concrete.</summary>
	public sealed record Slab : OwningConcrete;

	/// <summary>A topping's concrete.</summary>
	public sealed record Topping : OwningConcrete;
}

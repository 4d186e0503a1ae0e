namespace ZalroNo.Section.DesignCodes.Eurocode2.Parameters;

using ZalroNo.Section.DesignCodes.Eurocode2.Materials;

/// <summary>
/// Attribution contract for <see cref="ConcreteStiffness.Cracked"/> - names where the cracked-
/// state parameter values come from when crackedness appears anywhere in the option DU.
/// Carries no fields: the origin's identity alone determines the resolution path.
/// </summary>
public abstract record CrackedStateOrigin
{
    /// <summary>
    /// The constructor is private, so only records nested here can call it; the origins are meant
    /// to stay as the three cases below. Each one maps to exactly one OwningConcrete case, and its
    /// Concrete returns a fresh instance on every read. To add an origin, nest a new record here
    /// and give it its Concrete mapping.
    /// </summary>
    private CrackedStateOrigin()
    {
    }

    /// <summary>
    /// Which concrete the cracked-state parameters belong to - pure identity, no data.
    /// </summary>
    public abstract OwningConcrete Concrete { get; }

    /// <summary>
    /// The cracked-state is that of the section itself: both panels, or a single-pour
    /// section's one concrete. The origin's identity alone names the concrete - the
    /// parameters come from the section cache's live state.
    /// </summary>
    public sealed record OfTheSection : CrackedStateOrigin
    {
        /// <summary>
        /// The section's own concrete.
        /// </summary>
        public override OwningConcrete Concrete => new OwningConcrete.TheSection();
    }

    /// <summary>
    /// The cracked-state belongs to the slab - concrete cast first and loaded after the
    /// slab's self-weight alone.
    /// </summary>
    public sealed record StagedOnTheSlab : CrackedStateOrigin
    {
        /// <summary>
        /// Staged on the slab.
        /// </summary>
        public override OwningConcrete Concrete => new OwningConcrete.Slab();
    }

    /// <summary>
    /// The cracked-state belongs to a topping pour cast after the slab - the beam and the
    /// slab's loads.
    /// </summary>
    public sealed record StagedInTheTopping : CrackedStateOrigin
    {
        /// <summary>
        /// Staged in the topping.
        /// </summary>
        public override OwningConcrete Concrete => new OwningConcrete.Topping();
    }
}

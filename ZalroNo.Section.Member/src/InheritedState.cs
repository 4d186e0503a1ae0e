using ZalroNo.Section.DomainObjects;

namespace ZalroNo.Section.Member;

/// <summary>
/// Inherited from the previous stage: backgrounded below the trigger (so far only
/// ≥ ~0.5 m). No method body; the derived values re-emerge relative to the new
/// datum at the trigger section. Stage transfers land with transition markers.
/// </summary>
public abstract record InheritedState<TState>
{
    /// <summary>
    /// A private constructor means only the nested NoneAtTransfer and From records can derive, so a
    /// switch over those two cases covers every inherited state.
    /// </summary>
    private InheritedState() { }

    /// <summary>
    /// The point carries no past-stage unscope — its own `None` state category (a positive
    /// reaffirmation of English structural design's "unscoped at any location I have not yet
    /// successfully applied to"). Distinct from `.None`'s actual
    /// meaning (no past stage at all — the member's own first stage) — and exactly what
    /// EPS's bottom-flange bonded-lap "slip-line" bars are after the slab/beam new-stage
    /// transfer: they get no new slip-line bars of their own, so at that location in the new
    /// stage they lay the seam only — hence the state's name (the emergent-end stand-in `let`
    /// alias, which becomes what a section's emergency promotion was, retires with it).
    /// </summary>
    public sealed record NoneAtTransfer : InheritedState<TState>;

    /// <summary>
    /// Carries the previous stage's <paramref name="State"/> (its emergent ends) as a
    /// record-in state field. No body.
    /// </summary>
    public sealed record From(Stage Stage, TState State) : InheritedState<TState>;
}

using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Eurocode2.CombinationFactors;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.Core.ViewModels.LoadCases;

/// <summary>
/// The original of every load whose combination factors the engineer has edited.
/// </summary>
/// <remarks>
/// <para>
/// A <see cref="LoadAction.Custom"/> is two things at once: the engineer's free entry, and the record
/// that a value was overridden. Editing a Snow load's ψ0 has to reach the calculation, and the only
/// load state the engine reads is the one in <see cref="BasicLoadState.Action"/> — so an edit becomes
/// <c>Custom(ψ0, ψ1, ψ2)</c> right there, ψ0 edited and ψ1/ψ2 seeded from the country's own values.
/// </para>
/// <para>
/// <b>What this record keeps is the action the engineer established</b>, and for a load built on a
/// named action that is the named action — not a converted Custom.
/// </para>
/// </remarks>
internal sealed class PsiOverrides
{
    /// <summary>
    /// One original is kept per row id. A load that is already Custom takes the early branch in
    /// Convert, so a later edit never overwrites the first original.
    /// </summary>
    private readonly Dictionary<Guid, LoadAction> _origins = new();

    /// <summary>How many loads are under edited factors — what the receipt is written from.</summary>
    public int Count => _origins.Count;

    /// <summary>
    /// How the combination receipt says this taxonomy group's ψ values arose.
    /// </summary>
    public string ReceiptLabel => Count switch
    {
        0 => string.Empty,
        1 => "1 load uses ψ you entered, not EN 1990 Table A1.1",
        var n => $"{n} loads use ψ you entered, not EN 1990 Table A1.1"
    };

    /// <summary>
    /// This is a snapshot copy, so callers may take or prune while walking it.
    /// </summary>
    public IReadOnlyCollection<Guid> RowIds => _origins.Keys.ToArray();

    /// <summary>
    /// The original for an edited row, without taking it — pruning consults every edited row and must
    /// leave the ones it keeps untouched.
    /// </summary>
    public LoadAction? OriginFor(Guid rowId) =>
        _origins.TryGetValue(rowId, out var origin) ? origin : null;

    /// <summary>
    /// The engineer's factors for an editable load, or none for a load that has nothing to edit.
    /// </summary>
    /// <remarks>
    /// A load edited before is <see cref="LoadAction.Custom"/> and the edit carries straight through.
    /// One that has not is converted on the way through.
    /// </remarks>
    public BasicLoadState Convert(
        Guid rowId,
        BasicLoadState state,
        IEurocode2NationalAnnex annex,
        Func<LoadAction.Custom, LoadAction.Custom> edit)
    {
        // Non-variable actions have no ψ to edit; they pass through unchanged and leave no record.
        if (!state.Action.IsVariable())
        {
            return state;
        }

        if (state.Action is LoadAction.Custom existing)
        {
            LoadAction.Custom edited = edit(existing);
            // An edit that changes nothing returns the same state instance, so callers can compare
            // by reference.
            return edited == existing ? state : state with { Action = edited };
        }

        (double psi0, double psi1, double psi2) = LoadActionPsiResolver.Resolve(state.Action, annex);
        var seeded = new LoadAction.Custom(psi0, psi1, psi2);
        LoadAction.Custom converted = edit(seeded);

        // An edit-and-revert must leave the load where the engineer found it: still under the built-in
        // values, its factors still drawn from the annex when the annex is switched.
        if (converted == seeded)
        {
            return state;
        }

        // The original is recorded only when the first edit actually changes a factor.
        _origins[rowId] = state.Action;
        return state with { Action = converted };
    }

    /// <summary>Take back the action an edit replaced — the action the engineer established.</summary>
    /// <remarks>
    /// Null when nothing was replaced.
    /// </remarks>
    public LoadAction? TakeOrigin(Guid rowId) =>
        _origins.Remove(rowId, out LoadAction? origin) ? origin : null;

    /// <summary>Drop records the classification sweep no longer vouches for.</summary>
    public void Prune(Func<Guid, bool> isStillAnOverride)
    {
        // The keys are copied because removing from a dictionary while enumerating its keys
        // throws.
        foreach (Guid rowId in _origins.Keys.ToArray())
        {
            if (!isStillAnOverride(rowId))
            {
                _origins.Remove(rowId);
            }
        }
    }
}

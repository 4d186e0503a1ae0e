using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.Member.Statics;

namespace ZalroNo.Section.Member;

/// <summary>
/// A load on one member, taken where the member's own axis lies.
///
/// Where the load lands across the member is the load's business, not the member's:
/// it says how far it reaches around that axis, and nowhere on the member itself.
///
/// Down is negative, kilonewtons throughout.
/// </summary>
public abstract partial record MemberLoad
{
    /// <summary>
    /// The line load, in kilonewtons per metre, above which a line load on a slab is
    /// spread by C2 rather than over the slab.
    /// </summary>
    public const double LineLoadSpreadOverSlab_kNPerM = 5.0;

    /// <summary>A member takes no accidental load.</summary>
    private MemberLoad(
        Guid id,
        LoadAction action,
        StageWindow window)
    {
        // The check runs in the base constructor. Every kind of load therefore refuses an
        // accidental action before its own inputs are checked, and no derived constructor body
        // runs for one.
        if (action is LoadAction.Accidental)
        {
            throw new ArgumentException(
                "A member takes no accidental load: it forms no accidental combination, "
                + "so the load would act in none of its combinations.");
        }

        // The id, action and window are stored as given. Every derived load shares these three,
        // and its own checks follow only after they are set.
        Id = id;
        Action = action;
        Window = window;
    }

    /// <summary>A link to this load's record.</summary>
    public Guid Id { get; }

    /// <summary>Decides the load case and the sign the load is counted with.</summary>
    public LoadAction Action { get; }

    /// <summary>Decides when the load is taken and how long it stands.</summary>
    public StageWindow Window { get; }

    /// <summary>
    /// Where this load reaches along a run of the given length, as the metres from its start.
    /// What spreading carries the load across is a question for the slab alone:
    /// <see cref="OnSlab"/> makes it.
    /// </summary>
    internal abstract (double From_m, double To_m) AlongSlabOf(double length_m);

    /// <summary>
    /// This load given to a slab run of <paramref name="length_m"/>, with the spreading
    /// it is carried by.
    /// </summary>
    internal abstract SlabLoad OnSlab(double length_m, SlabAcross slab);
}

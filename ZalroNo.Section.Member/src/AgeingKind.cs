namespace ZalroNo.Section.Member;

/// <summary>
/// Where an ageing rate came from: computed from the concrete's own properties, or typed
/// directly instead.
/// </summary>
public enum AgeingOrigin
{
    Computed,
    Typed,
}

/// <summary>Which ageing rate, phi or eps_cs, the computed concrete stages draw on.</summary>
public enum AgeingQuantity
{
    Phi,
    EpsCs,
}

/// <summary>
/// The age from which creep is counted after transfer: the clock age or the matured age.
/// </summary>
public enum CreepFromTransferAge
{
    ClockAge,
    MaturedAge,
}

public static class CreepFromTransfer
{
    /// <summary>
    /// Used wherever no choice is made, so changing it changes creep for every such member.
    /// </summary>
    public const CreepFromTransferAge Default = CreepFromTransferAge.MaturedAge;
}

/// <summary>
/// How permanent loads are factored: all together as one source (<see cref="AsOneSource"/>),
/// or each load on its own (<see cref="PerLoad"/>).
/// </summary>
public enum PermanentFactors
{
    /// <summary>
    /// AsOneSource puts one factor on the sum of permanent loads, while PerLoad factors each
    /// permanent load separately.
    /// </summary>
    AsOneSource,
    PerLoad,
}

/// <summary>
/// The stages a member passes through: transfer, storage, transport, erection, and the finished
/// structure in the short and in the long term.
/// </summary>
public enum Stage
{
    Transfer,
    Storage,
    Transport,
    Erection,
    FinalShort,
    FinalLong,
}

/// <summary>
/// Named instants in a member's life.
/// </summary>
public enum NamedAge
{
    Transfer,
    Dispatch,

    /// <summary>
    /// Erection, before the topping is cast; distinct from <see cref="ErectionAfterTopping"/>.
    /// </summary>
    ErectionBeforeTopping,
    /// <summary>
    /// Kept apart from ErectionBeforeTopping so that ages before and after the topping cannot be
    /// confused.
    /// </summary>
    ErectionAfterTopping,
    Final,
}

using ZalroNo.Section.Core.Models.Design;

namespace ZalroNo.Section.Core.Services.FixLevers;

/// <summary>
/// The order in which a run of successive levers is applied.
/// </summary>
public abstract record LeverOrder
{
    /// <summary>
    /// The private constructor closes the set, so an order is only ever ByAddedCo2 or ByKind.
    /// </summary>
    private LeverOrder()
    {
    }

    /// <summary>
    /// Orders levers by the Co2 they add.
    /// </summary>
    public sealed record ByAddedCo2 : LeverOrder
    {
        public static ByAddedCo2 Instance { get; } = new();
    }

    /// <summary>
    /// Orders levers by kind, relative to an unpriced change.
    /// </summary>
    public sealed record ByKind(LeverChange Unpriced) : LeverOrder;
}

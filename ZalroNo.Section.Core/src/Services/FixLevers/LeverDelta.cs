using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.Core.Services.FixLevers;

/// <summary>
/// How far one quantity moves with a lever.
/// </summary>
/// <param name="Quantity">Which quantity moves.</param>
/// <param name="Added">How much of it is added.</param>
public sealed record LeverDelta(LeverQuantity Quantity, CalcExpr Added);

/// <summary>A quantity a lever can move.</summary>
public abstract record LeverQuantity
{
    /// <summary>
    /// The private constructor limits the quantities to the four nested cases: steel mass, concrete
    /// volume, Co2 and cost.
    /// </summary>
    private LeverQuantity()
    {
    }

    public sealed record SteelMass : LeverQuantity
    {
        /// <summary>
        /// All instances of this memberless record compare equal, so DeltaOf finds a delta
        /// whichever instance it holds.
        /// </summary>
        public static SteelMass Instance { get; } = new();
    }

    public sealed record ConcreteVolume : LeverQuantity
    {
        public static ConcreteVolume Instance { get; } = new();
    }

    public sealed record Co2 : LeverQuantity
    {
        public static Co2 Instance { get; } = new();
    }

    public sealed record Cost : LeverQuantity
    {
        public static Cost Instance { get; } = new();
    }
}

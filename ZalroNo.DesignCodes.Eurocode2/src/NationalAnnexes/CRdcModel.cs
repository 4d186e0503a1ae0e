using System.Diagnostics;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

/// <summary>
/// The aggregate as the shear factor reads it: its maximum size and whether it is a <i>strong coarse</i>
/// (crushed) aggregate. <see cref="Unstated"/> is a value, standing for an aggregate whose size, and whose
/// strength, the caller has not stated, rather than an absence.
/// </summary>
public sealed record ShearAggregate(Length MaxSize, bool StrongCoarseAggregate)
{
    /// <summary>
    /// Zero size with no strong coarse aggregate, so a stepped model always falls to its
    /// small-aggregate base value for it.
    /// </summary>
    public static ShearAggregate Unstated { get; } = new(Length.Zero, false);
}

/// <summary>The factor <c>C_Rd,c</c> on the concrete shear term.</summary>
public abstract class CRdcModel
{
    /// <summary>
    /// The private constructor keeps the nested Constant and SteppedAggregate as the only
    /// subclasses, which the switches below rely on.
    /// </summary>
    private CRdcModel() { }

    /// <summary><c>C_Rd,c = (base-value)/γ_C</c>.</summary>
    public sealed class Constant(double baseValue) : CRdcModel
    {
        public override double Evaluate(double gammaConcrete, ShearAggregate aggregate) => baseValue / gammaConcrete;
    }

    /// <summary>
    /// <c>C_Rd,c = k₂/γ_C</c>, where <c>k₂</c> is the base value for a strong coarse aggregate at least
    /// the threshold in size, and the small-aggregate base value otherwise.
    /// </summary>
    public sealed class SteppedAggregate(double smallAggregateBaseValue, double baseValue, Length threshold) : CRdcModel
    {
        public double SmallAggregateBaseValue => smallAggregateBaseValue;
        public double BaseValue => baseValue;
        public Length Threshold => threshold;

        /// <summary>Whether <paramref name="aggregate"/> is strong coarse and at least this model's threshold.</summary>
        public bool TakesUpperArm(ShearAggregate aggregate) =>
            AggregateSizeInput.IsSpecified(aggregate.MaxSize) && aggregate.MaxSize >= threshold && aggregate.StrongCoarseAggregate;

        /// <summary>The <c>k₂</c> in force for <paramref name="aggregate"/>.</summary>
        public double K2(ShearAggregate aggregate) => TakesUpperArm(aggregate) ? baseValue : smallAggregateBaseValue;

        /// <summary>
        /// For example, with k₂ = 0.18 and γ_C = 1.5, C_Rd,c = 0.12.
        /// </summary>
        public override double Evaluate(double gammaConcrete, ShearAggregate aggregate) => K2(aggregate) / gammaConcrete;
    }

    /// <summary>
    /// This switch has no default arm, so a new subclass must be added here and in Match.
    /// </summary>
    public bool ReadsStrongCoarseAggregate => this switch
    {
        Constant => false,
        SteppedAggregate => true,
    };

    public abstract double Evaluate(double gammaConcrete, ShearAggregate aggregate);

    public T Match<T>(Func<Constant, T> constant, Func<SteppedAggregate, T> steppedAggregate) => this switch
    {
        Constant c => constant(c),
        SteppedAggregate s => steppedAggregate(s),
        _ => throw new UnreachableException(),
    };
}

/// <summary>
/// A size of <c>0 mm</c> (or an undefined size) is the unset state, not a size.
/// </summary>
internal static class AggregateSizeInput
{
    /// <summary>
    /// NaN fails the comparison as well, but it is tested by name so that an undefined size reads
    /// as unset.
    /// </summary>
    internal static bool IsSpecified(Length aggregateSize) =>
        !double.IsNaN(aggregateSize.Millimeters) && aggregateSize.Millimeters > 0;
}

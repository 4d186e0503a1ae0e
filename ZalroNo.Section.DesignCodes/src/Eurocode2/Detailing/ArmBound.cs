/*
 * Models a reinforcement bound as either a known value, measured as a length, an area or a count,
 * or an unknown one with its cause. Callers branch with the two-way Match, then call the three-way
 * Match on Known to read the value.
 */
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

public abstract record ArmBound
{
    public abstract record Known : ArmBound
    {
        public abstract T Match<T>(Func<CalcValue<Length>, T> length, Func<CalcValue<Area>, T> area, Func<CalcValue<Scalar>, T> count);

        private protected Known() { }

        /// <summary>
        /// Sealed, so every Known subtype goes to the known callback.
        /// </summary>
        public sealed override T Match<T>(Func<Known, T> known, Func<Unknown, T> unknown) => known(this);
    }

    public sealed record OfLength(CalcValue<Length> Value) : Known
    {
        public override T Match<T>(Func<CalcValue<Length>, T> length, Func<CalcValue<Area>, T> area, Func<CalcValue<Scalar>, T> count) =>
            length(Value);
    }

    public sealed record OfArea(CalcValue<Area> Value) : Known
    {
        public override T Match<T>(Func<CalcValue<Length>, T> length, Func<CalcValue<Area>, T> area, Func<CalcValue<Scalar>, T> count) =>
            area(Value);
    }

    public sealed record OfCount(CalcValue<Scalar> Value) : Known
    {
        public override T Match<T>(Func<CalcValue<Length>, T> length, Func<CalcValue<Area>, T> area, Func<CalcValue<Scalar>, T> count) =>
            count(Value);
    }

    public sealed record Unknown(UnknownMinimumCause Reason) : ArmBound
    {
        public override T Match<T>(Func<Known, T> known, Func<Unknown, T> unknown) => unknown(this);
    }

    /// <summary>
    /// Only nested types can call this private constructor, so Known and Unknown are the only
    /// direct subtypes.
    /// </summary>
    private ArmBound() { }

    public abstract T Match<T>(Func<Known, T> known, Func<Unknown, T> unknown);
}

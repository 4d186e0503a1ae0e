/*
 * Closed result of solving the moment resistance about the load axis: a solved torque, axial load
 * beyond capacity, or no convergence.
 */
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

public abstract record LoadAxisMomentResistance
{
    /// <summary>
    /// The constructor is private, so only the three nested records can derive, which keeps Match
    /// exhaustive.
    /// </summary>
    private LoadAxisMomentResistance()
    {
    }

    public sealed record Solved(Torque Value) : LoadAxisMomentResistance
    {
        /// <summary>
        /// Only this case hands a torque to its callback.
        /// </summary>
        public override T Match<T>(
            Func<Torque, T> solved,
            Func<T> axialCapacityExceeded,
            Func<T> notConverged) => solved(Value);
    }

    public sealed record AxialCapacityExceeded : LoadAxisMomentResistance
    {
        public AxialCapacityExceeded()
        {
        }

        public override T Match<T>(
            Func<Torque, T> solved,
            Func<T> axialCapacityExceeded,
            Func<T> notConverged) => axialCapacityExceeded();
    }

    public sealed record NotConverged : LoadAxisMomentResistance
    {
        public NotConverged()
        {
        }

        public override T Match<T>(
            Func<Torque, T> solved,
            Func<T> axialCapacityExceeded,
            Func<T> notConverged) => notConverged();
    }
    
    /// <summary>
    /// Each case calls exactly one of the three functions and returns its result.
    /// </summary>
    public abstract T Match<T>(
        Func<Torque, T> solved,
        Func<T> axialCapacityExceeded,
        Func<T> notConverged);
}

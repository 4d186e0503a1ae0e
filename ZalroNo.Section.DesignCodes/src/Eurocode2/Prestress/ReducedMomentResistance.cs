using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Prestress;

/// <summary>
/// The outcome of the reduced moment resistance query for a prestressed beam.
/// Three states:
///
/// <list type="bullet">
///   <item><description>
///   <b><see cref="Solve"/></b>, the resistance about a load axis, and whether it
///   was read on the composite structure.
///   </description></item>
///   <item><description>
///   <b><see cref="NoBondedSteel"/></b>, the beam carries no bonded steel.
///   </description></item>
///   <item><description>
///   <b><see cref="OnlyUnbondedTendons"/></b>, the beam carries only unbonded tendons.
///   </description></item>
/// </list>
/// </summary>
public abstract record ReducedMomentResistance
{
    /// <summary>
    /// Because it is private, no type outside this record can derive through this constructor, and
    /// the three nested states are the ones Match is written for.
    /// </summary>
    private ReducedMomentResistance() { }

    /// <summary>
    /// Calls the function that belongs to this state: <paramref name="solve"/> with
    /// the resistance and whether it is on the composite, otherwise
    /// <paramref name="noBondedSteel"/> or <paramref name="onlyUnbondedTendons"/>.
    /// </summary>
    public abstract T Match<T>(
        System.Func<LoadAxisMomentResistance, bool, T> solve,
        System.Func<T> noBondedSteel,
        System.Func<T> onlyUnbondedTendons);

    /// <summary>
    /// OnTheComposite goes to solve with the resistance so the caller can tell a composite result
    /// from one that is not.
    /// </summary>
    public sealed record Solve(LoadAxisMomentResistance Resistance, bool OnTheComposite) : ReducedMomentResistance
    {
        /// <summary>
        /// Only the delegate for this state is invoked, and the other two are never touched.
        /// </summary>
        public override T Match<T>(
            System.Func<LoadAxisMomentResistance, bool, T> solve,
            System.Func<T> noBondedSteel,
            System.Func<T> onlyUnbondedTendons) =>
            solve.Invoke(Resistance, OnTheComposite);
    }

    /// <summary>
    /// It carries no data, so as a record every instance equals every other; OnlyUnbondedTendons is
    /// the same.
    /// </summary>
    public sealed record NoBondedSteel : ReducedMomentResistance
    {
        public override T Match<T>(
            System.Func<LoadAxisMomentResistance, bool, T> solve,
            System.Func<T> noBondedSteel,
            System.Func<T> onlyUnbondedTendons) =>
            noBondedSteel.Invoke();
    }

    public sealed record OnlyUnbondedTendons : ReducedMomentResistance
    {
        public override T Match<T>(
            System.Func<LoadAxisMomentResistance, bool, T> solve,
            System.Func<T> noBondedSteel,
            System.Func<T> onlyUnbondedTendons) =>
            onlyUnbondedTendons.Invoke();
    }
}

namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

using System;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

/// <summary>
/// 9.2.1.1 minimum area. A closed sum type: the <see cref="Unknown"/> arm carries the cause that makes the
/// area unknown, so the state "unknown yet still a number" cannot exist.
/// </summary>
public abstract record MinimumArea
{
    /// <summary>
    /// The private constructor lets only the nested records derive, which keeps the type closed to
    /// Known and Unknown.
    /// </summary>
    private MinimumArea()
    {
    }

    /// <summary>
    /// Callers must supply both branches. Known hands over its value; Unknown hands over itself, so
    /// the branch can read Reason, Cause and Fragment.
    /// </summary>
    public abstract T Match<T>(Func<CalcValue<Area>, T> known, Func<Unknown, T> unknown);

    /// <summary>
    /// The known minimum area.
    /// </summary>
    /// <param name="Value">The known minimum area, as a value the check names.</param>
    public sealed record Known(CalcValue<Area> Value) : MinimumArea
    {
        public override T Match<T>(Func<CalcValue<Area>, T> known, Func<Unknown, T> unknown) => known(Value);
    }

    /// <summary>
    /// The minimum area could not be evaluated; <see cref="Reason"/> says why.
    /// </summary>
    /// <param name="Reason">The cause that leaves the minimum area unknown.</param>
    public sealed record Unknown(UnknownMinimumCause Reason) : MinimumArea
    {
        /// <summary>The full sentence stating the cause.</summary>
        public string Cause => Reason.Sentence;

        /// <summary>The short phrase stating the cause.</summary>
        public string Fragment => Reason.Fragment;

        public override T Match<T>(Func<CalcValue<Area>, T> known, Func<Unknown, T> unknown) => unknown(this);
    }
}

namespace ZalroNo.Section.DesignCodes.Eurocode2.Durability;

using System;

using ZalroNo.DesignCodes.Eurocode2.Durability;
using ZalroNo.Section.DomainObjects.Expressions;

using UnitsNet;

/// <summary>
/// What a surface carries that its provided cover is measured to — a reinforcing bar, a tendon's
/// bond-cover term, or nothing at all. The case with no term names itself (<see cref="NoBar"/>)
/// rather than carrying a bar diameter of zero, which would present a real reinforcing bar
/// identical to the case it does not belong to.
/// </summary>
public abstract record CoverBond
{
    /// <summary>
    /// Only the nested records can derive from CoverBond, so the three cases Match handles are the
    /// complete set and no fourth case can be added from outside.
    /// </summary>
    private CoverBond()
    {
    }

    /// <summary>
    /// A bar's diameter — EN 1992-1-1 §4.4.1.2(5)'s <c>∅</c>, which is also the item's footprint.
    /// </summary>
    public sealed record Reinforcing : CoverBond
    {
        /// <summary>
        /// A reinforcing item's bar <i>is</i> its footprint, so a diameter of zero or less names a case
        /// this type does not cover: that case is <see cref="NoBar"/>.
        /// </summary>
        public Reinforcing(Length barDiameter)
        {
            // Written as not-greater-than-zero, so both zero and negative diameters are rejected.
            // A surface with no bar is CoverBond.NoBar, not a Reinforcing of zero.
            if (!(barDiameter > Length.Zero))
            {
                throw new ArgumentOutOfRangeException(
                    nameof(barDiameter),
                    barDiameter,
                    "A Table 4.2 body-row term is a bar's diameter, so it is positive. A surface with no bar on it takes CoverBond.NoBar, which carries no term at all.");
            }

            BarDiameter = barDiameter;
        }

        /// <summary>
        /// The constructor check keeps this always positive, so a Reinforcing can never be mistaken
        /// for the no-bar case.
        /// </summary>
        public Length BarDiameter { get; }
    }

    /// <summary>
    /// A tendon's bond-cover term.
    /// </summary>
    public sealed record Prestressing(CalcValue<Length> BondCover) : CoverBond;

    /// <summary>
    /// No bar and no bond at all — the bare slot. Distinct from a reinforcing item, which always has a
    /// positive bar diameter. <c>Instance</c> is the whole value, so it is shared rather than copied.
    /// </summary>
    public sealed record NoBar : CoverBond
    {
        /// <summary>The one <c>NoBar</c> there is to be — no members, shared rather than duplicated.</summary>
        public static readonly NoBar Instance = new();

        /// <summary>
        /// Private, so Instance is the only NoBar that can exist and every bare slot shares it.
        /// </summary>
        private NoBar()
        {
        }
    }

    /// <summary>
    /// The steel type the cover rules read for this bond; a surface with no bar reads as reinforcing.
    /// </summary>
    public SteelType ToSteelType() =>
        Match(
            reinforcing: _ => SteelType.Reinforcing,
            prestressing: _ => SteelType.Prestressing,
            noBar: _ => SteelType.Reinforcing);

    /// <summary>Exhaustive dispatch over the three cases.</summary>
    public T Match<T>(
        Func<Reinforcing, T> reinforcing,
        Func<Prestressing, T> prestressing,
        Func<NoBar, T> noBar) =>
        this switch
        {
            Reinforcing r => reinforcing(r),
            Prestressing p => prestressing(p),
            NoBar n => noBar(n),
        };
}
